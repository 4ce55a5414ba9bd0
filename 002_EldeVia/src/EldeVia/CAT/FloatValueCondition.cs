/*
 * Compares a float read from targetValue against comparisonValue using the chosen comparison type
 * and resolves the check with the outcome. Every comparison works on the difference between the
 * two values. When the check passes, the objects that targetValue's reference target resolves to
 * are appended to newTargets for the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Evaluates two floats and runs if the comparison type is met.
    /// </summary>
    [CATegory("Condition/Values")]
    [CATDescription("Evaluates two floats and runs if the comparison type is met.",
        "targetValue: The target float to compare.",
        "comparisonType: The type of comparison to make.",
        "comparisonValue: The float value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
    )]
    public class FloatValueCondition : CATCondition
    {
        public FloatValueCondition()
        {
        }

        /// <summary>
        /// The target float to compare.
        /// </summary>
        [Tooltip("The target float to compare.")]
        [UnityEngine.Serialization.FormerlySerializedAs("target")]
        public CATValues.FloatValue targetValue = new CATValues.FloatValue(CATargetType.Owner);

        /// <summary>
        /// The type of comparison to make.
        /// </summary>
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        /// <summary>
        /// The value the target should be compared against.
        /// </summary>
        [Tooltip("The value the target should be compared against.")]
        [UnityEngine.Serialization.FormerlySerializedAs("comparison")]
        public CATValues.FloatValue comparisonValue;

        /// <summary>
        /// The value the target should be compared against.
        /// </summary>
        [Tooltip("The value the target should be compared against.")]
        public CATValues.FloatValue range;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            float target = this.targetValue.GetValue(context);
            float comparison = this.comparisonValue.GetValue(context);

            // All cases test result, which is target minus comparison. For example, target 5 and
            // comparison 3 give 2, which passes GreaterThan and NotEqual and fails LessThan and
            // Equal.
            float result = target - comparison;

            // A comparison type not handled by these cases falls through to success.
            switch (comparisonType)
            {
                case CAT.ComparisonType.Equal:
                    // Equal and NotEqual test the difference for exact zero, so values that differ
                    // only by float rounding count as unequal.
                    if (result != 0.0f)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.GreaterThan:
                    if (result <= 0.0f)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.InRange:
                    // InRange uses a strict bound. With target 5, comparison 3 and range 2, the
                    // distance 2 is not below 2, so the check fails; a range of 2.5 would pass.
                    // The range value is read only in this case.
                    if (Math.Abs(result) >= range.GetValue(context))
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.LessThan:
                    if (result >= 0.0f)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.NotEqual:
                    if (result == 0.0f)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
            }

            // if target has reference target add to targets for action
            if (targetValue.referenceTarget.type != CATargetType.None)
            {
                // Reached only when the check passes, and only when the value reads from a
                // reference target. In that case the resolved objects are added to newTargets.
                newTargets.AddRange(targetValue.referenceTarget.GetTargets(context));
            }

            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            // comparisonType has no validation of its own; only the three value fields are
            // checked.
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("targetValue"));
            results.AddRange(ValidateField("comparisonValue"));
            results.AddRange(ValidateField("range"));
            return results;
        }
    }
}
