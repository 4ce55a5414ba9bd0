/*
 * Sets the range of the Light on each targeted object, and can restore the previous ranges when
 * the action stops. Run saves each Light and its current range at matching indexes, then writes
 * the new range. When revertOnStop is set, the action stays running and Stop writes every saved
 * range back to its Light. Otherwise the action is instant and Run stops it at once.
 */
using EldeVia.CAT.Values;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the range of a Light object.", "target: The Light object you want to set the range of.", "range: The new range to set.", "revertOnStop: Should the previous range be reset when the Action stops?")]
    public class SetLightRangeAction : CATAction
    {
        #region Variables
        [Tooltip("The Light object you want to set the range of.")]
        public CATarget target;
        [Tooltip("The new range to set.")]
        public FloatValue range;
        [Tooltip("Should the previous range be reset when the Action stops?")]
        public bool revertOnStop;
        /// <summary>
        /// Range of each light before Run, at the same index as that light in originalLights.
        /// </summary>
        private List<float> originalRanges;
        private List<Light> originalLights;
        #endregion

        #region Initialization
        /// <summary>
        /// revertOnStop alone decides whether the action waits for Stop or finishes at once.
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
            originalRanges = new List<float>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                // Objects without a Light are skipped quietly and add no entry to either list.
                var l = obj.GetComponent<Light>();
                if (l != null)
                {
                    originalLights.Add(l);
                    originalRanges.Add(l.range);
                    // The range value is read once per light, so a referenced value is fetched
                    // again for each target.
                    l.range = range.GetValue(context);
                }
            });

            // Without revert there is nothing left to do, so the action stops within Run.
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
                // Writes the saved ranges back through the stored Light references, pairing them
                // by index.
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].range = originalRanges[i];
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
            // The range value is validated along with the target.
            toReturn.AddRange(ValidateField("range"));

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return toReturn;
        }
        #endregion
    }
}
