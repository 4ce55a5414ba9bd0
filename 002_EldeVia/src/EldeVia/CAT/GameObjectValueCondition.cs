/*
 * Checks one GameObject, read from target, against the GameObjects that compareTo resolves to,
 * according to the chosen comparison. When a comparison passes, the target object is added to
 * newTargets and the check succeeds with true. Failing comparisons and unhandled comparison types
 * succeed with false and add nothing.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    /// <summary>
    /// A comparison value Condition for GameObjects.
    /// </summary>
    [CATegory("Condition/Values"), CATDescription("True if the target value fulfils the comparison type of the comparison value.", new string[] {
	"target: The target GameObject to compare.",
	"comparison: The type of comparison to make.",
	"compareTo: The value the target should be compared against."
	})]
    public class GameObjectValueCondition : CATCondition
    {

	#region Components

	[Tooltip("The target GameObject to compare.")]
	public Values.GameObjectValue target = new Values.GameObjectValue(CATargetType.Owner);
	[Tooltip("The type of comparison to make.")]
	public ObjectComparisonType comparison;
	[Tooltip("The value the target should be compared against.")]
	public CATarget compareTo;

	#endregion


	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{

		var targetObject = this.target.GetValue(context);
		var compareObjects = this.compareTo.GetTargets(context);
		switch (comparison)
		{
			// Equal needs exactly one compare object: if compareTo resolves to A and B and the
			// target is A, Equal is false even though In is true.
			case ObjectComparisonType.Equal:
				if (compareObjects.Count == 1 && compareObjects[0] == targetObject)
				{
					newTargets.Add(targetObject);
					return Deferred.Succeed(true);
				}
				return Deferred.Succeed(false);
			case ObjectComparisonType.In:
				bool compareFound = false;
				for (int i = 0; i < compareObjects.Count; i++)
				{
					if (targetObject == compareObjects[i])
					{
						compareFound = true;
						break;
					}
				}
				if (compareFound)
				{
					newTargets.Add(targetObject);
					return Deferred.Succeed(true);
				}
				return Deferred.Succeed(false);
			// IsNull ignores compareTo, and on success the null target itself is added to
			// newTargets.
			case ObjectComparisonType.IsNull:
				if (targetObject == null)
				{
					newTargets.Add(targetObject);
					return Deferred.Succeed(true);
				}
				return Deferred.Succeed(false);
			// This is the exact negation of Equal, so an empty compare list or a list of two or
			// more objects always passes.
			case ObjectComparisonType.NotEqual:
				if (compareObjects.Count != 1 || compareObjects[0] != targetObject)
				{
					newTargets.Add(targetObject);
					return Deferred.Succeed(true);
				}
				return Deferred.Succeed(false);
			case ObjectComparisonType.NotIn:
				// The flag is set when the target is found, so the check passes only while it
				// stays false after the loop.
				bool compareNotFound = false;
				for (int i = 0; i < compareObjects.Count; i++)
				{
					if (targetObject == compareObjects[i])
					{
						compareNotFound = true;
						break;
					}
				}
				if (!compareNotFound)
				{
					newTargets.Add(targetObject);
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

	    // A None target type adds a warning on top of the field checks.
	    if (compareTo.type == CATargetType.None)
		results.Add(ValidationResult.Warning(this, "compareTo", "No target is specified, so nothing will happen."));

	    return results;
	}

	#endregion
    }
}
