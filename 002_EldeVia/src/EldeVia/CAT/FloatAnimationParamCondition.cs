/*
 * For each target, reads a named float from its Animator, subtracts the comparison value and tests
 * that difference against the chosen comparison; the number of matching targets is then judged
 * against the requirement. Targets without an Animator are logged and counted as targets but never
 * as matches. The condition adds nothing to newTargets. Validation warns when the target is None
 * or the literal parameter name is blank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Condition that evaluates based on the float parameters of an animator.
    /// </summary>
    [CATegory("Condition/Animation")]
    [CATDescription(
        "Finds the first Animator attached to the target(s) and compares the specified float parameter to the specified comparison value.",
        new string[]
        {
            "target: The object where the Animator components can be found.",
            "parameterName: The name of the float parameter to look for.",
            "comparison: The value to compare against the float parameter.",
            "comparisonType: How to compare the two values.",
            "requirement: How to determine if the condition succeeds.",
            "range: If using the Range Comparison Type, the range in which the float parameter must be compared to the comparison value."
        })]
    public class FloatAnimationParamCondition : CATCondition
    {
        [Tooltip("The object where the Animator components can be found.")]
        public CATarget target;
        [Tooltip("The name of the float parameter to look for.")]
        public StringValue parameterName;
        [Tooltip("The value to compare against the float parameter.")]
        public FloatValue comparison;
        [Tooltip("How to compare the two values to determine if the condition succeeds.")]
        public ComparisonType comparisonType;
        [Tooltip("If using the Range Comparison Type, the range in which the float parameter must be compared to the comparison value.")]
        public FloatValue range;
        // Any by default, so one matching target is enough.
        [Tooltip("How to determine if the condition succeeds.")]
        public EvaluationRequirement requirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // validCount counts matching targets, while count counts every target visited,
            // including those without an Animator.
            int validCount = 0;
            int count = 0;

            target.WithTargets(context, delegate (GameObject obj)
            {
                ++count;
                // Only the target object itself is searched, so an Animator on a child is not
                // found.
                var anim = obj.GetComponent<Animator>();

                if (anim == null)
                {
                    Debug.Log("No Animator is attatched to the target.", obj);
                    return;
                }

                // Parameter name, comparison and range are resolved from the context again for
                // each target, not once per check.
                var animParam = anim.GetFloat(parameterName.GetValue(context));
                var other = comparison.GetValue(context);
                // Every comparison works on this difference: with parameter 2.5 and comparison 1.0
                // the difference is 1.5, so GreaterThan and NotEqual match and LessThan does not.
                var final = animParam - other;
                switch (comparisonType)
                {
                    case ComparisonType.Equal:
                        // This is exact float equality, so a parameter that differs from the
                        // comparison by any amount, however small, does not match; InRange with a
                        // small range gives a tolerance instead.
                        if (final == 0)
                            ++validCount;
                        break;
                    case ComparisonType.GreaterThan:
                        if (final > 0)
                            ++validCount;
                        break;
                    case ComparisonType.InRange:
                        // The bound is inclusive: with range 0.5, parameters exactly 0.5 above or
                        // below the comparison still match.
                        if (Math.Abs(final) <= range.GetValue(context))
                            ++validCount;
                        break;
                    case ComparisonType.LessThan:
                        if (final < 0)
                            ++validCount;
                        break;
                    case ComparisonType.NotEqual:
                        if (final != 0)
                            ++validCount;
                        break;
                }
            });

            // With no targets, count and validCount are both 0, so All and None succeed while Any
            // and One fail.
            switch (requirement)
            {
                case EvaluationRequirement.All:
                    // A target without an Animator raises count but not validCount, so it makes
                    // All fail.
                    if (validCount != count)
                        return Deferred.Succeed(false);
                    break;
                case EvaluationRequirement.Any:
                    if (validCount < 1)
                        return Deferred.Succeed(false);
                    break;
                case EvaluationRequirement.None:
                    if (validCount != 0)
                        return Deferred.Succeed(false);
                    break;
                case EvaluationRequirement.One:
                    if (validCount != 1)
                        return Deferred.Succeed(false);
                    break;
            }

            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parameterName"));
            results.AddRange(ValidateField("comparison"));
            results.AddRange(ValidateField("range"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happpen."));
            if (!parameterName.IsReference && string.IsNullOrEmpty(parameterName.value))
                results.Add(ValidationResult.Warning(this, "parameterName", "Parameter name is blank, this is probably not what you want."));

            return results;
        }
    }
}
