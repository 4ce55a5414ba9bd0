using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	// Class used for linking string/Localized data to InputField component's text
	[RequireComponent(typeof(InputField))]
	public class UIInputFieldTextDataBind : DataBindBase
	{
		// Localized string value for prefix
		public LocalizedValue prefix;
		// Localized string value for text
		public LocalizedValue textValue;
		// Localized string value for postfix
		public LocalizedValue postfix;
		// Color value for text
		public ColorValue textColorValue;
		// Int value for text's font size
		public IntegerValue fontSizeValue;

		// Private reference to the InputField on the same object
		private InputField inputField;
		// Private reference to the update event callback
		private UnityAction<string> eventCallback;
		// Private list of potential modify actions from other binds
		private List<ModifyDataBindText> modifyTextActions;
		// Private list of potential color modify actions from other binds
		private List<ModifyDataBindColor> modifyColorActions;
		// Private flag set while the field text is being set from data
		private bool isUpdatingText;
		// Private copies of the prefix and postfix last shown in the field
		private string shownPrefix;
		private string shownPostfix;

		// Used to get our needed references to the Input Field component on the same object, as well as intial setup for some of the values
		protected void Awake()
		{
			inputField = GetComponent<InputField>();
			modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
			modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());
			// The callback is kept in a field so OnDestroy can remove this exact delegate; the new
			// string is ignored and read again from the field.
			eventCallback = (string _) => UpdateValues();
			inputField.onValueChanged.AddListener(eventCallback);
		}
		// Used for cleaning up any dynamically created data
		protected void OnDestroy()
		{
			// Removing this listener stops a destroyed bind from getting input changes.
			inputField.onValueChanged.RemoveListener(eventCallback);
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
			if (textValue.IsReference)
			{
				valueSubs.Add(textValue.Subscribe(context, UpdateText));
				didUpdate = true;
			}
			if (didUpdate) { UpdateText(null); }

			if (textColorValue.IsReference)
			{
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));

				Color col = textColorValue.GetValue(context);
				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col);
				}

				inputField.textComponent.color = col;
			}
			else if (modifyColorActions.Count > 0)
			{
				Color col = inputField.textComponent.color;
				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col);
				}

				inputField.textComponent.color = col;
			}
			if (fontSizeValue.IsReference)
			{
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				inputField.textComponent.fontSize = fontSizeValue.GetValue(context);
			}
		}
		// Function used for updating our values when the InputField component has been modified via hand
		private void UpdateValues()
		{
			if(inputField == null || isUpdatingText)
			{
				return;
			}

			if (textValue.IsReference)
			{
				// Only the body is written back; the shown prefix and postfix are removed first.
				string text = inputField.text ?? string.Empty;
				if (!string.IsNullOrEmpty(shownPrefix) && text.StartsWith(shownPrefix, System.StringComparison.Ordinal))
				{
					text = text.Substring(shownPrefix.Length);
				}
				if (!string.IsNullOrEmpty(shownPostfix) && text.EndsWith(shownPostfix, System.StringComparison.Ordinal))
				{
					text = text.Substring(0, text.Length - shownPostfix.Length);
				}
				textValue.SetValue(context, text);
			}
			// A modified colour is not written back over the bound value.
			if (textColorValue.IsReference && modifyColorActions.Count == 0)
			{
				textColorValue.SetValue(context, inputField.textComponent.color);
			}
			if (fontSizeValue.IsReference)
			{
				fontSizeValue.SetValue(context, inputField.textComponent.fontSize);
			}
		}
		// Function used for updating our text component when the underlying data changes
		private void UpdateText(CATEvent evt)
		{
			if ((inputField == null) || (inputField.textComponent == null))
			{
				// Once the input field or its text component is gone, the subscriptions are
				// dropped so later data changes stop calling in here.
				ClearSubs(false);
				return;
			}
			//Prefix Logic
			string thePrefix = prefix.GetValue(context);

			// Body Logic
			string body = textValue.GetValue(context);

			// Postfix Logic
			string thePostfix = postfix.GetValue(context);

			foreach (ModifyDataBindText mod in modifyTextActions)
			{
				thePrefix = mod.ModifyPrefix(context, thePrefix);
				body = mod.ModifyBody(context, body);
				thePostfix = mod.ModifyPostfix(context, thePostfix);
			}

			// Setting the text raises onValueChanged; UpdateValues skips it while the flag is set.
			shownPrefix = thePrefix;
			shownPostfix = thePostfix;
			isUpdatingText = true;
			try
			{
				inputField.text = thePrefix + body + thePostfix;
			}
			finally
			{
				isUpdatingText = false;
			}
		}
		// Function used for updating our text color if the text color has changed
		private void UpdateTextColor(CATEvent evt)
		{
			if (evt.data != null)
			{
				Color col = Color.white;
				if (evt.data is Color) { col = (Color)evt.data; }

				foreach (ModifyDataBindColor mod in modifyColorActions)
				{
					col = mod.ModifyColor(context, col, UpdateTextColor);
				}

				inputField.textComponent.color = col;
			}
		}
		// Function used for updating our text's font size when the font size value is changed
		private void UpdateFontSize(CATEvent evt)
		{
			inputField.textComponent.fontSize = CoerceData<int>(evt.data);
		}
		// Override of the ValidateData function in order for proper Inspector validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("textValue"));
			results.AddRange(ValidateField("textColorValue"));
			results.AddRange(ValidateField("fontSizeValue"));
			return results;
		}
	}
}
