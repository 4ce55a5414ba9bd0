/*
 * Passes when the ToggleGroup on the target objects has a toggle that is on and whose object name
 * equals the configured name. Only the last visited target's group lookup is kept. If no group is
 * found, the check fails with an exception.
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
    /// UI Condition for a toggle group.
    /// </summary>
    [CATegory("Condition/UI")]
    [CATDescription("UI Condition for a toggle group.",
        "target: The object where the Toggle Group component can be found.",
        "toggleName: The name of the Toggle that must be on for the condition to succeed."
    )]
    public class UIToggleGroupCondition : CATCondition
    {
        public UIToggleGroupCondition()
        {
        }

        /// <summary>
        /// The object where the Toggle Group component can be found.
        /// </summary>
        [Tooltip("The object where the Toggle Group component can be found.")]
        public CATarget target;

        /// <summary>
        /// The name of the Toggle that must be on for the condition to succeed.
        /// </summary>
        [Tooltip("The name of the Toggle that must be on for the condition to succeed.")]
        public CATValues.StringValue toggleName;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            string matchName = toggleName.GetValue(context);
            ToggleGroup group = null;

            // Every target overwrites group, so a later target without a ToggleGroup leaves it
            // null even if an earlier one had a group.
            target.WithTargets(context, delegate (GameObject obj) { group = obj.GetComponent<ToggleGroup>(); });

            if (group == null)
            {
                return Deferred.Fail(new Exception("No toggle group found in targets."));
            }

            // Only toggles that are on are searched. The name comparison is exact and
            // case-sensitive, and the first match resolves true.
            foreach (Toggle t in group.ActiveToggles())
            {
                if (t.name == matchName)
                {
                    return Deferred.Succeed(true);
                }
            }

            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("value", toggleName));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this condition to have no effect."));
            }

            // Warns when the configured name is null or empty. Like the None-target warning, this
            // does not stop the condition from running.
            if (string.IsNullOrEmpty(toggleName.value))
            {
                results.Add(ValidationResult.Warning(this, "toggleName", "Toggle Name is not set, which will cause this condition to always fail."));
            }

            return results;
        }
    }
}
