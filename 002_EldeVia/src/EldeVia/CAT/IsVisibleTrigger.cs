using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Fires according to target renderer visibility, tracked through "IsVisible" events once
	/// listening has begun.
	/// </summary>
	[CATegory("Trigger/Objects")]
	[CATDescription("Triggers if an object becomes visible or invisible.", new string[] { "target: The objects you want to check the visibility of.", "evaluationRequirement: For multiple targets, how many need to be visible to fire." })]
	public class IsVisibleTrigger : CATrigger
	{
		[Tooltip("The objects you want to check the visibility of.")]
		public CATarget target;

		[Tooltip("For multiple targets, how many need to be visible to fire.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		private List<EventSubscription> subscriptions;
		private List<GameObject> active;
		private int targetCount;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// If the Trigger is already enabled, exit early.
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}

			Deferred deferred = base.StartListening(context, callback);

			this.active = new List<GameObject>();
			this.subscriptions = new List<EventSubscription>();
			targetCount = target.GetTargets(context).Count;

			// If we are supposed to check on start.
			if (checkOnStart)
			{
				List<GameObject> newTargets = new List<GameObject>();
				target.WithTargets(context, obj =>
				{
					// At start, only a Renderer on the object itself is checked; an object without
					// one counts as not visible.
					Renderer renderers = obj.GetComponent<Renderer>();
					Renderer renderer = renderers;
					
					if (renderers != null && renderer.isVisible)
					{
						newTargets.Add(obj);
						active.Add(obj);
					}
				});

				if (EvaluationUtilities.Evaluate(evaluationRequirement, newTargets.Count, target.GetTargets(context).Count))
				{
					Fire(true, newTargets);
				}
			}

			target.WithTargets(context, obj =>
			{
				// Check for any events on the current target.
				CATEventManager[] ems = obj.GetComponents<CATEventManager>();
				foreach (var item in ems)
				{
					// Subscribe to the IsVisible event of each event manager.
					subscriptions.Add(item.Subscribe("IsVisible", OnEvent));
				}
			});

			return deferred;
		}

		// Handles the IsVisible events of the subscribed targets.
		private void OnEvent(CATEvent eobj)
		{
			bool value = ((bool)eobj.data);

			// If it became visible and isn't in our active list yet, add it.
			if (value && !active.Contains(eobj.source))
			{
				active.Add(eobj.source);
			}
			// If it is not visible but exists in our active subscribers, remove it.
			else if (!value && active.Contains(eobj.source))
			{
				active.Remove(eobj.source);
			}

			// If the evaluation requirement is satisfied.
			// The total is the number of targets found when listening started, as at the start check.
			if (EvaluationUtilities.Evaluate(evaluationRequirement, active.Count, targetCount))
			{
				// If triggfered is false but evaluation requirment is met.
				if (!triggered)
				{
					Fire(true, active);
				}
			}
			else if (triggered)
			{
				Fire(false, active);
			}
		}

		public override void StopListening()
		{
			// If we've already stopped listening, exit early.
			if (!IsListening)
			{
				return;
			}

			// Unsubscribe from all the events we were subscribed to.
			foreach (var item in subscriptions)
			{
				item.Unsubscribe();
			}

			// Unsubscribed handlers leave this list unused, and later event handling would fail if
			// one still arrived.
			this.subscriptions = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target is unspecified, nothing wll happen."));
			}

			return results;
		}
	}
}
