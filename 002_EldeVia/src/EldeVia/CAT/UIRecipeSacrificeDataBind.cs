/*
 * Shows a localized yes or no label in a Text, depending on whether the bound recipe requires a
 * fighter quality other than Quality.None. The label is set once in BindData and then again on
 * every global "OnBlock" event. The subscription is kept in bindSubs so ClearSubs can remove it.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using Treatfighter.Models;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [RequireComponent(typeof(Text))]
    public class UIRecipeSacrificeDataBind : DataBindBase
    {
        public RecipeValue recipe;
        public LocalizedValue yes;
        public LocalizedValue no;

        private Text text;

        protected void Awake()
        {
            text = GetComponent<Text>();
        }

        protected override void BindData()
        {
            base.BindData();
            // A null recipe at bind only logs a warning. The subscription below is still added, so
            // the label fills in on a later block once a recipe is available.
            if(recipe.GetValue(context) != null)
            {
                // "yes" means the recipe demands a fighter quality, so a sacrifice is needed.
                // Quality.None shows "no".
                if(recipe.GetValue(context).RequiredFighterQuality != Quality.None)
                    text.text = yes.GetValue(context);
                else
                    text.text = no.GetValue(context);
            }
            else
            {
                Debug.LogWarning("Recipe was null!", this.gameObject);
            }

            bindSubs.Add(CATEventManager.SubscribeGlobal("OnBlock", UpdateText));
        }

        private void UpdateText(CATEvent evt)
        {
            // Unity's overloaded equality makes a destroyed Text compare equal to null. A handler
            // that fires after destruction therefore unsubscribes itself instead of writing.
            if(text == null)
            {
                ClearSubs(false);
                return;
            }

            // Unlike BindData, a null recipe is skipped silently here and the previous label is
            // kept.
            if(recipe.GetValue(context) == null)
                return;

            if(recipe.GetValue(context).RequiredFighterQuality != Quality.None)
                text.text = yes.GetValue(context);
            else
                text.text = no.GetValue(context);
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            // Validation covers the recipe and both labels.
            results.AddRange(ValidateField(nameof(recipe)));
            results.AddRange(ValidateField(nameof(yes)));
            results.AddRange(ValidateField(nameof(no)));
            return results;
        }
    }
}
