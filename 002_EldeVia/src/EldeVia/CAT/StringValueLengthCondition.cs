/*
 * Checks the character count of a string value against an integer, using the difference of length
 * minus compareTo. Each comparison type rejects as soon as that difference rules it out. A passing
 * check adds the targets of the string's reference when that reference is not the owner.
 * Validation warns about a negative literal compare value and about an owner reference.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Ckecks the length of a string against a comparison type
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("Checks the length of a string against the compasison type condition.", new string[] {
	"target: The object to check the length of.",
	"comparison: Comparison Type.",
	"compareTo: Number to compare the string length to.",
	"range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
	})]
    public class StringValueLengthCondition : CATCondition
    {

	#region Components

	public Values.StringValue target = new Values.StringValue(CATargetType.Owner);
	public ComparisonType comparisonType;
	public Values.IntegerValue compareTo;
	public Values.IntegerValue range;

	#endregion


	// Compares the character count of the target string; a null string fails the check.
	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{
	    var target = this.target.GetValue(context);
	    if (target == null) return Deferred.Succeed(false);
	    var compare = compareTo.GetValue(context);

	    // Example: "abc" against 5 gives -2, so LessThan passes, and InRange passes for range 3 (2
	    // < 3) but fails for range 2.
	    var difference = target.Length - compare;

	    switch (comparisonType)
	    {
		case ComparisonType.Equal:
		    if (difference != 0) return Deferred.Succeed(false);
		    break;
		case ComparisonType.GreaterThan:
		    if (difference <= 0) return Deferred.Succeed(false);
		    break;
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

	    if (this.target.referenceTarget.type != CATargetType.Owner)
	    {
		newTargets.AddRange(this.target.referenceTarget.GetTargets(context));
	    }

	    return Deferred.Succeed(true);
	}


	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
	    // These calls pass the field object alongside its name.
	    results.AddRange(ValidateField("target", target));
	    results.AddRange(ValidateField("compareTo", compareTo));

	    if (compareTo != null && !compareTo.IsReference && compareTo.value < 0)
	    {
		results.Add(ValidationResult.Warning(this, "compareTo", "The number to compare to needs to be greater than -1."));
	    }

	    // The target field starts with an owner reference, so a newly added condition gets this
	    // warning until the target is changed.
	    if (target != null && target.referenceTarget.type == CATargetType.Owner)
	    {
		results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));
	    }

	    return results;
	}

	#endregion
    }
}
