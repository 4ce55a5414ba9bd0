/*
 * Compares two untyped values with object.Equals semantics, so equal boxed values match. In and
 * NotIn treat compareTo as a collection and only work when it resolves to an IList; otherwise both
 * return false. Every result is a successful Deferred, and nothing is ever added to newTargets.
 */
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// A comparison value Condition for untyped datatypes.
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("True if the target value fulfils the comparison type of the comparison value.", new string[] {
	"target: The target untyped value to compare.",
	"comparison: The type of comparison to make.",
	"compareTo: The value the target should be compared against."
	})]
    public class UntypedValueCondition : CATCondition
    {

	#region Components

	[Tooltip("The target untyped value to compare.")]
	public Values.UntypedValue target = new Values.UntypedValue(CATargetType.Owner);
	[Tooltip("The type of comparison to make.")]
	public ObjectComparisonType comparison;
	[Tooltip("The value the target should be compared against.")]
	public Values.UntypedValue compareTo;

	#endregion


	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{
	    var targetObject = this.target.GetValue(context);
	    var compareObject = this.compareTo.GetValue(context);
	    switch (comparison)
	    {
		case ObjectComparisonType.Equal:
		    // Both values are object-typed, so value equality is used. Two boxed equal integers
		    // compare as equal.
		    if (object.Equals(compareObject, targetObject))
		    {
			return Deferred.Succeed(true);
		    }
		    return Deferred.Succeed(false);
		case ObjectComparisonType.In:
		    bool compareFound = false;

		    // A string is not an IList, so a string compare value makes In false. An array such as
		    // [1, 2, 3] works, and a boxed 3 target is found in it.
		    if (compareObject is System.Collections.IList)
		    {
			var compareList = compareObject as System.Collections.IList;
			for (int i = 0; i < compareList.Count; i++)
			{
			    if (object.Equals(targetObject, compareList[i]))
			    {
				compareFound = true;
				break;
			    }
			}
			if (compareFound)
			{
			    return Deferred.Succeed(true);
			}
		    }
		    return Deferred.Succeed(false);
		case ObjectComparisonType.IsNull:
		    // IsNull checks only the target; compareTo has no effect.
		    if (targetObject == null)
		    {
			return Deferred.Succeed(true);
		    }
		    return Deferred.Succeed(false);
		case ObjectComparisonType.NotEqual:
		    // Two null values are equal under object.Equals, so NotEqual fails when both are null.
		    if (!object.Equals(compareObject, targetObject))
		    {
			return Deferred.Succeed(true);
		    }
		    return Deferred.Succeed(false);
		case ObjectComparisonType.NotIn:
		    bool compareNotFound = false;
		    // A compare value that is not an IList fails NotIn too, so a non-list value is neither
		    // in nor not in.
		    if (compareObject is System.Collections.IList)
		    {
			var compareList = compareObject as System.Collections.IList;
			for (int i = 0; i < compareList.Count; i++)
			{
			    // Value equality again, so boxed value types in the list match an equal
			    // target.
			    if (object.Equals(targetObject, compareList[i]))
			    {
				compareNotFound = true;
				break;
			    }
			}
			if (!compareNotFound)
			{
			    return Deferred.Succeed(true);
			}
		    }
		    return Deferred.Succeed(false);
	    }
	    // Comparison types without a case fall through to false.
	    return Deferred.Succeed(false);
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
	    results.AddRange(ValidateField("target"));
	    results.AddRange(ValidateField("compareTo"));

	    return results;
	}

	#endregion
    }
}
