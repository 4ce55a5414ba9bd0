namespace EldeVia.CAT
{
    /// <summary>
    /// A length comparison Condition for IntegerListValues.
    /// </summary>
    public class IntegerListValueLengthCondition : Values.ListLengthCondition<int, Values.IntegerListValue>
    {

	/// <summary>
	/// Defaults the list being measured to the owner's own value.
	/// </summary>
	public IntegerListValueLengthCondition()
	{
	    this.targetValue = new Values.IntegerListValue(CATargetType.Owner);
	}
    }
}
