/*
 * Drives a first-person camera. Run resolves the camera object, makes this action the active
 * camera type on its CATCamera controller, fills the controller's target list from
 * initialCameraTarget, and subscribes Tilt to "OnCameraTilt". Each frame, Update places the camera
 * at the first target plus positionOffset and a vertical head bob, then builds its rotation from
 * the stored tilt and the target's yaw and roll. Tilt only accumulates tiltAngle, which Update
 * reads. Stop unsubscribes and releases the controller only if it still points here.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Behaviour from which to launch a game in first-person camera mode.
    /// </summary>
    [CATegory("Action/Camera")]
    [CATDescription("Adds First Person Camera behaviour.",
        "target: Camera object you want to set the behaviour of.",
        "cameraTarget: The object to follow in First Person view.",
        "panSpeed: How fast the Camera will Pan.",
        "tiltSpeed: How fast the Camera will Tilt.",
        "invertYAxis: Inverts the tilt angle when set to true.",
        "bobAmount: How much Head Bob to apply while moving.",
        "positionOffset: Vector that offsets the local position of the Camera relative to the Camera Target",
        "minPosition: The minimum X, Y, and Z position to allow.",
        "maxPosition: The maximum X, Y, and Z position to allow.",
        "restrictX: Restrict the X position to the minimum and maximum.",
        "restrictY: Restrict the Y position to the minimum and maximum.",
        "restrictZ: Restrict the Z position to the minimum and maximum."
    )]
    public class FirstPersonCamera : CameraTypeAction
    {
        /// <summary>Inverts the tilt angle when set to true.</summary>
        [Tooltip("Inverts the tilt angle when set to true.")]
        public BoolValue invertYAxis;

        /// <summary>How much Head Bob to apply while moving.</summary>
        [Tooltip("How much Head Bob to apply while moving.")]
        public FloatValue bobAmount;

        /// <summary>The object to follow in First Person view.</summary>
        [Tooltip("The object to follow in First Person view.")]
        public CATarget initialCameraTarget = new CATarget(CATargetType.Player, null);

        /// <summary>Is this Action continuous?</summary>
        public override bool IsContinuous
        {
            get { return true; }
        }

        /// <summary>
        /// Pitch limits in degrees. For example, at tiltSpeed 1, a delta of 5 from 88 stops at 90
        /// rather than 93.
        /// </summary>
        private const float minTilt = -90f;
        private const float maxTilt = 90f;

        private float tiltAngle;
        private float xRot;
        /// <summary>
        /// Keeps its last value when the target stops, so the camera holds its current bob height
        /// instead of snapping back.
        /// </summary>
        private Vector3 bobOffset = Vector3.zero;
        /// <summary>
        /// Sine phase in seconds that advances only while the target moves.
        /// </summary>
        private float bobValue;
        private Vector3 lastPosition;

        /// <summary>
        /// The Camera's bob amount.
        /// </summary>
        public override float CameraBob
        {
            // Reads and writes through cachedContext, so it uses the context from the most recent
            // Run.
            get { return bobAmount.GetValue(cachedContext); }
            set { bobAmount.SetValue(cachedContext, value); }
        }

        /// <summary>
        /// Starts the Action.
        /// </summary>
        /// <param name="context">The Context for this Action to Run() within.</param>
        /// <returns></returns>
        public override Deferred Run(CATContext context)
        {
            // A repeat Run while running skips setup, so subscriptions are not added twice.
            if (IsRunning)
                return base.Run(context);

            var deferred = base.Run(context);

            var cam = target.First(context);
            cameraRef = cam.GetComponent<Camera>();
            cachedContext = context;
            // The controller is the target camera's, as the camera actions look it up.
            catCamera = cam.GetComponent<CATCamera>();

            catCamera.SetActiveCameraType(this);
            // A fresh list replaces any targets already on the controller, but Update follows only
            // element [0].
            catCamera.CameraTargets = new List<GameObject>();
            catCamera.CameraTargets.AddRange(initialCameraTarget.GetTargets(context));

            // Seeds lastPosition so the first Update compares against the target's real position,
            // not the origin.
            lastPosition = catCamera.CameraTargets[0].transform.position;

            subscriptions = new List<EventSubscription>();
            subscriptions.Add(catCamera.Subscribe("OnCameraTilt", Tilt));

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

            // Another camera action may have taken over the controller since Run, so only this
            // action's own registration is cleared.
            if (catCamera != null && catCamera.ActiveCameraType == this)
                catCamera.SetActiveCameraType(null);

            subscriptions.Clear();

            return base.Stop();
        }

        // Updates the position and behaviour of the Camera.
        private void Update()
        {
            if (!IsRunning)
                return;

            if (catCamera.CameraTargets == null)
                return;

            var cc = catCamera.CameraTargets[0].GetComponent<CharacterController>();
            var cameraTargetMoving = false;

            if (cc != null)
            {
                // Only x and z are compared, so jumping or falling alone does not start the bob.
                if (catCamera.CameraTargets[0].transform.position.x != lastPosition.x || catCamera.CameraTargets[0].transform.position.z != lastPosition.z)
                    cameraTargetMoving = true;

                lastPosition = cc.transform.position;
            }
            else
            {
                var rb = catCamera.CameraTargets[0].GetComponent<Rigidbody>();

                // Without a CharacterController, movement means a Rigidbody speed above 1 unit per
                // second.
                if (rb.velocity.magnitude > 1)
                    cameraTargetMoving = true;
            }

            if (cameraTargetMoving)
            {
                bobValue += Time.deltaTime;
                // With bobAmount 0.1 and bobValue near 1.57, the offset is about 0.1 upward. One
                // full bob cycle takes about 6.28 seconds of movement.
                bobOffset = new Vector3(0f, Mathf.Sin(bobValue) * bobAmount.GetValue(cachedContext), 0f);
            }

            // Set directly each frame, without the smoothing Lerp or ClampPosition used by the
            // other camera types.
            cameraRef.transform.position = catCamera.CameraTargets[0].transform.position + positionOffset.GetValue(cachedContext) + bobOffset;

            xRot = tiltAngle;

            // Positive Euler x pitches the view down, so by default a tiltAngle of 30 becomes -30
            // and looks up. invertYAxis keeps the sign.
            if (!invertYAxis.GetValue(cachedContext))
                xRot = -tiltAngle;

            // Yaw and roll come from the target, so turning the target turns the view.
            cameraRef.transform.rotation = Quaternion.Euler(xRot, catCamera.CameraTargets[0].transform.rotation.eulerAngles.y, catCamera.CameraTargets[0].transform.rotation.eulerAngles.z);
        }

        // Tilts the camera when receiving the appropriate Event.
        private void Tilt(CATEvent evt)
        {
            var delta = (float)evt.data;
            // evt.data must hold a boxed float, or the cast throws. The result stays within
            // minTilt and maxTilt.
            tiltAngle = Mathf.Clamp(tiltAngle + (delta * tiltSpeed.GetValue(cachedContext)), minTilt, maxTilt);
        }

        /// <summary>
        /// Validates the Action, returning a list of ValidationResults.
        /// </summary>
        /// <returns></returns>
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("cameraTarget"));
            results.AddRange(ValidateField("panSpeed"));
            results.AddRange(ValidateField("tiltSpeed"));
            results.AddRange(ValidateField("bobAmount"));
            results.AddRange(ValidateField("positionOffset"));

            return results;
        }


    }
}
