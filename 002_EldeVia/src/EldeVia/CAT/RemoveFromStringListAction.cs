/*
 * Specializes the generic list-removal action for string items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromStringListAction : RemoveFromList<string, StringValue, StringListValue>
	{
	}
}
