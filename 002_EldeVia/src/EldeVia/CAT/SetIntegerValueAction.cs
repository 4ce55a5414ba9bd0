/*
 * Specializes the generic set-value action for int, using IntegerValue as wrapper.
 */
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Sets an integer value to another value.", new string[] { })]
	public class SetIntegerValueAction : SetValueAction<IntegerValue, int>
	{
	}
}
