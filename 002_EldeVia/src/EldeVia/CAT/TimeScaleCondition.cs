/*
 * Compares Unity's current Time.timeScale with a configured float, using the same difference-based
 * comparisons as FloatValueCondition, and resolves the check with the outcome. Unlike
 * FloatValueCondition, it adds nothing to newTargets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Evaluates a float value and Time.timeScale
    /// </summary>
    [CATegory("Condition/Utility")]
    [CATDescription("Evaluates a float value and Time.timeScale",
        "comparisonType: The type of comparison to make.",
        "comparison: The float value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
    )]
    public class TimeScaleCondition : CATCondition
    {
        public TimeScaleCondition()
        {
        }

        /// <summary>
        /// The type of comparison to make.
        /// </summary>
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        /// <summary>
        /// The value the target should be compared against.
        /// </summary>
        [Tooltip("The value the target should be compared against.")]
        public CATValues.FloatValue comparison;

        /// <summary>
        /// The value the target should be compared against.
        /// </summary>
        [Tooltip("The value the target should be compared against.")]
        public CATValues.FloatValue range;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // The time scale is read when the check runs. A paused game with scale 0, compared
            // with 0 using Equal, passes.
            float target = Time.timeScale;
            float comparison = this.comparison.GetValue(context);

            // result is timeScale minus comparison. For example, a scale of 0.5 against 1 gives
            // -0.5, which passes LessThan and NotEqual and fails the other three comparisons.
            float result = target - comparison;

            switch (comparisonType)
            {
                case CAT.ComparisonType.Equal:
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
                    // The bound is strict. Scale 0.5, comparison 1 and range 0.5 give a distance
                    // of 0.5, which is not below 0.5, so the check fails. range is read only in
                    // this case.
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

            // Reached when the comparison passed, or when the comparison type matched none of the
            // cases above.
            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            // comparisonType is not validated; only the two float fields are.
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("comparison"));
            results.AddRange(ValidateField("range"));
            return results;
        }
    }
}
