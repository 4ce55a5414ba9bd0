/*
 * Compares a list's element count against an integer by computing the count minus the comparison
 * value and testing that delta for the chosen comparison type; a null list fails the check. On
 * success, when the list is read through a reference target, the objects that target resolves to
 * are appended to newTargets for the caller. Validation rejects negative literal comparison values
 * and warns when the list has no reference target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// This condition checks the length of a list against an integer.
    /// </summary>
    [CATDescription("Evaluates the length of a specified list and a specified integer and runs if the comparsion type is met.", new string[]{
    "targetValue: The list to compare the length of.",
    "comparisonType: The type of comparison to make.",
    "comparisonValue: The integer value the target should be compared against.",
    "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
    })]

    [CATegory("Condition/Values/Lists")]
    public class ListLengthCondition<T, V> : CATCondition where V : CATValue<List<T>>
    {
        // FormerlySerializedAs lets data saved under the old field name load into this field.
        [FormerlySerializedAs("target")]
        public V targetValue;
        public ComparisonType comparisonType;
        [FormerlySerializedAs("compareTo")]
        public IntegerValue comparisonValue;
        public IntegerValue range;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            List<T> values = targetValue.GetValue(context);
            if (values == null) return Deferred.Succeed(false);
            int compareValue = comparisonValue.GetValue(context);

            // Example: 5 items against a comparison value of 3 gives a delta of 2, which passes
            // GreaterThan and NotEqual and fails Equal and LessThan.
            int delta = values.Count - compareValue;

            // A comparison type not handled by any case leaves the switch without failing, so the
            // check succeeds.
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    if (delta != 0) return Deferred.Succeed(false);
                    break;
                case ComparisonType.GreaterThan:
                    if (delta <= 0) return Deferred.Succeed(false);
                    break;
                case ComparisonType.InRange:
                    // The range bound is exclusive: with range 2, only counts within one of the
                    // comparison value pass, so 3 against 4 passes but 2 against 4 fails.
                    if (System.Math.Abs(delta) >= range.GetValue(context)) return Deferred.Succeed(false);
                    break;
                case ComparisonType.LessThan:
                    if (delta >= 0) return Deferred.Succeed(false);
                    break;
                case ComparisonType.NotEqual:
                    if (delta == 0) return Deferred.Succeed(false);
                    break;
            }

            // Runs only after every comparison has passed; it adds targets but does not affect the
            // result.
            if (targetValue.referenceTarget.type != CATargetType.None)
            {
                newTargets.AddRange(targetValue.referenceTarget.GetTargets(context));
            }

            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("targetValue"));
            results.AddRange(ValidateField("comparisonValue"));
            results.AddRange(ValidateField("range"));

            if (comparisonValue != null && !comparisonValue.IsReference)
            {
                // Only literal values are checked here; a referenced comparison value can still be
                // negative at run time.
                if (comparisonValue.value < 0)
                {
                    results.Add(ValidationResult.Error(this, "comparisonValue", "Comparison value must be greater than -1."));
                }
            }

            if (targetValue != null)
            {
                if (targetValue.referenceTarget.type == CATargetType.None)
                    results.Add(ValidationResult.Warning(this, "targetValue", "No target is specified, so nothing will happen."));
            }

            return results;
        }


    }
}
