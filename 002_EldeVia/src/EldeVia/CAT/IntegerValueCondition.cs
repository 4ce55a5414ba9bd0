/*
 * Compares a target integer with a comparison integer through their difference, target minus
 * compare. Each comparison type returns false as soon as the difference rules it out. A passing
 * check adds the targets of the target value's reference, unless that reference is the owner, and
 * succeeds with true.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    /// <summary>
    /// Defines a comparison Condition for Integers.
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("Evaluates two integers and runs if the comparison type is met.", new string[] {
	"targetValue: The targeted integer to compare.",
	"comparisonType: How you want to compare the integers.",
	"comparisonValue: The integer value the target should be compared against.",
	"range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
	})]
    public class IntegerValueCondition : CATCondition
    {

	#region Components

	[Tooltip("The targeted integer to compare."), FormerlySerializedAs("target")]
	public Values.IntegerValue targetValue = new Values.IntegerValue(CATargetType.Owner);
	[Tooltip("How you want to compare the strings.")]
	public ComparisonType comparisonType;
	[Tooltip("The string that will be compared against."), FormerlySerializedAs("comparison")]
	public Values.IntegerValue comparisonValue;
	[Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
	public Values.IntegerValue range;

	#endregion


	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{

	    var target = targetValue.GetValue(context);
	    var compare = comparisonValue.GetValue(context);

	    var difference = target - compare;

	    // A comparison type that matches no case leaves the check passing.
	    switch (comparisonType)
	    {
		case ComparisonType.Equal:
		    if (difference != 0) return Deferred.Succeed(false);
		    break;
		case ComparisonType.GreaterThan:
		    if (difference <= 0) return Deferred.Succeed(false);
		    break;
		// The difference must be strictly inside the range: target 7, compare 5 and range 2 give
		// |2| >= 2, so the check fails, while range 3 passes. A range of zero or less never
		// passes.
		case ComparisonType.InRange:
		    if (Math.Abs(difference) >= range.GetValue(context)) return Deferred.Succeed(false);
		    break;
		case ComparisonType.LessThan:
		    if (difference >= 0) return Deferred.Succeed(false);
		    break;
		case ComparisonType.NotEqual:
		    if (difference == 0) return Deferred.Succeed(false);
		    break;
	    }

	    // With an owner reference the check passes without adding any targets.
	    if (targetValue.referenceTarget.type != CATargetType.Owner)
	    {
		newTargets.AddRange(targetValue.referenceTarget.GetTargets(context));
	    }

	    return Deferred.Succeed(true);
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
	    results.AddRange(ValidateField("targetValue"));
	    results.AddRange(ValidateField("comparisonValue"));
	    // range is validated even when the comparison type does not use it.
	    results.AddRange(ValidateField("range"));

	    return results;
	}

	#endregion
    }
}
