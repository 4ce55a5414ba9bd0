/*
 * Polls, every frame while listening, the elapsed time of each particle system among the target
 * objects and compares it with time using comparisonType. Matching objects are gathered in
 * newTargets. EvaluationUtilities.Evaluate then decides from the match count and the count of
 * objects with a ParticleSystem whether the condition holds. Fire is called only when that result
 * differs from triggered, so changes are reported instead of repeating every frame. StartListening
 * prepares the list and context that Update reads, and StopListening clears them.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Particle System")]
	[CATDescription("Checks the elapsed time of the particle system.", 
                     "target: the particle system to check.",
                     "comparisonType: The comparison to use.",
                     "time: The time to compare to.",
                     "range: The range for range comparisons.",
                     "evaluationRequirement: How many targets must match.")]
    public class ParticleSystemTimeTrigger : CATrigger
    {
        [Tooltip("The particle system to check.")]
        public CATarget target;
        [Tooltip("The comparison to use.")]
        public ComparisonType comparisonType;
        [Tooltip("The time to compare to.")]
        public FloatValue time;
        /// <summary>
        /// Read only by InRange, where it is the half-width of the accepted window around time.
        /// </summary>
        [Tooltip("The range for range comparisons.")]
        public FloatValue range;
        [Tooltip("How many targets must match.")]
        public EvaluationRequirement evaluationRequirement;
        /// <summary>
        /// Context from StartListening, used each frame to resolve time, range and target.
        /// </summary>
        private CATContext cachedContext;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            var ret = base.StartListening(context, callback);

            newTargets = new List<GameObject>();
            cachedContext = context;

            return ret;
        }
        void Update()
        {
            if (!IsListening)
            {
                return;
            }
            // Counts only objects that carry a ParticleSystem; objects without one count toward
            // neither total passed to Evaluate.
            var targetCount = 0;
            var tim = time.GetValue(cachedContext);
            var rng = range.GetValue(cachedContext);
            newTargets.Clear();
            target.WithTargets(cachedContext, (GameObject obj) =>
            {
                var system = obj.GetComponent<ParticleSystem>();
                if (system != null)
                {
                    targetCount++;
                    switch (comparisonType)
                    {
                        case ComparisonType.Equal:
                            // Exact float equality, so a system matches only on a frame where its
                            // time is exactly this value.
                            if (system.time == tim)
                            {
                                newTargets.Add(obj);
                            }
                            break;
                        case ComparisonType.GreaterThan:
                            if (system.time > tim)
                            {
                                newTargets.Add(obj);
                            }
                            break;
                        // Example: time 2 and range 0.5 match a system at 2.3 (difference 0.3) but
                        // not one at 2.5, because the bound is strict.
                        case ComparisonType.InRange:
                            if (System.Math.Abs(system.time - tim) < rng)
                            {
                                newTargets.Add(obj);
                            }
                            break;
                        case ComparisonType.LessThan:
                            if (system.time < tim)
                            {
                                newTargets.Add(obj);
                            }
                            break;
                        case ComparisonType.NotEqual:
                            if (system.time != tim)
                            {
                                newTargets.Add(obj);
                            }
                            break;
                    }
                }
            });
            // Fire(true) only when the condition starts holding and Fire(false) only when it
            // stops, each time with the current matches.
            if (EvaluationUtilities.Evaluate(evaluationRequirement, newTargets.Count, targetCount))
            {
                if (!triggered)
                {
                    Fire(true, newTargets);
                }
            }
            else
            {
                if (triggered)
                {
                    Fire(false, newTargets);
                }
            }
        }
        /// <summary>
        /// Drops the per-session list and context, then lets the base stop listening.
        /// </summary>
        public override void StopListening()
        {
            newTargets = null;
            cachedContext = null;
            base.StopListening();
        }
        /// <summary>
        /// Checks target, time and range and warns when target is None; comparisonType and
        /// evaluationRequirement get no check here.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var result = base.Validate();
            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("time"));
            result.AddRange(ValidateField("range"));

            if (target.type == CATargetType.None)
            {
                result.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }
            return result;
        }
    }
}
