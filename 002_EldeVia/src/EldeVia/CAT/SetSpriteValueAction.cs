/*
 * Specializes the generic set-value action for Sprite, wrapped as SpriteValue.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	public class SetSpriteValueAction : SetValueAction<SpriteValue, Sprite>
	{
	}
}
