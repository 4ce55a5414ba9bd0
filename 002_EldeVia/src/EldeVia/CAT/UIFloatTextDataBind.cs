using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking float data to Text component
	[RequireComponent(typeof(Text))]
	public class UIFloatTextDataBind : DataBindBase
	{
		// Localized string value for prefix
		public LocalizedValue prefix;
		// Float value
		public FloatValue value;
		// Localized string value for postfix
		public LocalizedValue postfix;
		// Color value for text
		public ColorValue textColorValue;
		// Int value for text's font size
		public IntegerValue fontSizeValue;
		// Int value for the amount of decimal places to display in the text
		public IntegerValue decimalPlaces;

		// Private reference to the text on the same object
		private Text text;
		//UITextEvents reference for text events
		private UITextEvents textEvents;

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
				didUpdate = true;
			}
			// The text is only built here if at least one of prefix, postfix or value is a
			// reference; otherwise it keeps its authored content.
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
			Text evtText = (evt.data as Text);
			string body = evtText.text;

			// Every occurrence of the prefix and postfix is stripped before parsing, so the same
			// text inside the number would also be removed.
			if (!string.IsNullOrEmpty(prefix.GetValue(context))) { body = body.Replace(prefix.GetValue(context), string.Empty); }
			if (!string.IsNullOrEmpty(postfix.GetValue(context))) { body = body.Replace(postfix.GetValue(context), string.Empty); }
			if (value.IsReference)
			{
				// float.Parse throws on text it cannot read and uses the current culture, which
				// also applies to the group separators added by the "n" format.
				if (body != value.GetValue(context).ToString("n" + decimalPlaces.GetValue(context)))
				{
					value.SetValue(context, float.Parse(body));
				}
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
			string body = string.Empty;
			body += prefix.GetValue(context);
			// The "n" format adds group separators, so with 2 decimal places 1234.5 shows as
			// "1,234.50".
			body += value.GetValue(context).ToString("n" + decimalPlaces.GetValue(context));
			body += postfix.GetValue(context);
			text.text = body;
		}
		// Function used for updating our text color if the text color has changed
		private void UpdateTextColor(CATEvent evt)
		{
			if (evt.data != null)
			{
				// A direct cast, so event data that is not a Color throws here.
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
			results.AddRange(ValidateField("decimalPlaces"));
			return results;
		}
	}
}
