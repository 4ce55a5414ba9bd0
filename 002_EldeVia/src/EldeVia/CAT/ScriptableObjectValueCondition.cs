/*
 * Compares a target ScriptableObject with a compareTo ScriptableObject using Unity object
 * equality. Only Equal, NotEqual and IsNull are handled; any other comparison type, such as In or
 * NotIn, succeeds with false. Nothing is ever added to newTargets.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    /// <summary>
    /// A comparison value Condition for ScriptableObjects.
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("True if the target value fulfils the comparison type of the comparison value.", new string[] {
	"target: The target ScriptableObject to compare.",
	"comparison: The type of comparison to make.",
	"compareTo: The value the target should be compared against."
	})]
    public class ScriptableObjectValueCondition : CATCondition
    {

	#region Components

	[Tooltip("The target ScriptableObject to compare.")]
	public Values.ScriptableObjectValue target = new Values.ScriptableObjectValue(CATargetType.Owner);
	[Tooltip("The type of comparison to make.")]
	public ObjectComparisonType comparison;
	[Tooltip("The value the target should be compared against.")]
	public Values.ScriptableObjectValue compareTo;

	#endregion


	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{

	    var targetObject = this.target.GetValue(context);
	    var compareObject = this.compareTo.GetValue(context);
	    switch (comparison)
	    {
		// Two null values count as equal, so Equal passes when neither value is set.
		case ObjectComparisonType.Equal:
		    if (compareObject == targetObject)
		    {
			return Deferred.Succeed(true);
		    }
		    return Deferred.Succeed(false);
		// IsNull looks only at the target; compareTo is read but has no effect.
		case ObjectComparisonType.IsNull:
		    if (targetObject == null)
		    {
			return Deferred.Succeed(true);
		    }
		    return Deferred.Succeed(false);
		// This is the exact negation of Equal: one null value and one set value pass.
		case ObjectComparisonType.NotEqual:
		    if (compareObject != targetObject)
		    {
			return Deferred.Succeed(true);
		    }
		    return Deferred.Succeed(false);
	    }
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
