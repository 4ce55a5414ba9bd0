/*
 * Checks the targets every frame while listening and fires true when enough of those with a
 * ParticleSystem are alive, and false when that no longer holds. StartListening prepares the
 * newTargets list and stores the context that Update uses to resolve targets; StopListening
 * releases both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Particle System")]
	[CATDescription("Checks if the particle system has active particles or is emitting.", new string[] { "target: the particle system to check.", "evaluationRequirement: How many targets must match."})]
	public class ParticleSystemAliveTrigger : CATrigger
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

			// Only targets with a ParticleSystem add to the total, so an object without one counts
			// neither for nor against the requirement.
			int targetCount = 0;

			newTargets.Clear();

			target.WithTargets(cachedContext, obj => {
				ParticleSystem ps = obj.GetComponent<ParticleSystem>();
				if (ps != null)
				{
					targetCount++;

					// IsAlive is true while the system emits or still has live particles, and by
					// default it also looks at child systems.
					if (ps.IsAlive())
					{
						newTargets.Add(obj);
					}
				}
			});

			// Fires again only when the outcome differs from the triggered state.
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
