/*
 * For each target, reads a named integer from its Animator, subtracts the comparison value and
 * tests that difference against the chosen comparison; the number of matching targets is then
 * judged against the requirement. Targets without an Animator are logged and counted as targets
 * but never as matches. The condition adds nothing to newTargets. Validation warns when the target
 * is None or the literal parameter name is blank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Condition that evaluates based on the integer parameters of an animator.
    /// </summary>
    [CATegory("Condition/Animation")]
    [CATDescription(
        "Finds the first Animator attached to the target(s) and compares the specified integer parameter to the specified comparison value.",
        new string[]
        {
            "target: The object where the Animator components can be found.",
            "parameterName: The name of the integer parameter to look for.",
            "comparison: The value to compare against the integer parameter.",
            "comparisonType: How to compare the two values.",
            "requirement: How to determine if the condition succeeds.",
            "range: If using the Range Comparison Type, the range in which the integer parameter must be compared to the comparison value."
        })]
    public class IntegerAnimationParamCondition : CATCondition
    {
        [Tooltip("The object where the Animator components can be found.")]
        public CATarget target;
        [Tooltip("The name of the integer parameter to look for.")]
        public StringValue parameterName;
        [Tooltip("The value to compare against the integer parameter.")]
        public IntegerValue comparison;
        [Tooltip("How to compare the two values to determine if the condition succeeds.")]
        public ComparisonType comparisonType;
        // Read only by the InRange comparison, and resolved per target when it is.
        [Tooltip("If using the Range Comparison Type, the range in which the integer parameter must be compared to the comparison value.")]
        public IntegerValue range;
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
                var animParam = anim.GetInteger(parameterName.GetValue(context));
                var other = comparison.GetValue(context);
                // Every comparison works on this difference: with parameter 4 and comparison 7 the
                // difference is -3, so LessThan and NotEqual match while Equal and GreaterThan do
                // not.
                var final = animParam - other;
                switch (comparisonType)
                {
                    case ComparisonType.Equal:
                        if (final == 0)
                            ++validCount;
                        break;
                    case ComparisonType.GreaterThan:
                        if (final > 0)
                            ++validCount;
                        break;
                    case ComparisonType.InRange:
                        // The bound is inclusive: a difference of -3 matches range 3 because its
                        // absolute value 3 is not above 3, but it fails range 2.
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
