/*
 * Sets the spot angle of the Light on each targeted object, and can restore the previous angles on
 * Stop. Run records each Light and its current spotAngle at matching indexes, then writes the new
 * angle. When revertOnStop is set, the action stays running until Stop writes the saved angles
 * back. Otherwise it is instant and stops inside Run. The angle is written to every Light found,
 * whatever its type.
 */
using EldeVia.CAT.Values;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the spot angle of a Light object.", "target: The Light object you want to set the spot angle of.", "spotAngle: The new spot angle to set.", "revertOnStop: Should the previous spot angle be reset when the Action stops?")]
    public class SetLightSpotAngleAction : CATAction
    {
        #region Variables
        [Tooltip("The Light object you want to set the spot angle of.")]
        public CATarget target;
        [Tooltip("The new spot angle to set.")]
        public FloatValue spotAngle;
        [Tooltip("Should the previous spot angle be reset when the Action stops?")]
        public bool revertOnStop;
        /// <summary>
        /// Spot angle of each light before Run, at the same index as that light in originalLights.
        /// </summary>
        private List<float> originalSpotAngles;
        private List<Light> originalLights;
        #endregion

        #region Initialization
        /// <summary>
        /// revertOnStop alone decides whether the action waits for Stop or ends at once.
        /// </summary>
        public override bool IsContinuous
        {
            get { return revertOnStop; }
        }

        public override bool IsInstant
        {
            get { return !revertOnStop; }
        }

        public override Deferred Run(CATContext context)
        {
            // If the action is already running, there's nothing to do here.
            if (IsRunning)
                return base.Run(context);

            // Otherwise, run dat functionality.
            var toReturn = base.Run(context);

            originalLights = new List<Light>();
            originalSpotAngles = new List<float>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                // Objects without a Light are skipped quietly and add no entry to either list.
                var l = obj.GetComponent<Light>();
                if (l != null)
                {
                    originalLights.Add(l);
                    originalSpotAngles.Add(l.spotAngle);
                    // spotAngle is read once per light, so a referenced value is fetched again for
                    // each target.
                    l.spotAngle = spotAngle.GetValue(context);
                }
            });

            // Without revert, the action completes before Run returns.
            if (!revertOnStop)
                Stop();

            return toReturn;
        }
        #endregion

        #region Control
        public override bool Stop()
        {
            // If the action is not running, we don't need to do any of this.
            if (!IsRunning)
                return false;

            // Run the stopping functionality
            if (revertOnStop)
            {
                // Restores each saved angle through the stored Light reference, pairing them by
                // index.
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].spotAngle = originalSpotAngles[i];
                }
            }

            return base.Stop();
        }
        #endregion

        #region Validation
        public override List<ValidationResult> Validate()
        {
            var toReturn = base.Validate();

            toReturn.AddRange(ValidateField("target"));
            // The spotAngle value is validated along with the target.
            toReturn.AddRange(ValidateField("spotAngle"));

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return toReturn;
        }
        #endregion
    }
}
