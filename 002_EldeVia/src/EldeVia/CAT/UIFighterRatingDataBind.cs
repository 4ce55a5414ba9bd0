/*
 * Shows a fighter's rating against a maximum derived from its sweetness on the required Text
 * component, between localized prefix and postfix strings. It can also bind the text's color and
 * font size. BindData subscribes to each referenced value so a change redraws or restyles the
 * text. Events from the text component write its color and size back into those referenced values.
 * The rating text is drawn at once when the prefix, the postfix or the fighter is a reference.
 */
using Treatfighter.Activities;
using Treatfighter.Models;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace EldeVia.CAT
{
    [RequireComponent(typeof(Text))]
    public class UIFighterRatingDataBind : DataBindBase
    {
        public CAT.Values.LocalizedValue prefix;
        public FighterValue fighter;
        public CAT.Values.LocalizedValue postfix;

		public ColorValue textColorValue;
		public CAT.Values.IntegerValue fontSizeValue;
		
        private Text text;
        private UITextEvents textEvents;

        protected void Awake()
        {
            text = GetComponent<Text>();
            textEvents = gameObject.GetOrAddComponent<UITextEvents>();
            // Events from the text component are routed to UpdateValues, which copies the
            // component's current styling into the bound values.
            textEvents.Subscribe(textEvents.EventName, UpdateValues);
        }

        protected override void BindData()
        {
            base.BindData();

            bool setNow = false;

            if (prefix.IsReference)
            {
                valueSubs.Add(prefix.Subscribe(context, UpdateText));
                setNow = true;
            }
            if (postfix.IsReference)
            {
                valueSubs.Add(postfix.Subscribe(context, UpdateText));
                setNow = true;
            }

            if (fighter.IsReference)
            {
                valueSubs.Add(fighter.Subscribe(context, UpdateText));
                setNow = true;
            }

            if (setNow) { UpdateText(null); }

			// Color
			if (textColorValue.IsReference) {
				valueSubs.Add(textColorValue.Subscribe(context, UpdateTextColor));
				text.color = textColorValue.GetValue(context);
			}

			// FontSize
			if (fontSizeValue.IsReference) {
				valueSubs.Add(fontSizeValue.Subscribe(context, UpdateFontSize));
				text.fontSize = fontSizeValue.GetValue(context);
			}
        }

        private void UpdateValues(CATEvent evt)
        {
			// Only color and size values that are references receive the component's settings;
			// literal values are left alone.
			Text inText = evt.data as Text;

			if (textColorValue.IsReference) {
				textColorValue.SetValue(context, inText.color);
			}
			if (fontSizeValue.IsReference) {
				fontSizeValue.SetValue(context, inText.fontSize);
			}
        }

        private void UpdateText(CATEvent evt)
        {
            string toParse = string.Empty;
            var currFighter = fighter.GetValue(context);

            int rating = currFighter.Rating;
            // The maximum is sweetness times 100 plus 1000, capped at 2000 when shown. Sweetness 3
            // gives 1300; sweetness 10 or above shows 2000.
            double maximumRating = ((int) currFighter.Sweetness * 100 + 1000);

            toParse += prefix.GetValue(context);
            // N0 formats with the current culture's group separators and no decimals; for example,
            // 1500 becomes "1,500" in an English culture.
            toParse += rating.ToString("N0");
            toParse += " / ";
            if (maximumRating < 2000)
            {
                toParse += maximumRating.ToString("N0");
            }
            else
            {
                toParse += "2000";
            }
            toParse += postfix.GetValue(context);

            text.text = toParse;
        }

		private void UpdateTextColor(CATEvent evt) {
			if(evt.data != null)
			{
				this.text.color = (Color)evt.data;
			}
		}

		private void UpdateFontSize(CATEvent evt) {
			this.text.fontSize = CoerceData<int>(evt.data);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("fighter"));
			results.AddRange(ValidateField("textColorValue"));
			results.AddRange(ValidateField("fontSizeValue"));
			return results;
		}
    }
}
