using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Behaviour from which to launch a game in third-person camera mode.
    /// </summary>
    [CATegory("Action/Camera")]
    [CATDescription("Adds Third Person Camera behaviour.",
        "target: Camera object you want to set the behaviour of.",
        "cameraTargets: The objects that should be in the Camera's view.",
        "panSpeed: How fast the Camera will Pan.",
        "tiltSpeed: How fast the Camera will Tilt.",
        "zoomSpeed: How fast the Camera will Zoom.",
        "smoothing: How smooth the camera's movement will be (0-1).",
        "minDistance: The closest distance that the Camera will zoom toward the targets.",
        "maxDistance: The farthest distance that the Camera will zoom away from the targets.",
        "zoomlevel: how far between min/max distance the Camera will follow (0-1)",
        "minTiltAngle: The smallest angle that the Camera will tilt.",
        "maxTiltAngle: The largest angle that the Camera will tilt.",
        "tiltAngle: The current tilt angle that the camera will use.",
        "panWithTargets: Should the pan angle follow the target's direction?",
        "raycastObjects: Should the camera avoid clipping inside of other objects?",
        "raycastPadding: The padding to give to the result of the raycast so as not to end up inside objects.",
        "positionOffset: Vector that offsets the local position of the Camera relative to the Camera Target",
        "minPosition: The minimum X, Y, and Z position to allow.",
        "maxPosition: The maximum X, Y, and Z position to allow.",
        "restrictX: Restrict the X position to the minimum and maximum.",
        "restrictY: Restrict the Y position to the minimum and maximum.",
        "restrictZ: Restrict the Z position to the minimum and maximum."
    )]
    public class ThirdPersonCamera : CameraTypeAction
    {
        /// <summary>The objects that should be in the Camera's view.</summary>
        [Tooltip("The objects that should be in the Camera's view.")]
        public CATarget initialCameraTargets;

        /// <summary>The closest distance that the Camera will zoom toward the targets.</summary>
        [Tooltip("The closest distance that the Camera will zoom toward the targets.")]
        public FloatValue minDistance = new FloatValue(1f);

        /// <summary>The farthest distance that the Camera will zoom away from the targets.</summary>
        [Tooltip("The farthest distance that the Camera will zoom away from the targets.")]
        public FloatValue maxDistance = new FloatValue(10f);

        /// <summary>how far between min/max distance the Camera will follow (0-1)</summary>
        [Tooltip("how far between min/max distance the Camera will follow (0-1)")]
        [Range(0, 1)]
        public float zoomLevel = 0.5f;

        /// <summary>The smallest angle that the Camera will tilt.</summary>
        [Tooltip("The smallest angle that the Camera will tilt.")]
        public FloatValue minTiltAngle = new FloatValue(0f);

        /// <summary>The largest angle that the Camera will tilt.</summary>
        [Tooltip("The largest angle that the Camera will tilt.")]
        public FloatValue maxTiltAngle = new FloatValue(60f);

        /// <summary>The current tilt angle that the camera will use.</summary>
        [Tooltip("The current tilt angle that the camera will use.")]
        public FloatValue tiltAngle = new FloatValue(30f);

        /// <summary>The minimum velocity magnitude that the target must be travelling before panning. Ignored if panWithTargets = false.</summary>
        [Tooltip("The minimum velocity magnitude that the target must be travelling before panning. Ignored if panWithTargets = false.")]
        public FloatValue panWithTargetsThreshold = new FloatValue(0f);

        /// <summary>The speed at which the camera will pan with targets. Ignored if panWithTargets = false.</summary>
        [Tooltip("The speed at which the camera will pan with targets. Ignored if panWithTargets = false.")]
        public FloatValue panWithTargetsSpeed = new FloatValue(1f);

        /// <summary>Should the pan angle follow the target's direction?</summary>
        [Tooltip("Should the pan angle follow the target's direction?")]
        public BoolValue panWithTargets;

        /// <summary>Should the camera avoid clipping inside of other objects?</summary>
        [Tooltip("Should the camera avoid clipping inside of other objects?")]
        public BoolValue raycastObjects = new BoolValue(true);

        /// <summary>The padding to give to the result of the raycast so as not to end up inside objects.</summary>
        [Tooltip("The padding to give to the result of the raycast so as not to end up inside objects.")]
        public FloatValue raycastPadding = new FloatValue(1f);

        public Vector3Value offset;

        // cache
        private GameObject dolly;
        private float panAngle;
        private float previousTargetAngle;

        /// <summary>Is this Action continuous?</summary>
        public override bool IsContinuous
        {
            get { return true; }
        }

        /// <summary>
        /// The Camera's zoom level.
        /// </summary>
        public override float CameraDistance
        {
            // Distance is exposed as the 0..1 zoom level, not in world units; 1 means the closest
            // distance.
            get { return zoomLevel; }
            set { zoomLevel = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// The Camera's angle relative to the targets.
        /// </summary>
        public override float CameraAngle
        {
            get { return tiltAngle.GetValue(cachedContext); }
            // The setter clamps to the min and max tilt, so tilt events can never push the angle
            // outside that range.
            set { tiltAngle.SetValue(cachedContext, Mathf.Clamp(value, minTiltAngle.GetValue(cachedContext), maxTiltAngle.GetValue(cachedContext))); }
        }

        /// <summary>
        /// Starts the Action.
        /// </summary>
        /// <param name="context">The Context for this Action to Run() within.</param>
        /// <returns></returns>
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            var deferred = base.Run(context);
            cachedContext = context;

            var cam = target.First(context);
            cameraRef = cam.GetComponent<Camera>();
            catCamera = cam.GetComponent<CATCamera>();
            
            catCamera.SetActiveCameraType(this);
            catCamera.CameraTargets = initialCameraTargets.GetTargets(context);

            subscriptions = new List<EventSubscription>();
            subscriptions.Add(catCamera.Subscribe("OnCameraPan", Pan));
            subscriptions.Add(catCamera.Subscribe("OnCameraTilt", Tilt));
            subscriptions.Add(catCamera.Subscribe("OnCameraZoom", Zoom));

            // The dolly is a scratch transform reused across runs, so the camera can be placed
            // with Transform maths before any smoothing.
            if (dolly == null)
                dolly = new GameObject("3rd Person Camera Dolly");

            // Rotate adds to the dolly's existing rotation, so a reused dolly starts from whatever
            // rotation it was left with.
            dolly.transform.Rotate(dolly.transform.right, tiltAngle.GetValue(context));
            // The starting dolly position sits behind the targets along its forward axis, at the
            // zoom distance.
            dolly.transform.position = ClampPosition(TargetPosition - (dolly.transform.forward * GetZoomDistance()));

            return deferred;
        }

        /// <summary>
        /// Stops the Action.
        /// </summary>
        /// <returns>False if the Action was already stopped.</returns>
        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            foreach (var sub in subscriptions)
                sub.Unsubscribe();

            if (catCamera != null && catCamera.ActiveCameraType == this)
                catCamera.SetActiveCameraType(null);

            subscriptions.Clear();

            return base.Stop();
        }

        /// <summary>
        /// Validates the Action, returning a list of ValidationResults.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("cameraTargets"));
            results.AddRange(ValidateField("panSpeed"));
            results.AddRange(ValidateField("tiltSpeed"));
            results.AddRange(ValidateField("zoomSpeed"));
            results.AddRange(ValidateField("minDistance"));
            results.AddRange(ValidateField("maxDistance"));

            // Referenced values are only known at runtime, so the ordering check only runs when
            // both are plain values.
            if (!minDistance.IsReference && !maxDistance.IsReference && minDistance.value > maxDistance.value)
            {
                results.Add(ValidationResult.Error(this, "minDistance", "Min Distance should not be greater than Max Distance."));
                results.Add(ValidationResult.Error(this, "maxDistance", "Min Distance should not be greater than Max Distance."));
            }

            results.AddRange(ValidateField("minTiltAngle"));
            results.AddRange(ValidateField("maxTiltAngle"));

            if (!minTiltAngle.IsReference && !maxTiltAngle.IsReference && minTiltAngle.value > maxTiltAngle.value)
            {
                results.Add(ValidationResult.Error(this, "minTiltAngle", "Min Tilt Angle should not be greater than Max tilt Angle."));
                results.Add(ValidationResult.Error(this, "maxTiltAngle", "Min Tilt Angle should not be greater than Max tilt Angle."));
            }

            results.AddRange(ValidateField("panWithTargets"));

            return results;
        }

        // Clamps the Camera's position and rotation while updating it.
        private void Update()
        {
            if (!IsRunning)
                return;

            if (catCamera.CameraTargets == null)
                return;

            if (catCamera.CameraTargets.Count == 0)
                return;

            // The dolly is placed on the targets first, and the zoom is only subtracted after the
            // rotation is set, so the pull-back follows the new facing.
            dolly.transform.position = TargetPosition + offset.GetValue(cachedContext);

            if (panWithTargets.GetValue(cachedContext))
            {
                bool follow = true;
                var nma = catCamera.CameraTargets[0].GetComponent<NavMeshAgent>();
                var cc = catCamera.CameraTargets[0].GetComponent<CharacterController>();
                var rb = catCamera.CameraTargets[0].GetComponent<Rigidbody>();

                // The first movement component found decides; with none of them, follow stays true
                // and the pan always tracks the targets.
                if (nma != null)
                    follow = (nma.velocity.magnitude >= panWithTargetsThreshold.GetValue(cachedContext));
                else if (cc != null)
                    follow = (cc.velocity.magnitude >= panWithTargetsThreshold.GetValue(cachedContext));
                else if (rb != null)
                    follow = (rb.velocity.magnitude >= panWithTargetsThreshold.GetValue(cachedContext));

                // The last heading is kept while below the threshold, so the camera holds its pan
                // instead of swinging when the target turns in place.
                if (follow)
                    previousTargetAngle = TransformUtil.AverageRotation(catCamera.CameraTargets).eulerAngles.y;

                // panWithTargetsSpeed is a Lerp fraction per frame: 1 snaps at once, 0 never
                // turns, and values above 1 are treated as 1.
                dolly.transform.rotation = Quaternion.Lerp(dolly.transform.rotation, Quaternion.Euler(tiltAngle.GetValue(cachedContext), previousTargetAngle + panAngle, 0), panWithTargetsSpeed.GetValue(cachedContext));
            }
            else
                dolly.transform.rotation = Quaternion.Euler(tiltAngle.GetValue(cachedContext), panAngle, 0);

            dolly.transform.position -= (dolly.transform.forward * GetZoomDistance());

            // Here smoothing weights the old camera position, so 0.75 keeps 75% of last frame's
            // position and moves a quarter of the way each frame.
            cameraRef.transform.position = ClampPosition(Vector3.Lerp(dolly.transform.position, cameraRef.transform.position, smoothing));
            cameraRef.transform.rotation = dolly.transform.rotation;
        }

        // Gets the Zoom Distance based on the zoom level, and bases it on the minDistance and maxDistance.
        private float GetZoomDistance()
        {
            var minDist = minDistance.GetValue(cachedContext);
            // Zoom level 1 gives minDistance and 0 gives maxDistance; with min 1, max 10 and level
            // 0.5 this is 5.5.
            var zoomDist = ((maxDistance.GetValue(cachedContext) - minDist) * (1.0f - zoomLevel)) + minDist;

            if (raycastObjects.GetValue(cachedContext))
            {
                var origin = TargetPosition;
                RaycastHit hit;
                // The ray is cast backward from the targets along the camera's current facing, up
                // to the zoom distance, looking for something in between.
                Physics.Raycast(origin, -cameraRef.transform.forward, out hit, zoomDist);

                // Hits on the camera targets themselves are ignored, so the view is not pulled in
                // by the object it follows.
                if (hit.transform != null && !catCamera.CameraTargets.Contains(hit.transform.gameObject))
                    return (hit.distance - cameraRef.nearClipPlane - raycastPadding.GetValue(cachedContext));
            }

            return zoomDist;
        }

        // Pans the Camera.
        void Pan(CATEvent evt)
        {
            var delta = (float)evt.data;
            panAngle += delta * panSpeed.GetValue(cachedContext);
        }

        // Tilts the Camera.
        void Tilt(CATEvent evt)
        {
            var delta = (float)evt.data;
            CameraAngle += delta * tiltSpeed.GetValue(cachedContext);
        }

        // Zooms the Camera.
        void Zoom(CATEvent evt)
        {
            var delta = (float)evt.data;
            CameraDistance += delta * zoomSpeed.GetValue(cachedContext);
        }
    }
}
