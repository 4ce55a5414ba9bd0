/*
 * Reads PageCount from the UILayoutGroupDataBind on the first target and stores it in storeIn. If
 * there is no target or no such component, nothing is written and storeIn keeps its previous
 * content.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription("Gets the page count of a UI Layout Group Data Bind that is set to Paged mode.",
        "target: The UI Layout Group Data Bind to change the page of.",
        "storeIn: The value to store the answer in.")]
    public class GetPageCountAction : CATInstantAction
    {
        [Tooltip("The UI Layout Group Data Bind to change the page of.")]
        public CATarget target;

        [Tooltip("The value to store the answer in.")]
        public ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            // Only the first target is read, even when the target resolves to several objects.
            var t = target.First(context);
            if (t == null)
                return;
            UILayoutGroupDataBind dataBind = t.GetComponent<UILayoutGroupDataBind>();
            if (dataBind == null)
                return;

            // The count is written through the value reference, so whatever value it names
            // receives an int.
            storeIn.SetValue(context, dataBind.PageCount);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("storeIn"));

            return results;
        }
    }
}
