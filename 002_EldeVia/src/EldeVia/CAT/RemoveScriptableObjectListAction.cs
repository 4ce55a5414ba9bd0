/*
 * Specializes the generic list-removal action for ScriptableObject items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveScriptableObjectListAction : RemoveFromList<ScriptableObject, ScriptableObjectValue, ScriptableObjectListValue>
	{
	}
}
