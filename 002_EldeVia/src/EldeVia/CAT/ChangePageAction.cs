/*
 * Moves the page of each targeted object's UILayoutGroupDataBind back, forward or to a given page.
 * For Previous and Next the page value is a step size, and for Custom it is the page number
 * itself. Objects without the component are skipped.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription("Changes the page of a UI Layout Group Data Bind that is set to Paged mode.",
        "target: The UI Layout Group Data Bind to change the page of.",
        "direction: Whether to go to the next, previous, or custom page.",
        "page: The amount to change by or the page to jump to when direction is set to custom.")]
    public class ChangePageAction : CATInstantAction
    {
        [Tooltip("The UI Layout Group Data Bind to change the page of.")]
        public CATarget target;

        [Tooltip("Whether to go to the next, previous, or custom page.")]
        public PageDirection direction;

        [Tooltip("The amount to change by or the page to jump to when direction is set to custom.")]
        public IntegerValue page = new IntegerValue(1);

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, obj =>
            {
                UILayoutGroupDataBind dataBind = obj.GetComponent<UILayoutGroupDataBind>();
                // An object lacking the component is skipped silently, and the remaining targets
                // are still handled.
                if (dataBind == null)
                    return;
                switch (direction)
                {
                    case PageDirection.Previous:
                        // The page value is read separately for each target, e.g. with CurrentPage
                        // 3 and page 2, Previous gives 1, Next gives 5 and Custom gives 2.
                        dataBind.CurrentPage -= page.GetValue(context);
                        break;
                    case PageDirection.Next:
                        dataBind.CurrentPage += page.GetValue(context);
                        break;
                    case PageDirection.Custom:
                        dataBind.CurrentPage = page.GetValue(context);
                        break;
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("customPage"));
            
            return results;
        }
    }
}
