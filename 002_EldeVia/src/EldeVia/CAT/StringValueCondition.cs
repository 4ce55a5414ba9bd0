/*
 * Compares two strings after optional normalisation: both are lowercased unless caseSensitive is
 * set, and both are then trimmed when trimWhiteSpace is set. The normalised pair is tested for
 * sameness, difference or containment. Nothing is ever added to newTargets.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    /// <summary>
    /// Defines a comparison Condition for Strings.
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("Evaluates two strings and runs if the comparison type is met.", new string[] {
	"targetValue: The targeted string to compare.",
	"comparisonType: How you want to compare the strings.",
	"comparisonValue: The string that will be compared against.",
	"caseSensitive: Should the string comparison be case sensitive?",
	"trimWhiteSpace: Should whitespace be trimmed at the start and end?"
	})]
    public class StringValueCondition : CATCondition
    {

	#region Components

	[Tooltip("The targeted string to compare."), FormerlySerializedAs("target")]
	public Values.StringValue targetValue = new Values.StringValue(CATargetType.Owner);
	[Tooltip("How you want to compare the stirngs.")]
	public StringComparisonType comparisonType;
	[Tooltip("The string that will be compared against."), FormerlySerializedAs("comparison")]
	public Values.StringValue comparisonValue;
	[Tooltip("Shoud the string comparison be case sensitive?")]
	public bool caseSensitive;
	[Tooltip("Should whitespace be trimmed at the start and end?")]
	public bool trimWhiteSpace = true;

	#endregion

	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
	    results.AddRange(ValidateField("targetValue"));
	    results.AddRange(ValidateField("comparisonValue"));

	    return results;
	}

	#endregion


	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{

	    var target = targetValue.GetValue(context);
	    var compare = comparisonValue.GetValue(context);

	    // Example: target "  Hello" and compare "hello", with caseSensitive off and trimming on,
	    // both become "hello", so Same passes.
	    if (!caseSensitive)
	    {
		target = target.ToLower();
		compare = compare.ToLower();
	    }
	    if (trimWhiteSpace)
	    {
		target = target.Trim();
		compare = compare.Trim();
	    }

	    switch (comparisonType)
	    {
		case StringComparisonType.Same:
		    return Deferred.Succeed(target == compare);
		case StringComparisonType.Different:
		    return Deferred.Succeed(target != compare);
		// Contains runs on the normalised strings; an empty compare string is contained in every
		// target, so it always passes.
		case StringComparisonType.Contains:
		    return Deferred.Succeed(target.Contains(compare));
	    }

	    // A comparison type that matches no case returns a failed Deferred, not a successful false
	    // as the other branches do.
	    return Deferred.Fail(false);
	}
    }
}
