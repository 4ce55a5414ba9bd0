using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking DateTime data to Text component
	[RequireComponent(typeof(Text))]
	public class UIDateTextDataBind : DataBindBase
	{
		// Localized string value for prefix
		public LocalizedValue prefix;
		// DateTime value
		public DateTimeValue dateValue;
		// Localized string value for postfix
		public LocalizedValue postfix;
		// Color value for text
		public ColorValue textColorValue;
		// Int value for text's font size
		public IntegerValue fontSizeValue;
		// DateDisplayType that defins the way the date is shownm
		public DateDisplayType displayType;
		// String value used for formatting the date time in the correct way.
		public StringValue format;

		// Private reference to the text on the same object
		private Text text;
		// Private list of potential modify actions from other binds
		private List<ModifyDataBindText> modifyActions;
		// Private list of potential color modify actions from other binds
		private List<ModifyDataBindColor> modifyColorActions;
		// UITextEvents reference for text events
		private UITextEvents textEvents;

		// Used to get our needed references to the text component on the same object, as well as intial setup for some of the values
		protected void Awake()
		{
			// Everything here runs in Awake so the lists and subscriptions exist before BindData
			// can run and use them.
			text = GetComponent<Text>();
			modifyActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
			modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
			textEvents = gameObject.GetOrAddComponent<UITextEvents>();
			// Text changes made from outside are routed back to UpdateValues, so colour and font
			// size flow from the component into the data as well.
			textEvents.Subscribe(textEvents.EventName, UpdateValues);
		}
		// Function used for binding all of the values to the data we need
		protected override void BindData()
		{
			base.BindData();

			if (prefix.IsReference) { valueSubs.Add(prefix.Subscribe(context, UpdateText)); }
			if (postfix.IsReference) { valueSubs.Add(postfix.Subscribe(context, UpdateText)); }
			valueSubs.Add(dateValue.Subscribe(context, UpdateText));
			// Called unconditionally because the date value is always subscribed, so the text is
			// filled once at bind time even when no prefix or postfix is a reference.
			UpdateText(null);

			if (textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
				// The colour modifiers are applied in list order, each getting the previous
				// result, so a later modifier sees the already altered colour.
				Color col = textColorValue.GetValue(context);

				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col, UpdateTextColor);
				}

				text.color = col;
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
			// Only colour and font size are written back; the date is never parsed from the text.
			Text evtText = (evt.data as Text);

			// A modified colour is not written back over the bound value.
			if (textColorValue.IsReference && modifyColorActions.Count == 0)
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
			// Prefix Logic
			string thePrefix = prefix.GetValue(context);
			// Body Logic
			string body = string.Empty;
			DateTime dt = dateValue.GetValue(context);

			switch (displayType)
			{
				case DateDisplayType.Formatted:
					body = dt.ToString(format.GetValue(context));
					break;
				case DateDisplayType.Normal:
					body = dt.ToString();
					break;
				case DateDisplayType.Delta:
					// Compared against local time, so a date already in the past still shows a
					// positive count because every branch uses Math.Abs.
					TimeSpan delta = (dt - DateTime.Now);
					// Only the largest non-zero unit is shown, for example 1 day and 5 hours shows
					// "1 Day". When the gap is under one second in every unit, the body stays
					// empty.
					if (delta.Days != 0)
					{
						if (Math.Abs(delta.Days) == 1)
						{
							body = Math.Abs(delta.Days) + " Day";

						}
						else
						{
							body = Math.Abs(delta.Days) + " Days";
						}
					}
					else if (delta.Hours != 0)
					{
						if (Math.Abs(delta.Hours) == 1)
						{
							body = Math.Abs(delta.Hours) + " Hour";

						}
						else
						{
							body = Math.Abs(delta.Hours) + " Hours";
						}
					}
					else if (delta.Minutes != 0)
					{
						if (Math.Abs(delta.Minutes) == 1)
						{
							body = Math.Abs(delta.Minutes) + " Minute";
						}
						else
						{
							body = Math.Abs(delta.Minutes) + " Minutes";
						}
					}
					else if (delta.Seconds != 0)
					{
						if (Math.Abs(delta.Seconds) == 1)
						{
							body = Math.Abs(delta.Seconds) + " Second";
						}
						else
						{
							body = Math.Abs(delta.Seconds) + " Seconds";
						}
					}
					break;
			}
			// Postfix Logic
			string thePostfix = postfix.GetValue(context);

			// Every modifier changes all three parts before the next modifier runs, so the order
			// of the components on the object decides the result.
			foreach (ModifyDataBindText mod in modifyActions)
			{
				thePrefix = mod.ModifyPrefix(context, thePrefix);
				body = mod.ModifyBody(context, body);
				thePostfix = mod.ModifyPostfix(context, thePostfix);
			}

			text.text = thePrefix + body + thePostfix;
		}
		// Function used for updating our text color if the text color has changed
		private void UpdateTextColor(CATEvent evt)
		{
			if (evt.data != null)
			{
				Color col = Color.white;
				// Event data that is not a Color falls back to white instead of throwing.
				if (evt.data is Color) { col = (Color)evt.data; }

				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col, UpdateTextColor);
				}

				text.color = col;
			}
		}
		// Function used for updating our text's font size when the font size value is changed
		private void UpdateFontSize(CATEvent evt)
		{
			// CoerceData converts the event payload, so non-int data can still set the font size.
			text.fontSize = CoerceData<int>(evt.data);
		}
		// Override of the ValidateData function in order for proper Inspector validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("dateValue"));

			results.AddRange(ValidateField("textColorValue"));
			results.AddRange(ValidateField("fontSizeValue"));

			return results;
		}
	}
}
