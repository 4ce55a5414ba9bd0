/*
 * Specializes the generic set-value action for float, wrapped as FloatValue.
 */
using System;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	public class SetFloatValueAction : SetValueAction<FloatValue, float>
	{
	}
}
