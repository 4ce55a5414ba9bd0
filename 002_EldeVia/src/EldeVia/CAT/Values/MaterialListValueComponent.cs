/*
 * A concrete Material list value; all behaviour comes from CATGenericListValueComponent.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
	public class  MaterialListValueComponent : CATGenericListValueComponent<Material>
	{

	}
}
