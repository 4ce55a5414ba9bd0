/*
 * Puts a flare on the Light of each targeted object, and can put the previous flares back when the
 * action stops. revertOnStop decides how the action behaves. Without it, the action is instant and
 * Run calls Stop itself. With it, the action stays running and Stop writes each saved flare back
 * onto its Light. originalLights and originalFlares are filled together, so index i pairs a light
 * with the flare it had before.
 */
using EldeVia.CAT.Values;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Action/Lighting")]
    [CATDescription("Sets a Flare object onto a Light object.", "target: The Light object you want to set the Flare of.", "flare: The Flare to set.", "revertOnStop: Should the previous Flare be reset when the Action stops?")]
    public class SetLightFlareAction : CATAction
    {
        #region Variables
        [Tooltip("The Light object you want to set the Flare of.")]
        public CATarget target;
        [Tooltip("The Flare to set.")]
        public Flare flare;
        [Tooltip("Should the previous Flare be reset when the Action stops?")]
        public bool revertOnStop;
        private List<Flare> originalFlares;
        private List<Light> originalLights;
        #endregion

        #region Initialization
        /// <summary>
        /// IsContinuous and IsInstant are always opposite, and both follow revertOnStop.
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
            originalFlares = new List<Flare>();

            // Objects without a Light are skipped and add no entry to either list.
            target.WithTargets(context, delegate (GameObject obj)
            {
                var l = obj.GetComponent<Light>();
                if (l != null)
                {
                    originalLights.Add(l);
                    originalFlares.Add(l.flare);
                    l.flare = flare;
                }
            });

            // Without revert there is nothing to wait for, so the action finishes inside Run.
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
                // Uses the saved Light references directly, in the same order in which they were
                // changed.
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].flare = originalFlares[i];
                }
            }

            return base.Stop();
        }
        #endregion

        #region Validation
        public override List<ValidationResult> Validate()
        {
            var toReturn = base.Validate();

            // Only the target is passed to ValidateField. flare is a plain asset field with no
            // value reference.
            toReturn.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
                toReturn.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return toReturn;
        }
        #endregion
    }
}
