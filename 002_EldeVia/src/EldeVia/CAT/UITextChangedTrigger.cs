/*
 * Fires true with a Text's GameObject when the UITextEvents on one of target's Text components
 * reports a change and the string differs from the last one recorded. StartListening stores each
 * starting string in lastTexts before subscribing OnTextValueChanged; StopListening cancels the
 * subscriptions. The trigger never fires false.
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
	[CATDescription("Triggers when the text value on a UI text component changes.",
		"target: The object where the UI Text can be found.")]
	public class UITextChangedTrigger : CATrigger
	{
		#region Variables

		[TooltipAttribute("The object where the UI Text can be found.")]
		public CATarget target;

		private List<EventSubscription> subscriptions;
		private Dictionary<Text, string> lastTexts;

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
			// When already listening, it passes through and keeps the existing subscriptions and
			// recorded strings.
			if (IsListening)
			{
				return base.StartListening(context, callback);
			}
			subscriptions = new List<EventSubscription>();
			lastTexts = new Dictionary<Text, string>();
			target.WithTargets(context, obj =>
			{
				var text = obj.GetComponent<Text>();
				if (text != null)
				{
					// The starting string is the baseline, so an event before any edit does not
					// fire.
					lastTexts[text] = text.text;
					var events = text.gameObject.GetOrAddComponent<UITextEvents>();
					subscriptions.Add(events.Subscribe(events.EventName, OnTextValueChanged));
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
			if(target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
			}

			return list;
		}

		private void OnTextValueChanged(CATEvent evt)
		{
			// Only events carrying a Text whose text changed fire. Any other payload is ignored.
			var text = evt.data as Text;
			if(text != null)
			{
				string previous;
				// Example: with starting text "Hi", an event still reading "Hi" returns here;
				// after a change to "Bye" it fires and stores "Bye". The comparison is by string
				// value, so setting the same text again does not fire.
				if (lastTexts != null && lastTexts.TryGetValue(text, out previous) && previous == text.text)
				{
					return;
				}
				if (lastTexts != null)
				{
					lastTexts[text] = text.text;
				}
				var list = new List<GameObject>();
				list.Add(text.gameObject);
				Fire(true, list);
			}
		}
	}
}
