/*
 * Switches the Light on each targeted object to a chosen light type, and can switch the lights
 * back when the action stops. Run saves each Light with its current type at matching indexes, then
 * writes the new type. When revertOnStop is set, the action stays running and Stop restores each
 * saved type. Otherwise the action is instant and Run stops it itself.
 */
using EldeVia.CAT.Values;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the Light type of a Light object.", "target: The Light object you want to set the Light type of.", "lightType: The new Light type to set.", "revertOnStop: Should the previous Light type be reset when the Action stops?")]
    public class SetLightTypeAction : CATAction
    {
        #region Variables
        [Tooltip("Sets the Light type of a Light object.")]
        public CATarget target;
        [Tooltip("The new Light type to set.")]
        public LightType lightType;
        [Tooltip("Should the previous Light type be reset when the Action stops?")]
        public bool revertOnStop;
        /// <summary>
        /// Type of each light before Run, at the same index as that light in originalLights.
        /// </summary>
        private List<LightType> originalLightType;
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
            originalLightType = new List<LightType>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                // Objects without a Light are skipped quietly and add no entry to either list.
                var l = obj.GetComponent<Light>();
                if (l != null)
                {
                    originalLights.Add(l);
                    originalLightType.Add(l.type);
                    l.type = lightType;
                }
            });

            // Without revert, the action finishes inside Run.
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
                // Writes each saved type back through the stored Light reference, pairing them by
                // index.
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].type = originalLightType[i];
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

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return toReturn;
        }
        #endregion
    }
}
