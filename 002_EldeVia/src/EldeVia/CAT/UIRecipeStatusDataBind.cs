/*
 * Shows whether the bound recipe has its ingredients, picking both the localized message and the
 * text color from that flag. BindData refreshes the text immediately and then on every global
 * "OnBlock" event.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [RequireComponent(typeof(Text))]
    public class UIRecipeStatusDataBind : DataBindBase
    {
        public RecipeValue recipe;
        public LocalizedValue hasIngredients;
        public LocalizedValue missingIngredients;
        /// <summary>
        /// These colors are used unless they are overridden on the component.
        /// </summary>
        public ColorValue hasIngredientsColor = new ColorValue(Color.green);
        public ColorValue missingIngredientsColor = new ColorValue(Color.red);

        private Text text;

        protected void Awake()
        {
            text = GetComponent<Text>();
        }

        protected override void BindData()
        {
            base.BindData();
            // It is called directly with a null event so the text is right before the first block
            // arrives. The handler never reads the event.
            UpdateText(null);
            bindSubs.Add(CATEventManager.SubscribeGlobal("OnBlock", UpdateText));
        }

        private void UpdateText(CATEvent evt)
        {
            if(text == null)
            {
                // The Text has been destroyed, so the subscription is removed instead of writing
                // to it.
                ClearSubs(false);
                return;
            }

            var recipeData = recipe.GetValue(context);
            if(recipeData == null)
            {
                // With no recipe, the previous text and color stay as they were.
                return;
            }
            if(recipeData.HasIngredients)
            {
                text.text = hasIngredients.GetValue(context);
                text.color = hasIngredientsColor.GetValue(context);
            }
            else
            {
                text.text = missingIngredients.GetValue(context);
                text.color = missingIngredientsColor.GetValue(context);
            }
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            // The color fields are not validated because they start with defaults.
            results.AddRange(ValidateField(nameof(recipe)));
            results.AddRange(ValidateField(nameof(hasIngredients)));
            results.AddRange(ValidateField(nameof(missingIngredients)));
            return results;
        }
    }
}
