using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Behaviour from which to launch a game in 2D camera mode.
    /// </summary>
    [CATegory("Action/Camera")]
    [CATDescription("Adds 2D Camera behaviour.",
        "target: Camera object you want to set the behaviour of.",
        "cameraTargets: The objects that should be in the Camera's view.",
        "cameraView: Should the Camera be top down or side view?",
        "zoomSpeed: How fast the Camera will Zoom.",
        "smoothing: How smooth the camera's movement will be (0-1).",
        "minDistance: The closest distance that the Camera will zoom toward the targets.",
        "maxDistance: The farthest distance that the Camera will zoom away from the targets.",
        "zoomlevel: how far between min/max distance the Camera will follow (0-1)",
        "panWithTargets: Should the pan angle follow the target's direction?",
        "positionOffset: Vector that offsets the local position of the Camera relative to the Camera Target",
        "minPosition: The minimum X, Y, and Z position to allow.",
        "maxPosition: The maximum X, Y, and Z position to allow.",
        "restrictX: Restrict the X position to the minimum and maximum.",
        "restrictY: Restrict the Y position to the minimum and maximum.",
        "restrictZ: Restrict the Z position to the minimum and maximum."
        )]
    public class TwoDimensionCamera : CameraTypeAction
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

        /// <summary>Should the Camera be top down or side view?</summary>
        [Tooltip("Should the Camera be top down or side view?")]
        public CameraView2D cameraView;

        /// <summary>Should the pan angle follow the target's direction?</summary>
        [Tooltip("Should the pan angle follow the target's direction?")]
        public BoolValue panWithTargets;

        /// <summary>
        /// Both fields are recalculated every Update and hold only per-frame results.
        /// </summary>
        private Vector3 averageTargetPosition;
        private Vector3 targetCameraPosition;

        /// <summary>
        /// The Camera's zoom level.
        /// </summary>
        public override float CameraDistance
        {
            get { return zoomLevel; }
            // Zoom events move this by delta times zoomSpeed; with zoomSpeed 1, a delta of 0.1
            // moves it a tenth of the way.
            set { zoomLevel = Mathf.Clamp01(value); }
        }

        /// <summary>Is this Action continuous?</summary>
        public override bool IsContinuous
        {
            get { return true; }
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

            var cam = target.First(context);
            cameraRef = cam.GetComponent<Camera>();
            cachedContext = context;
            catCamera = cam.GetComponent<CATCamera>();

            catCamera.SetActiveCameraType(this);
            // The targets list is taken as returned, unlike the first-person camera, which copies
            // it into a new list.
            catCamera.CameraTargets = initialCameraTargets.GetTargets(context);

            subscriptions = new List<EventSubscription>();
            subscriptions.Add(catCamera.Subscribe("OnCameraZoom", Zoom));

            return deferred;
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
            results.AddRange(ValidateField("zoomSpeed"));
            results.AddRange(ValidateField("minDistance"));
            results.AddRange(ValidateField("maxDistance"));

            // Only plain values can be compared here; referenced values are resolved at runtime.
            if (!minDistance.IsReference && !maxDistance.IsReference && minDistance.value > maxDistance.value)
            {
                results.Add(ValidationResult.Error(this, "minDistance", "Min Distance should not be greater than Max Distance."));
                results.Add(ValidationResult.Error(this, "maxDistance", "Min Distance should not be greater than Max Distance."));
            }            

            return results;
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

            // Leaves the active type alone if another camera action has already replaced this one.
            if (catCamera != null && catCamera.ActiveCameraType == this)
                catCamera.SetActiveCameraType(null);

            subscriptions.Clear();

            return base.Stop();
        }

        /// <summary>
        /// Defines the 2D camera angle.
        /// </summary>
        public enum CameraView2D
        {
            /// <summary>Top down view.</summary>
            TopView,
            /// <summary>Side view.</summary>
            SideView
        }

        // Updates the position and behaviour of the Camera.
        private void Update()
        {
            if (!IsRunning)
                return;

            if (catCamera.CameraTargets == null)
                return;

            if (catCamera.CameraTargets.Count == 0)
                return;

            averageTargetPosition = TargetPosition;

            // Top view raises the camera above the targets along y and looks straight down; side
            // view moves it back along -z and looks along +z.
            if (cameraView == CameraView2D.TopView)
            {
                targetCameraPosition = new Vector3(averageTargetPosition.x, averageTargetPosition.y + GetZoomDistance(), averageTargetPosition.z);

                if (panWithTargets.GetValue(cachedContext))
                    cameraRef.transform.rotation = Quaternion.Euler(90, TransformUtil.AverageRotation(catCamera.CameraTargets).eulerAngles.y, 0);
                else
                    cameraRef.transform.rotation = Quaternion.Euler(90, 0, 0);
            }
            else
            {
                targetCameraPosition = new Vector3(averageTargetPosition.x, averageTargetPosition.y, averageTargetPosition.z - GetZoomDistance());
                cameraRef.transform.rotation = Quaternion.Euler(0, 0, 0);
            }

            // Clamping is applied to the goal before smoothing, so the camera only eases toward
            // positions inside the bounds.
            targetCameraPosition = ClampPosition(targetCameraPosition);
            // Here smoothing weights the goal, so 0.75 moves 75% of the remaining way each frame;
            // this is the reverse of the third-person camera.
            cameraRef.transform.position = Vector3.Lerp(cameraRef.transform.position, targetCameraPosition, smoothing);
        }

        // Zooms the camera.
        private void Zoom(CATEvent evt)
        {
            var delta = (float)evt.data;
            CameraDistance += delta * zoomSpeed.GetValue(cachedContext);
        }

        // Gets the Zoom Distance based on the zoom level, and bases it on the minDistance and maxDistance.
        private float GetZoomDistance()
        {
            var minDist = minDistance.GetValue(cachedContext);
            // Zoom level 1 gives minDistance and 0 gives maxDistance; min 1, max 10 and level 0.5
            // give 5.5.
            return ((maxDistance.GetValue(cachedContext) - minDist) * (1.0f - zoomLevel)) + minDist;
        }
    }
}
