/*
 * Specializes the generic list-removal action for float items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromFloatListAction : RemoveFromList<float, FloatValue, FloatListValue>
	{
	}
}
