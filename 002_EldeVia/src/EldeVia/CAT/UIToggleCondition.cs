/*
 * Passes when a Toggle on the target objects is in the state the configured bool asks for. If no
 * target carries a Toggle, the check fails with an exception instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// UI Condition for a toggle.
    /// </summary>
    [CATegory("Condition/UI")]
    [CATDescription("UI Condition for a toggle.",
        "target: The object where the Toggle component can be found.",
        "value: What the toggle value should be for the condition to succeed."
    )]
    public class UIToggleCondition : CATCondition
    {
        public UIToggleCondition()
        {
        }

        /// <summary>
        /// The object where the Toggle component can be found.
        /// </summary>
        [Tooltip("The object where the Toggle component can be found.")]
        public CATarget target;

        /// <summary>
        /// What the toggle value should be for the condition to succeed.
        /// </summary>
        [Tooltip("What the toggle value should be for the condition to succeed.")]
        public CATValues.BoolValue value;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            bool matchValue = value.GetValue(context);
            Toggle toggle = null;

            // Each visited target overwrites toggle, with null when that object has no Toggle, so
            // only the last visited target counts.
            target.WithTargets(context, delegate (GameObject obj) { toggle = obj.GetComponent<Toggle>(); });

            // Failing here keeps a missing toggle apart from a toggle in the wrong state, which
            // resolves false.
            if (toggle == null)
            {
                return Deferred.Fail(new Exception("No toggle found in targets."));
            }

            // True when the states match. For example, a value of false passes for a toggle that
            // is off.
            return Deferred.Succeed(toggle.isOn == matchValue);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("value", value));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this condition to have no effect."));
            }

            return results;
        }
    }
}
