/*
 * Specializes the generic set-value action for Color, using ColorValue as its wrapper type.
 */
using System;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Sets a color value to another color value.", new string[] { })]
	public class SetColorValueAction : SetValueAction<ColorValue, Color>
	{
	}
}
