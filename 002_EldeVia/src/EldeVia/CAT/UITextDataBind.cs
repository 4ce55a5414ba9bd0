/*
 * Binds a Text's content, color and font size to CAT values in both directions. The displayed
 * string joins a prefix, body and postfix, each passed through the ModifyDataBindText components.
 * Colors pass through the ModifyDataBindColor components. Edits that UITextEvents detects in the
 * Text are written back to the referenced values, except for text this bind set itself.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT{
    [RequireComponent(typeof(Text))]
	public class UITextDataBind : DataBindBase{
		public LocalizedValue prefix;
		public LocalizedValue textValue;
		public LocalizedValue postfix;
        public ColorValue textColorValue;
        public IntegerValue fontSizeValue;

        /// <summary>
        /// Modify the text being displayed;
        /// </summary>
        private List<ModifyDataBindText> modifyTextActions;

        /// <summary>
        /// Modify the color being displayed
        /// </summary>
        private List<ModifyDataBindColor> modifyColorActions;
        /// <summary>
        /// The last string this bind wrote. UpdateValues compares against it so that the bind's own
        /// writes do not flow back into textValue.
        /// </summary>
        private string shownText;

        private Text text;
        private UITextEvents textEvents;

        protected void Awake()
        {
            text = GetComponent<Text>();
            // Modifiers are taken from this GameObject once, in component order, and applied in
            // that order.
            modifyTextActions = new List<ModifyDataBindText>(GetComponents<ModifyDataBindText>());
            modifyColorActions = new List<ModifyDataBindColor>(GetComponents<ModifyDataBindColor>());

            textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            textEvents.Subscribe(textEvents.EventName, UpdateValues);
        }

        protected override void BindData()
        {
            base.BindData();

            // The text is rebuilt once, however many parts are references. When none of them is,
            // the Text keeps its authored content.
            bool updateText = false;

            if (prefix.IsReference)
            {
                valueSubs.Add(prefix.Subscribe(context, UpdateText));
                updateText = true;
            }
            
            if(postfix.IsReference)
            {
                valueSubs.Add(postfix.Subscribe(context, UpdateText));
                updateText = true;
            }

            if (textValue.IsReference)
            {
                valueSubs.Add(textValue.Subscribe(context, UpdateText));
                updateText = true;
            }

            if (updateText)
            {
                UpdateText(null);
            }

            // The bound color is passed through the color modifiers before it is shown.
            if (textColorValue.IsReference)
            {
                valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
                Color tempColor = textColorValue.GetValue(context);

                foreach(var modify in modifyColorActions)
                {
                    tempColor = modify.ModifyColor(context, tempColor);
                }

                text.color = tempColor;
            }
            else if(modifyColorActions.Count > 0)
            {
                // Without a color reference, the modifiers act once on the Text's current color.
                Color tempColor = text.color;

                foreach (var modify in modifyColorActions)
                {
                    tempColor = modify.ModifyColor(context, tempColor);
                }

                text.color = tempColor;
            }

            if (fontSizeValue.IsReference)
            {
                valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
                text.fontSize = fontSizeValue.GetValue(context);
            }
        }
        
        /// <summary>
        /// Handles a change reported for the Text. Content is written back only when it differs
        /// from what this bind displayed. For example, with prefix "HP: ", the text "HP: 42" stores
        /// "42".
        /// </summary>
        private void UpdateValues(CATEvent evt)
        {
            var localText = evt.data as Text;
            // The text this bind displayed itself is not read back, as modifiers changed it.
            if (textValue.IsReference && localText.text != shownText)
            {
                // Writes user-edited text back; the displayed prefix and postfix are stripped from
                // the whole displayed string first.
                string body = localText.text;
                string shownPrefix = prefix.GetValue(context);
                string shownPostfix = postfix.GetValue(context);
                foreach (var modify in modifyTextActions)
                {
                    shownPrefix = modify.ModifyPrefix(context, shownPrefix);
                    shownPostfix = modify.ModifyPostfix(context, shownPostfix);
                }
                if (!string.IsNullOrEmpty(shownPrefix) && body.StartsWith(shownPrefix))
                {
                    body = body.Substring(shownPrefix.Length);
                }
                if (!string.IsNullOrEmpty(shownPostfix) && body.EndsWith(shownPostfix))
                {
                    body = body.Substring(0, body.Length - shownPostfix.Length);
                }
                textValue.SetValue(context, body);
            }
            // Stores the raw Text color only when it differs from the color the bind would show
            // itself.
            if (textColorValue.IsReference)
            {
                Color shownColor = textColorValue.GetValue(context);
                foreach (var modify in modifyColorActions)
                {
                    shownColor = modify.ModifyColor(context, shownColor);
                }
                if (localText.color != shownColor)
                {
                    textColorValue.SetValue(context, localText.color);
                }
            }
            // The font size is written back on every event.
            if (fontSizeValue.IsReference)
            {
                fontSizeValue.SetValue(context, localText.fontSize);
            }
        }


        /// <summary>
        /// Any change to the prefix, body or postfix recomputes all three, so every modifier sees
        /// the current parts.
        /// </summary>
        private void UpdateText(CATEvent evt)
        {
            // If the Text is gone, the subscriptions are dropped instead of writing to it.
            if(text == null || text.gameObject == null)
            {
                ClearSubs(false);
                return;
            }
            
            string tempPrefix = prefix.GetValue(context);
            string tempText = textValue.GetValue(context);
            string tempPostfix = postfix.GetValue(context);

            foreach (var modify in modifyTextActions)
            {
                tempPrefix = modify.ModifyPrefix(context, tempPrefix);
                tempText = modify.ModifyBody(context, tempText);
                tempPostfix = modify.ModifyPostfix(context, tempPostfix);
            }

            shownText = tempPrefix + tempText + tempPostfix;
            text.text = shownText;
        }

        

        /// <summary>
        /// Null data is ignored. Data that is not a Color falls back to white before the modifiers
        /// run.
        /// </summary>
        private void UpdateTextColor(CATEvent evt)
        {
            if (evt.data != null)
            {
                Color? src = evt.data as Color?;
                Color finalValue = Color.white;

                if(src.HasValue)
                {
                    finalValue = src.Value;
                }

                foreach (var modify in modifyColorActions)
                {
                    // Each modifier receives this handler as a callback.
                    finalValue = modify.ModifyColor(context, finalValue, UpdateTextColor);
                }

                text.color = finalValue;
            }
        }

        private void UpdateFontSize(CATEvent evt)
        {
            text.fontSize = CoerceData<int>(evt.data);
        }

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
