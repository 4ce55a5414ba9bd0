/*
 * Sets the intensity of the Light on each targeted object, and can restore the old intensities on
 * Stop. Before writing the new value, Run saves each object and its current intensity side by
 * side. When revertOnStop is set, Stop looks up the Light again on each saved object and restores
 * the matching value. Without revertOnStop, the action is instant and stops itself at the end of
 * Run.
 */
using EldeVia.CAT.Values;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the intensity of a Light object.", "target: The Light object you want to set the intensity of.", "intensity: The new intensity to set.", "revertOnStop: Should the previous intensity be reset when the Action stops?")]
    public class SetLightIntensityAction : CATAction
    {
        #region Variables
        [Tooltip("The Light object you want to set the intensity of.")]
        public CATarget target;
        [Tooltip("The new intensity to set.")]
        public FloatValue intensity;
        [Tooltip("Should the previous intensity be reset when the Action stops?")]
        public bool revertOnStop;
        /// <summary>
        /// Intensity before Run, at the same index as its object in originalTargets.
        /// </summary>
        private List<float> originalValues;
        /// <summary>
        /// Objects are kept instead of Light references, so Stop fetches the component again and
        /// skips any object whose Light is gone.
        /// </summary>
        private List<GameObject> originalTargets;
        #endregion

        #region Initialization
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

            originalValues = new List<float>();
            originalTargets = new List<GameObject>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                var l = obj.GetComponent<Light>();
                if (l != null)
                {
                    originalTargets.Add(obj);
                    originalValues.Add(l.intensity);
                    // The intensity is read once per light, so a referenced value is fetched again
                    // for each target.
                    l.intensity = intensity.GetValue(context);
                }
                else
                {
                    // A missing Light is logged as a warning here, and the object is left out of
                    // both lists.
                    Debug.LogWarning(obj.name + " does not contain a Light component.");
                }
            });

            // Without revert, the action ends before Run returns.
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
                // Restores in the recorded order, so the value at index i belongs to the object at
                // index i.
                for (int i = 0; i < originalTargets.Count; i++)
                {
                    Light light = originalTargets[i].GetComponent<Light>();
                    if (light != null)
                        light.intensity = originalValues[i];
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
            // Both the target and the intensity value are checked, along with a warning when no
            // target type is set.
            toReturn.AddRange(ValidateField("intensity"));

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return toReturn;
        }
        #endregion
    }
}
