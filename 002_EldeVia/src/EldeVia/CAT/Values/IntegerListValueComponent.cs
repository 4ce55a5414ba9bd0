/*
 * A concrete int list value; all behaviour comes from CATGenericListValueComponent.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
	public class IntegerListValueComponent : CATGenericListValueComponent<int>
	{
	}
}
