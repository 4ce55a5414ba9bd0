namespace EldeVia.CAT
{
    /// <summary>
    /// A length comparison Condition for UntypedListValues.
    /// </summary>
    public class UntypedListValueLengthCondition : Values.ListLengthCondition<object, Values.UntypedListValue>
    {

	/// <summary>
	/// Defaults the untyped list being measured to the owner's own value.
	/// </summary>
	public UntypedListValueLengthCondition()
	{
	    this.targetValue = new Values.UntypedListValue(CATargetType.Owner);
	}
    }
}
