/*
 * Specializes the generic list-removal action for GameObject items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromGameObjectListAction : RemoveFromList<GameObject, GameObjectValue, GameObjectListValue>
	{
	}
}
