/*
 * Specializes the generic set-value action for whole GameObject lists, using GameObjectListValue
 * as the wrapper type.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values/Lists")]
	[CATDescription("Sets a GameObject List to a GameObject List Value.", new string[] {})]
	public class SetGameObjectListValueAction : SetValueAction<GameObjectListValue, List<GameObject>>
	{
	}
}
