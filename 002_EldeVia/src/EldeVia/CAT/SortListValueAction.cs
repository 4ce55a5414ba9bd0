/*
 * Instant action that reads sourceList, sorts it if it is an ICATListValue, and stores the result
 * in targetList. Sorting goes to the list's GenericSort with the chosen direction and the optional
 * sort field name. A source that is not a list only logs a warning and leaves targetList
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
	[CATDescription("Sorts the list pointed to by sourceList and saves the result in targetList.",
		"sourceList: The list to be sorted (can be any type)",
		"direction: The direction to sort the list in.",
		"sortField: Optional field name to sort the list by.",
		"targetList: The list to be cleared (can be any type)"
		)]
    public class SortListValueAction : CATInstantAction
    {
		[Tooltip("The list to be sorted (can be any type)")]
		public ValueReference sourceList;

		[Tooltip("The direction to sort the list in.")]
		public SortDirection direction;
		[Tooltip("The list to save the result in (must be same type as sourceList and can be sourceList)")]
		public ValueReference targetList;

		[Tooltip("Optional field name to sort the list by.")]
		public StringValue sortField;
		
		protected override void DoAction (CATContext context)
		{
			var sourceListObj = sourceList.GetValue(context);
			var tmpl = sourceListObj as ICATListValue;
			if(tmpl != null)
			{
				// The sorted result is set through the object overload, so targetList receives
				// GenericSort's return value as it is; the tooltip allows the target to be the
				// source itself.
				targetList.SetValue<object>(context, tmpl.GenericSort(context, direction, sortField.GetValue(context)));
			}
			else
			{
				Debug.LogWarning("Attempting to sort " + sourceListObj + " which is not a list.", gameObject);
			}
		}
		
		public override System.Collections.Generic.List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate();
			
			results.AddRange(ValidateField("sourceList"));
			results.AddRange(ValidateField("targetList"));
			results.AddRange(ValidateField("sortField"));
			
			return results;
		}
		
	}
}
