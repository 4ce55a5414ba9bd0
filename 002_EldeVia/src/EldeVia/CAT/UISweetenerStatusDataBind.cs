/*
 * Shows a three-state status line for a sweetener instance, setting both text and color. A missing
 * ready fighter takes precedence over missing ingredients, and the ready message appears only when
 * both checks pass. BindData refreshes immediately and then again on every global "OnBlock" event.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using TreatFighterCalculator.Models;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [RequireComponent(typeof(Text))]
    public class UISweetenerStatusDataBind : DataBindBase
    {
        /// <summary>
        /// Despite its name, this field holds a sweetener instance value and not a recipe value.
        /// </summary>
        public SweetenerInstanceValue recipe;
        public LocalizedValue hasIngredients;
        public LocalizedValue missingIngredients;
        public LocalizedValue missingFighters;
        public ColorValue hasIngredientsColor = new ColorValue(Color.green);
        public ColorValue missingIngredientsColor = new ColorValue(Color.red);
        public ColorValue missingFightersColor = new ColorValue(Color.red);

        private Text text;

        protected void Awake()
        {
            text = GetComponent<Text>();
        }

        protected override void BindData()
        {
            base.BindData();
            UpdateText(null);
            bindSubs.Add(CATEventManager.SubscribeGlobal("OnBlock", UpdateText));
        }

        private void UpdateText(CATEvent evt)
        {
            if(text == null)
            {
                // The destroyed Text compares equal to null, so the handler unsubscribes itself
                // and returns.
                ClearSubs(false);
                return;
            }

            SweetenerInstance instance = recipe.GetValue(context);
            if(instance == null)
            {
                // With no instance, the previous text and color are kept.
                return;
            }

            // Fighter readiness is checked first, so an instance lacking both fighters and
            // ingredients shows the missing-fighters message.
            if(!instance.AnyFightersReady)
            {
                text.text = missingFighters.GetValue(context);
                text.color = missingFightersColor.GetValue(context);
            }
            else if(!recipe.GetValue(context).HasIngredients)
            {
                text.text = missingIngredients.GetValue(context);
                text.color = missingIngredientsColor.GetValue(context);
            }
            else
            {
                text.text = hasIngredients.GetValue(context);
                text.color = hasIngredientsColor.GetValue(context);
            }
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            // Validation checks the instance field plus the has-ingredients and
            // missing-ingredients labels.
            results.AddRange(ValidateField(nameof(recipe)));
            results.AddRange(ValidateField(nameof(hasIngredients)));
            results.AddRange(ValidateField(nameof(missingIngredients)));
            return results;
        }
    }
}
