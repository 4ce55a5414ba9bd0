using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// A length comparison Condition for ScriptableObjectListValues.
    /// </summary>
    public class ScriptableObjectListValueLengthCondition : Values.ListLengthCondition<ScriptableObject, Values.ScriptableObjectListValue>
    {

	/// <summary>
	/// Defaults the ScriptableObject list being measured to the owner's own value.
	/// </summary>
	public ScriptableObjectListValueLengthCondition()
	{
	    this.targetValue = new Values.ScriptableObjectListValue(CATargetType.Owner);
	}
    }
}
