/*
 * Specializes the generic list-removal action for int items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromIntegerListAction : RemoveFromList<int, IntegerValue, IntegerListValue>
	{
	}
}
