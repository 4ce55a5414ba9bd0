/*
 * Checks the targets every frame while listening and fires when enough of those with a
 * ParticleSystem have a live particle count that passes the chosen comparison against count.
 * StartListening only prepares the newTargets list and stores the context. Update resolves the
 * targets and reads count and range again each frame. It fires true or false only when the
 * evaluation result differs from the triggered state. StopListening releases the list and the
 * context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Particle System")]
	[CATDescription("Checks the number of currently spawned particles.", new string[] { "target: the particle system to check.", "comparisonType: The comparison to use.", "count: The count to compare to.", "range: The range for range comparisons.", "evaluationRequirement: How many targets must match."})]
	public class ParticleCountTrigger : CATrigger
	{
		[Tooltip("The particle system to check.")]
		public CATarget target;

		[Tooltip("The comparison to use.")]
		public ComparisonType comparisonType;

		[Tooltip("The count to compare to.")]
		public IntegerValue count;

		[Tooltip("The range for range comparisons.")]
		public IntegerValue range;

		[Tooltip("How many targets must match.")]
		public EvaluationRequirement evaluationRequirement;

		private CATContext cachedContext;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}

			Deferred deferred = base.StartListening(context, callback);

			this.newTargets = new List<GameObject>();
			cachedContext = context;

			return deferred;
		}

		private void Update()
		{
			// If we're not listening, exit early.
			if (!IsListening)
			{
				return;
			}

			// Only targets that carry a ParticleSystem are counted, so objects without one lie
			// outside both the matching count and the total.
			int targetCount = 0;
			int cnt = count.GetValue(cachedContext);
			int rng = range.GetValue(cachedContext);

			// The same list is cleared and refilled each frame and passed to Fire as it is.
			this.newTargets.Clear();

			target.WithTargets(cachedContext, obj => 
			{
				ParticleSystem ps = obj.GetComponent<ParticleSystem>();
				if (ps != null)
				{
					targetCount++;

					// A comparison type not listed here adds no target.
					switch (comparisonType)
					{
						case ComparisonType.Equal:
							{
								if (ps.particleCount == cnt)
								{
									newTargets.Add(obj);
								}
								break;
							}
						case ComparisonType.GreaterThan:
							{
								if (ps.particleCount > cnt)
								{
									newTargets.Add(obj);
								}
								break;
							}
						// A strict distance test: with count 10 and range 3, counts 8 to 12 match
						// while 7 and 13 do not, and a range of 0 or less never matches.
						case ComparisonType.InRange:
							{
								if (Math.Abs(ps.particleCount - cnt) < rng)
								{
									newTargets.Add(obj);
								}
								break;
							}
						case ComparisonType.LessThan:
							{
								if (ps.particleCount < cnt)
								{
									newTargets.Add(obj);
								}
								break;
							}
						case ComparisonType.NotEqual:
							{
								if (ps.particleCount != cnt)
								{
									newTargets.Add(obj);
								}
								break;
							}
					}
				}
			});

			// Fires only on a change: true while not yet triggered, false only while triggered.
			if (EvaluationUtilities.Evaluate(evaluationRequirement, newTargets.Count, targetCount))
			{
				if (!triggered)
				{
					Fire(true, newTargets);
				}
			}
			else if(triggered)
			{
				Fire(false, newTargets);
			}
		}

		public override void StopListening()
		{
			newTargets = null; // Garbage collection will take care of the rest
			cachedContext = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("count"));
			results.AddRange(ValidateField("range"));

			// Look if we were provided with a GameObject target at all.
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
			}

			return results;
		}
	}
}
