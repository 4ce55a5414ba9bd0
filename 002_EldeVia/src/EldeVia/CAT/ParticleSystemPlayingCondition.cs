/*
 * Counts the targets that carry a ParticleSystem and, of those, the ones currently playing, then
 * judges the two totals against the requirement with EvaluationUtilities.Evaluate. Objects without
 * a ParticleSystem are ignored, and nothing is added to newTargets. Validation warns when the
 * target is None.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// This condition determines if a particle system is playing
    /// </summary>
    [CATegory("Condition/Particle System")]
    [CATDescription("Checks if the particle system is playing.",
        new string[] {
            "target: the particle system to check.",
            "evaluationRequirement: How many targets must match."})]
    public class ParticleSystemPlayingCondition : CATCondition
    {
        [Tooltip("The particle system to check.")]
        public CATarget target;
        [Tooltip("How many targets must match.")]
        public EvaluationRequirement evaluationRequirement;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            int succeeded = 0;
            int targetCount = 0;

            target.WithTargets(context, delegate (GameObject obj)
            {
                var ps = obj.GetComponent<ParticleSystem>();
                // Skipped objects add to neither total, so they cannot affect the requirement.
                if (ps != null)
                {
                    ++targetCount;
                    // The flag is read once per system on each check, so a system that starts
                    // playing after this check is only seen on the next one.
                    if (ps.isPlaying)
                        ++succeeded;
                }
            });

            return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, succeeded, targetCount));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));

            return results;
        }
    }
}
