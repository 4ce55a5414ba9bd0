namespace EldeVia.CAT
{
    /// <summary>
    /// A length comparison Condition for StringListValues.
    /// </summary>
    public class StringListValueLengthCondition : Values.ListLengthCondition<string, Values.StringListValue>
    {

	/// <summary>
	/// Defaults the string list being measured to the owner's own value.
	/// </summary>
	public StringListValueLengthCondition()
	{
	    this.targetValue = new Values.StringListValue(CATargetType.Owner);
	}
    }
}
