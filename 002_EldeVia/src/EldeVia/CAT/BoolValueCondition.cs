/*
 * Condition that passes exactly when a configured bool value, read through the check context, is
 * true. By default the value is read from the owner target.
 */
using System.Collections.Generic;
using UnityEngine;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Checks a bool value.
    /// </summary>
    [CATegory("Condition/Values")]
    [CATDescription("Checks a bool value.",
        "targetValue: The bool value to be checked."
    )]
    public class BoolValueCondition : CATCondition
    {
        public BoolValueCondition()
        {
        }

        /// <summary>
        /// The bool targetValue to be checked.
        /// </summary>
        [Tooltip("The bool targetValue to be checked.")]
        public CATValues.BoolValue targetValue = new CATValues.BoolValue(CATargetType.Owner);

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // Resolves at once. The deferred succeeds with the bool itself, so false is a
            // successful check that says the condition is not met, not an error.
            return Deferred.Succeed(targetValue.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            // Only targetValue has a field check beyond the base validation.
            results.AddRange(ValidateField("targetValue"));
            return results;
        }
    }
}
