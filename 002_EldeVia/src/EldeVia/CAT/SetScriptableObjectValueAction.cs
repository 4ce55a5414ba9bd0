/*
 * Specializes the generic set-value action for ScriptableObject references, using
 * ScriptableObjectValue as the wrapper type.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Sets an scriptable object value to another value.", new string[] { })]
	public class SetScriptableObjectValueAction : SetValueAction<ScriptableObjectValue, ScriptableObject>
	{
	}
}
