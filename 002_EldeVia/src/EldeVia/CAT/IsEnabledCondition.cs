/*
 * Collects the targets whose own active flag is set and judges how many there are against the
 * requirement. When the requirement holds, the active targets are appended to newTargets for later
 * steps to use. Validation warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Checks to see if the target(s) are enabled.
    /// </summary>
    [CATegory("Condition/Objects")]
    [CATDescription("Checks to see if the target(s) are enabled or not.",
        new string[]
        {
            "target: The object(s) to check the enabled status of.",
            "amountEnabled: Parameters for if the evaluation passes or fails."
        })]
    public class IsEnabledCondition : CATCondition
    {
        [Tooltip("The object(s) to check the enabled status of.")]
        public CATarget target;

        // Any by default, so one active target is enough.
        [Tooltip("Parameters for if the evaluation passes or fails.")]
        public EvaluationRequirement amountEnabled = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var result = false;
            var enabled = new List<GameObject>();

            // Find the enabled targets.
            target.WithTargets(context, delegate (GameObject obj)
            {
                // activeSelf reads only the object's own flag, so an object under an inactive
                // parent still counts as enabled here.
                if (obj.activeSelf)
                    enabled.Add(obj);
            });

            // Evaluate.
            switch (amountEnabled)
            {
                case EvaluationRequirement.All:
                    // The target list is fetched a second time to get the total; with 3 targets of
                    // which 2 are active, All fails while Any succeeds.
                    result = enabled.Count == target.GetTargets(context).Count;
                    break;
                case EvaluationRequirement.Any:
                    result = enabled.Count > 0;
                    break;
                case EvaluationRequirement.None:
                    result = enabled.Count == 0;
                    break;
                case EvaluationRequirement.One:
                    result = enabled.Count == 1;
                    break;
            }

            // Only the active targets are passed on, not every target, so a successful None check
            // passes on nothing because the list is empty.
            if (result)
                newTargets.AddRange(enabled);

            return Deferred.Succeed(result);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));

            // Ensure target is not none.
            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            return results;
        }
    }
}
