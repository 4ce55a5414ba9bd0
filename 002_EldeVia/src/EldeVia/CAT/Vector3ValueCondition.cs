/*
 * Compares two vectors in one of two ways. Equal and NotEqual test the vectors directly and return
 * at once. Magnitude, DotProduct and Distance reduce them to one float, which is then compared
 * with scalar using scalarComparison and, for InRange, range. Magnitude reads only the target
 * vector.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    /// <summary>
    /// Defines a comparison Condition for Vectors.
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("Evaluates two vectors and runs if the comparison type is met.", new string[] {
	"targetValue: The targeted vector to compare.",
	"comparisonType: How you want to compare the vectors.",
	"comparisonValue: The vector that will be compared against.",
	"caseSensitive: Should the vector comparison be case sensitive?",
	"trimWhiteSpace: Should whitespace be trimmed at the start and end?"
	})]
    public class Vector3ValueCondition : CATCondition
    {

	#region Components

	[Tooltip("The targeted vector to compare."), FormerlySerializedAs("target")]
	public Values.Vector3Value targetValue = new Values.Vector3Value(CATargetType.Owner);
	[Tooltip("How you want to compare the vectors.")]
	public VectorComparisonType comparisonType;
	[Tooltip("The vector that will be compared against."), FormerlySerializedAs("compairson")]
	public Values.Vector3Value comparisonValue;
	[Tooltip("Comparison for magnitude, dot product, and distance.")]
	public ComparisonType scalarComparison;
	[Tooltip("Used for scalar comparison")]
	public Values.FloatValue scalar;
	[Tooltip("Range used for scalar comparison")]
	public Values.FloatValue range;

	#endregion

	#region Validation

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
	    results.AddRange(ValidateField("targetValue"));
	    results.AddRange(ValidateField("comparisonValue"));
	    results.AddRange(ValidateField("scalar"));
	    results.AddRange(ValidateField("range"));

	    return results;
	}

	#endregion


	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{

	    var target = targetValue.GetValue(context);
	    var compare = comparisonValue.GetValue(context);

	    // For a comparison type with no case, the value stays 0 and is still compared with scalar.
	    float value = 0f;

	    switch (comparisonType)
	    {
		case VectorComparisonType.Equal:
		    // Unity's Vector3 equality is approximate, so very close vectors count as equal.
		    return Deferred.Succeed(target == compare);
		case VectorComparisonType.NotEqual:
		    return Deferred.Succeed(target != compare);
		case VectorComparisonType.Magnitude:
		    value = target.magnitude;
		    break;
		case VectorComparisonType.DotProduct:
		    value = Vector3.Dot(target, compare);
		    break;
		case VectorComparisonType.Distance:
		    // Example: target (0, 0, 0) and compare (3, 4, 0) give a distance of 5.
		    value = (compare - target).magnitude;
		    break;
		default:
		    break;
	    }

	    float scalar = this.scalar.GetValue(context);
	    float range = this.range.GetValue(context);

	    switch (scalarComparison)
	    {
		case ComparisonType.Equal:
		    // This is exact float equality: the magnitude of (1, 1, 0), about 1.4142, matches only
		    // a scalar with exactly the same value.
		    return Deferred.Succeed(scalar == value);
		case ComparisonType.NotEqual:
		    return Deferred.Succeed(scalar != value);
		case ComparisonType.GreaterThan:
		    return Deferred.Succeed(value > scalar);
		case ComparisonType.LessThan:
		    return Deferred.Succeed(value < scalar);
		case ComparisonType.InRange:
		    // The range is inclusive: value 4.5 with scalar 5 and range 0.5 passes.
		    return Deferred.Succeed(Math.Abs(value - scalar) <= range);
		default:
		    // The warning uses this condition's GameObject as its log context.
		    Debug.LogWarning("Invalid comparison type!", this.gameObject);
		    return Deferred.Succeed(false);
	    }
	}
    }
}
