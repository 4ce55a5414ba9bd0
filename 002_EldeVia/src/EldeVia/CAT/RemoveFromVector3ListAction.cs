/*
 * Specializes the generic list-removal action for Vector3 items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromVector3ListAction : RemoveFromList<Vector3, Vector3Value, Vector3ListValue>
	{
	}
}
