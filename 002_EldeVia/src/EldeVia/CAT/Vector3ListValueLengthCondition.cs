using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// A length comparison Condition for Vector3ListValues.
    /// </summary>
    public class Vector3ListValueLengthCondition : Values.ListLengthCondition<Vector3, Values.Vector3ListValue>
    {

	/// <summary>
	/// Defaults the vector list being measured to the owner's own value.
	/// </summary>
	public Vector3ListValueLengthCondition()
	{
	    this.targetValue = new Values.Vector3ListValue(CATargetType.Owner);
	}
    }
}
