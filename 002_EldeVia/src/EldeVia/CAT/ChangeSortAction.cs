/*
 * Copies this action's sort direction and sort field reference onto each targeted
 * UILayoutGroupDataBind, then asks the bind to re-sort. Objects without the component are skipped.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription("Changes the sorting of a UI Layout Group Data Bind.",
        "target: The UI Layout Group Data Bind to change the sorting of.",
        "sortDirection: The direction to sort.",
        "sortField: The field to sort on.")]
    public class ChangeSortAction : CATInstantAction
    {
        [Tooltip("The UI Layout Group Data Bind to change the sorting of.")]
        public CATarget target;

        [Tooltip("The direction to sort.")]
        public SortDirection sortDirection;

        [Tooltip("The field to sort on.")]
        public UntypedValue sortField;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, obj =>
            {
                UILayoutGroupDataBind dataBind = obj.GetComponent<UILayoutGroupDataBind>();
                if (dataBind == null)
                    return;
                dataBind.sortDirection = sortDirection;
                // Only the reference target and name are copied onto the bind's own sortField, so
                // the bind resolves the field itself rather than sharing this value object.
                dataBind.sortField.referenceTarget = sortField.referenceTarget;
                dataBind.sortField.referenceName = sortField.referenceName;
                // Resort runs only after both the direction and the field are set, so it uses the
                // new settings together.
                dataBind.Resort();
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("sortField"));
            
            return results;
        }
    }
}
