/*
 * Fires when enough of the resolved target objects are active, and fires false when that stops
 * being true. StartListening counts the targets once and can check each one's active flag at once.
 * It then subscribes OnEvent to the "IsEnabled" event of every CATEventManager on every target.
 * OnEvent keeps the active list in step with those events and tests its size against the stored
 * count using evaluationRequirement. StopListening drops the subscriptions, and the next
 * StartListening rebuilds all state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Objects")]
	[CATDescription("Triggers if the Target GameObject's active state changes.", new string[] { "target: The Target GameObject to check the active state of.", "evaluationRequirement: For multiple targets, how many need to be enabled to fire." })]
	public class IsEnabledTrigger : CATrigger
	{
		[Tooltip("The Target GameObject to check the active state of.")]
		public CATarget target;

		[Tooltip("For multiple targets, how many need to be enabled to fire.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		private List<EventSubscription> subscriptions;
		// Set only in StartListening, so it stays fixed for the whole listening period and is the
		// total every OnEvent compares against.
		private int targetCount;
		private List<GameObject> active; // add any gameobject checked to list, unless its disabled, when fired it checks if list count = target count

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// A repeat call goes only to the base, so the target events are never subscribed
			// twice.
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}

			Deferred deferred = base.StartListening(context, callback);

			active = new List<GameObject>();
			subscriptions = new List<EventSubscription>();
			targetCount = target.GetTargets(context).Count;

			if (checkOnStart) // if true, check if the objets are enabled (in the starting game world)
			{
				List<GameObject> newTargets = new List<GameObject>();
				target.WithTargets(context, obj =>
				{
					// activeSelf reads the object's own flag, so a child of an inactive parent
					// still counts as active here.
					if (obj.activeSelf)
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
				CATEventManager[] eventManagers = obj.GetComponents<CATEventManager>();
				foreach (var em in eventManagers)
				{
					if (em != null && subscriptions != null)
					{
						subscriptions.Add(em.Subscribe("IsEnabled", OnEvent));
					}
				}
			});

			return deferred;
		}

		// being used for "IsEnabled" subsricption to any em's in IsEnabled method
		private void OnEvent(CATEvent catEvent)
		{
			// The event data must be a boxed bool; any other type makes this cast throw.
			bool value = ((bool) catEvent.data);

			// The Contains checks keep each object in the list at most once, so repeated events
			// with the same value change nothing.
			if (value && !active.Contains(catEvent.source)) 
			{
				active.Add(catEvent.source);
			}
			else if (!value && active.Contains(catEvent.source))
			{
				active.Remove(catEvent.source);
			}

			// The total is the number of targets found when listening started.
			if (EvaluationUtilities.Evaluate(evaluationRequirement, active.Count, targetCount))
			{
				// evaluate _ and if true (trigger fired)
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
			if (!IsListening)
			{
				return;
			}

			foreach (var item in subscriptions)
			{
				item.Unsubscribe();
			}

			subscriptions = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			return results;
		}
	}
}
