/*
 * Specializes the generic set-value action for bool, wrapped as BoolValue.
 */
using System;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	public class SetBoolValueAction : SetValueAction<BoolValue, bool>
	{
	}
}
