using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Trigger that fires when an Animator fires an Event with a specific payload. Use the Method names 'OnAnimationEventString', 'OnAnimationEventInt', and 'OnAnimationEventFloat' respectively with the Animation Event.
	/// </summary>
	/// <param name="target">The object where the Animator components can be found.</param>
	/// <param name="eventName">The string value payload of the animation event to look for.</param>
	[CATegory("Trigger/Animation")]
	[CATDescription("Trigger that fires when an Animator fires an Event with a specific payload. Use the Method names 'OnAnimationEventString', 'OnAnimationEventInt', and 'OnAnimationEventFloat' respectively with the Animation Event.",
		new string[] { "target: The object where the Animator components can be found.", "eventName: The string value payload of the animation event to look for." })]
	public class AnimationEventTrigger : CATrigger
	{
		/// <summary>
		/// The target to listen for Animation events on. This will be the GameObject with your Animation Controller component attatched.
		/// </summary>
		[Tooltip("The target to listen for Animation events on. This will be the GameObject with your Animation Controller component attatched.")]
		public CATarget target;

		/// <summary>
		/// The name of the animation event to look for.
		/// </summary>
		[Tooltip("The name of the animation event to look for.")]
		public StringValue eventName;

		CATContext cachedContext;
		string cachedEventName;

		List<EventSubscription> subscriptions = new List<EventSubscription>();

		// A second call while already listening only goes through the base class. The
		// subscriptions and the cached event name stay as they were.
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}

			Deferred returnVal = base.StartListening(context, callback);

			subscriptions.Clear();
			cachedContext = context;
			// The name is resolved once per listening period, so later changes to the value are
			// not seen until the listener restarts.
			cachedEventName = eventName.GetValue(context);

			if (target.type == CATargetType.Global)
			{
				subscriptions.Add(CATEventManager.SubscribeGlobal("OnAnimationEvent", OnCATEvent));
			}
			else
			{
				// One subscription is made per target. GetOrAddComponent puts an
				// AnimationEventManager on each target object.
				target.WithTargets(cachedContext, MapTargets);
			}

			return returnVal;
		}

		void MapTargets(GameObject mapGameObject)
		{
			AnimationEventManager aevm = mapGameObject.GetOrAddComponent<AnimationEventManager>();
			if (aevm == null)
			{
				return;
			}

			subscriptions.Add(aevm.Subscribe("OnAnimationEvent", OnCATEvent));
		}

		private void OnCATEvent(CATEvent catEvent)
		{
			// it's easier to stringify our type, since it can be int or string (but internally - stored as strings).
			if (cachedEventName != catEvent.data.ToString())
			{
				return;
			}

			// The object that raised the event is passed as the related object.
			List<GameObject> relatedTo = new List<GameObject> { catEvent.source };

			Fire(true, relatedTo);
		}

		public override void StopListening()
		{
			if (!IsListening)
			{
				return;
			}

			base.StopListening();

			// Unsubscribing before the cache is cleared keeps late events from matching a stale
			// name.
			for (int i = 0; i < subscriptions.Count; i++)
			{
				subscriptions[i].Unsubscribe();
			}
			subscriptions.Clear();

			cachedContext = null;
			cachedEventName = null;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> errors = base.Validate();

			errors.AddRange(ValidateField("target"));
			errors.AddRange(ValidateField("eventName"));

			return errors;
		}
	}
}
