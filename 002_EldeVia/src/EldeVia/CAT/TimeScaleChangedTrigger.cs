/*
 * Fires on each time the global TimeScaleChanged event is raised, with the event's source as the
 * only target. It holds one global subscription between StartListening and StopListening and never
 * fires off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Utility")]
	[CATDescription("Subscribes the target(s) to a Time.timeScale changes made through CATime and Fires when CATime.timeScale has been updated")]
	public class TimeScaleChangedTrigger : CATrigger
	{
		private List<EventSubscription> subscriptions;
		/// <summary>
		/// Subscription matches this exact event name.
		/// </summary>
		const string TIMESCALE_EVENT_NAME = "TimeScaleChanged";

		public override CATriggerType TriggerType
		{
			get { return CATriggerType.FiresOnOnly; }
		}

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening) return base.StartListening(context, callback);
			Deferred deferred = base.StartListening(context, callback);

			// The list holds a single global subscription, made once per start.
			subscriptions = new List<EventSubscription>() { CATEventManager.SubscribeGlobal(TIMESCALE_EVENT_NAME, OnEvent) };

			return deferred;
		}

		private void OnEvent(CATEvent evt)
		{
			List<GameObject> targets = new List<GameObject>() { evt.source };
			Fire(true, targets);
		}

		public override void StopListening()
		{
			if (!IsListening) return;

			for (int x = 0; x < subscriptions.Count; ++x)
			{
				subscriptions[x].Unsubscribe();
			}
			// Nulled, so a later start creates a fresh list.
			subscriptions = null;

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			// No fields of its own to check, so only the base results are returned.
			List<ValidationResult> results = base.Validate();

			return results;
		}
	}
}
