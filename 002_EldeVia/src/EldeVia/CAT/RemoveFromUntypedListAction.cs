/*
 * Specializes the generic list-removal action for untyped object items and wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromUntypedListAction : RemoveFromList<object, UntypedValue, UntypedListValue>
	{
	}
}
