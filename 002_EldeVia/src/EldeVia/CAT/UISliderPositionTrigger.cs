/*
 * Fires true with a Slider's GameObject each time the UISliderEvents on one of target's Sliders
 * raises its event. No previous value is kept, so every event fires. StartListening gets or adds
 * UISliderEvents and subscribes OnSliderValueChanged; StopListening cancels those subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	[CATegory("Trigger/UI")]
	[CATDescription("Triggers when the target UI Slider's value changes.",
		"target: The object where the UI Slider can be found.")]
	public class UISliderPositionTrigger : CATrigger
	{
		#region Variables

		[TooltipAttribute("The object where the UI Slider can be found.")]
		public CATarget target;

		private List<EventSubscription> subscriptions;

		#endregion

		public override CATriggerType TriggerType
		{
			get
			{
				return CATriggerType.FiresOnOnly;
			}
		}

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// When already listening, it passes through without adding new subscriptions.
			if(IsListening)
			{
				return base.StartListening(context, callback);
			}
			subscriptions = new List<EventSubscription>();
			target.WithTargets(context, obj =>
			{
				var slider = obj.GetComponent<Slider>();
				// Objects without a Slider are skipped, so a target with none subscribes to
				// nothing.
				if(slider != null)
				{
					var events = slider.gameObject.GetOrAddComponent<UISliderEvents>();
					subscriptions.Add(events.Subscribe(events.EventName, OnSliderValueChanged));
				}
			});
			return base.StartListening(context, callback);
		}

		public override void StopListening()
		{
			if (!IsListening)
				return;
			base.StopListening();
			for(int i = 0; i < subscriptions.Count; i++)
			{
				subscriptions[i].Unsubscribe();
			}
			subscriptions = null;
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();
			list.AddRange(ValidateField("target", target));

			return list;
		}

		private void OnSliderValueChanged(CATEvent evt)
		{
			// Only a Slider payload fires; anything else is ignored.
			var slider = evt.data as Slider;
			if(slider != null)
			{
				var list = new List<GameObject>();
				list.Add(slider.gameObject);
				Fire(true, list);
			}
		}
	}
}
