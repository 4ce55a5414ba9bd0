/*
 * Among the targets that carry a ParticleSystem, counts those whose live particle count passes the
 * chosen comparison against count. The matches and the total are then passed to
 * EvaluationUtilities.Evaluate together with the requirement. Targets without a ParticleSystem are
 * skipped and add to neither total. Nothing is added to newTargets, and validation warns when the
 * target is None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Checks the number of currently spawned particles of the targets.
    /// </summary>
    [CATegory("Condition/Particle System")]
    [CATDescription("Checks the number of currently spawned particles.",
        new string[] {
            "target: the particle system to check.",
            "comparisonType: The comparison to use.",
            "count: The count to compare to.",
            "range: The range for range comparisons.",
            "evaluationRequirement: How many targets must match."})]
    public class ParticleCountCondition : CATCondition
    {
        [Tooltip("The particle system to check.")]
        public CATarget target;
        [Tooltip("The comparison to use.")]
        public ComparisonType comparisonType;
        [Tooltip("The count to compare to.")]
        public IntegerValue count;
        // Read only by the InRange comparison.
        [Tooltip("The range for range comparisons.")]
        public IntegerValue range;
        [Tooltip("How many targets must match.")]
        public EvaluationRequirement evaluationRequirement;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            int succeeded = 0;
            int targetCount = 0;
            // Count and range are resolved once per check, before any target is visited, so every
            // target is compared against the same numbers.
            int cnt = count.GetValue(context);
            int rng = range.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj)
            {
                var ps = obj.GetComponent<ParticleSystem>();
                // Skipped targets leave targetCount unchanged, so unlike the animation conditions
                // they cannot make an All requirement fail.
                if (ps != null)
                {
                    ++targetCount;
                    switch (comparisonType)
                    {
                        case ComparisonType.Equal:
                            if (ps.particleCount == cnt)
                                ++succeeded;
                            break;
                        case ComparisonType.GreaterThan:
                            if (ps.particleCount > cnt)
                                ++succeeded;
                            break;
                        case ComparisonType.InRange:
                            // The bound is exclusive: with count 10 and range 3, 12 particles
                            // match because the gap is 2, but 13 do not, and a range of 0 matches
                            // nothing.
                            if (Math.Abs(ps.particleCount - cnt) < rng)
                                ++succeeded;
                            break;
                        case ComparisonType.LessThan:
                            if (ps.particleCount < cnt)
                                ++succeeded;
                            break;
                        case ComparisonType.NotEqual:
                            if (ps.particleCount != cnt)
                                ++succeeded;
                            break;
                    }
                }
            });

            // Both totals are passed so that the requirement can compare the matches with the
            // number of particle systems found.
            return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, succeeded, targetCount));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("count"));
            results.AddRange(ValidateField("range"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));

            return results;
        }
    }
}
