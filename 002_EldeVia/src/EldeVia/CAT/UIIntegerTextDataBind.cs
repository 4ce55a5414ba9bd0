using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking int data to Text component
	[RequireComponent(typeof(Text))]
	public class UIIntegerTextDataBind : DataBindBase
	{
		// Localized string value for prefix
		public LocalizedValue prefix;
		// Int value
		public IntegerValue value;
		// Localized string value for postfix
		public LocalizedValue postfix;
		// Color value for text
		public ColorValue textColorValue;
		// Int value for text's font size
		public IntegerValue fontSizeValue;
		// DataBindAnimaitonType value
		public DataBindAnimationType animationType;
		// Float value used as either a duration for change or rate of change
		public FloatValue animationDurationOrSpeed;

		// Private reference to the text on the same object
		private Text text;
		// Private reference to the UITextEvents class on the same object
		private UITextEvents textEvents;
		// Private bool variable used to say we are updating this components values rather than maintaining them
		private bool updating;
		// Private int variable for the currently displayed value
		private int current;
		// Private Coroutine reference for all animations
		private Coroutine animCoroutine;

		// Used to get our needed references to the text component on the same object, as well as intial setup for some of the values
		protected void Awake()
		{
			text = GetComponent<Text>();
			textEvents = gameObject.GetOrAddComponent<UITextEvents>();
			textEvents.Subscribe(textEvents.EventName, UpdateValues);
		}
		// Function used for binding all of the values to the data we need
		protected override void BindData()
		{
			base.BindData();

			bool didUpdate = false;
			if (prefix.IsReference)
			{
				valueSubs.Add(prefix.Subscribe(context, UpdateText));
				didUpdate = true;
			}
			if (postfix.IsReference)
			{
				valueSubs.Add(postfix.Subscribe(context, UpdateText));
				didUpdate = true;
			}
			if (value.IsReference)
			{
				valueSubs.Add(value.Subscribe(context, UpdateText));
				// The starting value is stored before the first UpdateText, so the first display
				// does not animate up from zero.
				current = value.GetValue(context);
				didUpdate = true;
			}
			if (didUpdate) { UpdateText(null); }

			if (textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
				text.color = textColorValue.GetValue(context);
			}
			if (fontSizeValue.IsReference)
			{
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				text.fontSize = fontSizeValue.GetValue(context);
			}
		}
		// Function used for updating our values when the text field is updated
		private void UpdateValues(CATEvent evt)
		{
			// The flag is set while this bind writes the text itself, so its own writes are not
			// parsed back into the value.
			if(updating)
			{
				return;
			}

			Text evtText = (evt.data as Text);
			string body = evtText.text;

			if (!string.IsNullOrEmpty(prefix.GetValue(context))) { body = body.Replace(prefix.GetValue(context), string.Empty); }
			if (!string.IsNullOrEmpty(postfix.GetValue(context))) { body = body.Replace(postfix.GetValue(context), string.Empty); }
			if (value.IsReference)
			{
				// Throws if the stripped text is not a whole integer.
				value.SetValue(context, int.Parse(body));
			}
			if (textColorValue.IsReference)
			{
				textColorValue.SetValue(context, evtText.color);
			}
			if (fontSizeValue.IsReference)
			{
				fontSizeValue.SetValue(context, evtText.fontSize);
			}
		}
		// Function used for updating our text component when the underlying data changes
		private void UpdateText(CATEvent evt)
		{
			if (animationType != DataBindAnimationType.None)
			{
				//Animate!
				if (current != value.GetValue(context))
				{
					if (animCoroutine != null)
					{
						// Stopping halfway leaves updating true, but the new coroutine sets it
						// again anyway.
						StopCoroutine(animCoroutine);
					}
					animCoroutine = StartCoroutine(Animate(current, value.GetValue(context)));
					return;
				}
			}

			string body = string.Empty;
			body += prefix.GetValue(context);
			body += value.GetValue(context).ToString();
			body += postfix.GetValue(context);
			updating = true;
			text.text = body;
			updating = false;
		}
		// Function used for animating change of the integer
		private IEnumerator Animate(int start, int end)
		{
			//Main Coroutine!
			string pre = prefix.GetValue(context);
			string post = postfix.GetValue(context);
			float dur = animationDurationOrSpeed.GetValue(context);
			updating = true;
			if (animationType == DataBindAnimationType.Duration)
			{
				float progress = 0;
				current = start;
				// Progress is counted in fixed timesteps, so a duration of 2 at a 0.02 step takes
				// 100 frames. A duration of 0 or less skips the loop and jumps straight to the
				// end.
				while (progress < dur)
				{
					progress += Time.fixedDeltaTime;
					float done = (progress / dur);
					current = (int)(start + ((end - start) * done));
					text.text = pre + current + post;
					yield return new WaitForFixedUpdate();
				}
			}
			else if (animationType == DataBindAnimationType.Speed)
			{
				current = start;
				while (current != end)
				{
					// Speed is in units per second and each step moves at least 1. For example,
					// 100 per second at a 0.02 step gives 2 per frame.
					current += Math.Max(1, (int)(dur * Time.fixedDeltaTime)) * Math.Sign(end - start);
					// The text is written before clamping, so an overshoot can show for one frame
					// before the clamp.
					text.text = pre + current + post;
					if ((start < end) && (current > end)) { current = end; }
					if ((start > end) && (current < end)) { current = end; }
					yield return new WaitForFixedUpdate();
				}
			}
			// The final value is always written exactly, which covers rounding from the truncating
			// cast.
			current = end;
			text.text = pre + end + post;
			updating = false;
		}
		// Function used for updating our text color if the text color has changed
		private void UpdateTextColor(CATEvent evt)
		{
			if (evt.data != null)
			{
				text.color = (Color)evt.data;
			}
		}
		// Function used for updating our text's font size when the font size value is changed
		private void UpdateFontSize(CATEvent evt)
		{
			text.fontSize = CoerceData<int>(evt.data);
		}
		// Override of the ValidateData function in order for proper Inspector validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("value"));
			results.AddRange(ValidateField("textColorValue"));
			results.AddRange(ValidateField("fontSizeValue"));
			return results;
		}
	}
}
