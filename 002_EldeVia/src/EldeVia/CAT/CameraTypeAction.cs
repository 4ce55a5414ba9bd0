using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Describes the behaviour of the Camera.
    /// </summary>
    public abstract class CameraTypeAction : CATAction
    {
        /// <summary>How fast the Camera will Pan.</summary>
        [Tooltip("How fast the Camera will Pan.")]
        public FloatValue panSpeed = new FloatValue(1f);

        /// <summary>How fast the Camera will Tilt.</summary>
        [Tooltip("How fast the Camera will Tilt.")]
        public FloatValue tiltSpeed = new FloatValue(1f);

        /// <summary>How fast the Camera will Zoom.</summary>
        [Tooltip("How fast the Camera will Zoom.")]
        public FloatValue zoomSpeed = new FloatValue(1f);

        /// <summary>Camera object you want to set the behaviour of.</summary>
        [Tooltip("Camera object you want to set the behaviour of.")]
        public CATarget target;

        /// <summary>How smooth the camera's movement will be (0-1).</summary>
        [Tooltip("How smooth the camera's movement will be (0-1).")]
        [Range(0, 1)]
        public float smoothing = 0.75f;

        /// <summary>The Camera's distance from the targets.</summary>
        public virtual float CameraDistance { get; set; }

        /// <summary>The Camera's angle relative to the targets.</summary>
        public virtual float CameraAngle { get; set; }

        /// <summary>The Camera's bob amount, if supported by the Camera.</summary>
        public virtual float CameraBob { get; set; }

        /// <summary>Vector that offsets the local position of the Camera relative to the Camera Target</summary>
        [Tooltip("Vector that offsets the local position of the Camera relative to the Camera Target")]
        public Vector3Value positionOffset;

        /// <summary>The minimum X, Y, and Z position to allow.</summary>
        [Tooltip("The minimum X, Y, and Z position to allow.")]
        public Vector3Value minPosition;

        /// <summary>The maximum X, Y, and Z position to allow.</summary>
        [Tooltip("The maximum X, Y, and Z position to allow.")]
        public Vector3Value maxPosition;

        /// <summary>Restrict the X position to the minimum and maximum.</summary>
        [Tooltip("Restrict the X position to the minimum and maximum.")]
        public BoolValue restrictX;

        /// <summary>Restrict the Y position to the minimum and maximum.</summary>
        [Tooltip("Restrict the Y position to the minimum and maximum.")]
        public BoolValue restrictY;

        /// <summary>Restrict the Z position to the minimum and maximum.</summary>
        [Tooltip("Restrict the Z position to the minimum and maximum.")]
        public BoolValue restrictZ;

        /// <summary>
        /// Filled in by a subclass's Run; the clamp and TargetPosition helpers read them and so
        /// must not be called before Run.
        /// </summary>
        protected CATContext cachedContext;
        protected CATCamera catCamera;
        protected Camera cameraRef;
        protected List<EventSubscription> subscriptions = new List<EventSubscription>();

        // Clamps the position of the camera.
        protected Vector3 ClampPosition(Vector3 input)
        {
            // Each axis is clamped on its own, and only when its restrict flag is set, so an
            // unrestricted axis passes through unchanged.
            bool minMaxX = restrictX.GetValue(cachedContext);
            bool minMaxY = restrictY.GetValue(cachedContext);
            bool minMaxZ = restrictZ.GetValue(cachedContext);

            var minPos = minPosition.GetValue(cachedContext);
            var maxPos = maxPosition.GetValue(cachedContext);

            var pos = new Vector3(input.x, input.y, input.z);

            if (minMaxX && pos.x < minPos.x)
                pos.x = minPos.x;

            // The max check comes after the min check, so if min is greater than max on an axis
            // the result ends up at max.
            if (minMaxX && pos.x > maxPos.x)
                pos.x = maxPos.x;            

            if (minMaxY && pos.y < minPos.y)
                pos.y = minPos.y;

            if (minMaxY && pos.y > maxPos.y)
                pos.y = maxPos.y;

            if (minMaxZ && pos.z < minPos.z)
                pos.z = minPos.z;

            if (minMaxZ && pos.z > maxPos.z)
                pos.z = maxPos.z;

            return pos;
        }

        // The average position of the Camera's targets.
        protected Vector3 TargetPosition
        {
            get
            {
                // Offset is added after averaging, so a positionOffset of (0,2,0) with targets at
                // (0,0,0) and (4,0,0) gives (2,2,0).
                return TransformUtil.AveragePosition(catCamera.CameraTargets) + positionOffset.GetValue(cachedContext);
            }
        }
    }
}
