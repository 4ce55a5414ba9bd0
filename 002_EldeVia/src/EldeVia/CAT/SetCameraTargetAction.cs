using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Sets the Targets on a Camera Controller.
    /// </summary>
    [CATegory("Action/Camera")]
    [CATDescription("Sets the Targets on a Camera Controller.",
        "target: Camera Controller object you want to set the Targets of.",
        "cameraTargets: The new Camera Targets.",
        "revertOnStop: Should the previous targets be restored when the Action stops?"        	)]
    public class SetCameraTargetAction : CATAction
    {
        /// <summary>Where the Camera can be found.</summary>
        [Tooltip("Where the Camera can be found.")]
        public CATarget target;

        /// <summary>The new Camera Targets.</summary>
        [Tooltip("The new Camera Targets.")]
        public GameObjectListValue cameraTargets;

        /// <summary>Should the previous targets be restored when the Action stops?</summary>
        [Tooltip("Should the previous targets be restored when the Action stops?")]
        public bool revertOnStop;

        /// <summary>Is this Action continuous?</summary>
        public override bool IsContinuous
        {
            // With revertOnStop the action stays running so Stop can restore the previous targets;
            // without it the action finishes at once.
            get { return revertOnStop; }
        }

        /// <summary>Is this Action instantaneous?</summary>
        public override bool IsInstant
        {
            get { return !revertOnStop; }
        }

        private CATCamera catCamera;
        private List<GameObject> originalTargets;

        /// <summary>
        /// Starts the Action.
        /// </summary>
        /// <param name="context">The Context for this Action to Run() within.</param>
        /// <returns></returns>
        public override Deferred Run(CATContext context)
        {
            // A second Run while running hands back the base result without capturing targets
            // again, so the first saved list is what Stop restores.
            if (IsRunning)
                return base.Run(context);

            var deferred = base.Run(context);

            var cam = target.First(context);
            catCamera = cam.GetComponent<CATCamera>();

            if (catCamera != null)
            {
                // The list reference is kept, not copied, so any later edit to that same list
                // object also shows up when it is restored.
                originalTargets = catCamera.CameraTargets;
                catCamera.CameraTargets = cameraTargets.GetValue(context);
            }

            // Instant mode stops straight away, and since revertOnStop is false here, Stop leaves
            // the new targets in place.
            if (!revertOnStop)
                Stop();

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

            // catCamera is null when the target had no CATCamera, in which case nothing was
            // swapped and nothing is restored.
            if (revertOnStop && catCamera != null)
                catCamera.CameraTargets = originalTargets;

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

            return results;
        }
    }
}
