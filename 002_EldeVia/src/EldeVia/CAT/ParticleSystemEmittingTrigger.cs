/*
 * Checks the targets every frame while listening and fires true when enough of those with a
 * ParticleSystem are emitting, and false when that stops. StartListening prepares the newTargets
 * list and stores the context Update needs. StopListening releases both, and Update does nothing
 * until listening starts again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Particle System")]
	[CATDescription("Checks if the particle system is emitting.", new string[] { "target: the particle system to check.", "evaluationRequirement: How many targets must match."})]
	public class ParticleSystemEmittingTrigger : CATrigger
	{
		[Tooltip("The particle system to check.")]
		public CATarget target;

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

			newTargets = new List<GameObject>();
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

			// Counts only targets that have a ParticleSystem; this is the total that
			// evaluationRequirement is measured against.
			int targetCount = 0;

			// Cleared before the refill so that last frame's matches do not carry over.
			newTargets.Clear();

			target.WithTargets(cachedContext, obj => {
				ParticleSystem ps = obj.GetComponent<ParticleSystem>();
				if (ps != null)
				{
					targetCount++;

					// isEmitting turns false once emission stops, even while particles already
					// spawned are still alive.
					if (ps.isEmitting)
					{
						newTargets.Add(obj);
					}
				}
			});

			// The triggered guard makes a frame fire only when the result flips.
			if (EvaluationUtilities.Evaluate(evaluationRequirement, newTargets.Count, targetCount))
			{
				if (!triggered)
				{
					Fire(true, newTargets);
				}
			}
			else if (triggered)
			{
				Fire(false, newTargets);
			}
		}

		public override void StopListening()
		{
			newTargets = null;
			cachedContext = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));

			// Look if we were provided with a GameObject target at all.
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
			}

			return results;
		}
	}
}
