/*
 * Watches the StateMachine components on target's objects and fires true when one enters the state
 * named by stateName, and false when it leaves. StartListening reads the name once into
 * cachedStateName. If checkOnStart is set, it runs each machine's current state through the
 * handler. It then subscribes OnStateChange to each machine's "changedState" event and keeps the
 * subscriptions per machine so StopListening can remove them. The inherited triggered flag makes
 * true fire only on entering and false only on leaving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using UnityEngine.Events;

namespace EldeVia.CAT
{
	[CATegory("Trigger/State Machine")]
	[CATDescription("Triggers when the targeted State Machine's state changes to stateName.",
		"target: The State Machine to check the state of.", "stateName: The name of the State to check for.")]
	public class ChangeStateTrigger : CATrigger
	{
		#region Variables

		[TooltipAttribute("The State Machine to check the State of.")]
		public CATarget target;
		[TooltipAttribute("The name of the State to check for.")]
		public StringValue stateName;

		private Dictionary<StateMachine, EventSubscription> subscriptions;
		private string cachedStateName;

		#endregion

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// A repeat call while already listening only passes through to the base, so no second
			// set of subscriptions is made.
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}
			var deferred = base.StartListening(context, callback);
			subscriptions = new Dictionary<StateMachine, EventSubscription>();
			// Read once, so a later change to stateName's source is not seen until listening
			// restarts.
			cachedStateName = stateName.GetValue(context);
			if (checkOnStart)
			{
				target.WithTargets(context, obj => {
					var sm = obj.GetComponent<StateMachine>();
					if (sm == null)
						return;
					// Passing the current state through the normal handler lets a machine already
					// in the named state fire true before any transition.
					OnStateChange(new CATEvent(obj, "changedState", sm.CurrentState));
					if (negate && sm.CurrentState != null && sm.CurrentStateName != stateName.GetValue(context))
					{
						var list = new List<GameObject>();
						list.Add(obj);
						Fire(false, list);
					}
				});
			}
			target.WithTargets(context, obj =>
			{
				var sm = obj.GetComponent<StateMachine>();
				if (sm == null)
					return;

				subscriptions[sm] = sm.Subscribe("changedState", OnStateChange);
			});
			return deferred;
		}

		private void OnStateChange(CATEvent evt)
		{
			var state = evt.data as State;
			if(state == null)
			{
				// A payload that is null or not a State ends a triggered phase with an empty
				// object list.
				if (triggered)
				{
					Fire(false, new List<GameObject>());
				}
			}
			else if(state.name == cachedStateName)
			{
				if(!triggered)
				{
					var objs = new List<GameObject>();
					// The fired list holds the state's parent only when that parent has a
					// StateMachine; otherwise Fire gets an empty list.
					if(state.transform.parent != null && state.transform.parent.GetComponent<StateMachine>() != null)
					{
						objs.Add(state.transform.parent.gameObject);
					}
					Fire(true, objs);
				}
			}
			else if(triggered)
			{
				var objs = new List<GameObject>();
				if (state.transform.parent != null && state.transform.parent.GetComponent<StateMachine>() != null)
				{
					objs.Add(state.transform.parent.gameObject);
				}
				Fire(false, objs);
			}
		}

		public override void StopListening()
		{
			if (!IsListening)
				return;

			foreach(var pair in subscriptions)
			{
				pair.Key.Unsubscribe("changedState", pair.Value);
			}
			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();
			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("stateName"));

			if(!stateName.IsReference && string.IsNullOrEmpty(stateName.value))
			{
				list.Add(ValidationResult.Warning(this, "stateName", "State Name is blank."));
			}

			return list;
		}
	}
}
