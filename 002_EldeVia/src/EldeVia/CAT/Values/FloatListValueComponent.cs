/*
 * A concrete float list value; behaviour, including per-item conversion on restore, comes from
 * CATGenericListValueComponent.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
	public class FloatListValueComponent : CATGenericListValueComponent<float>
	{
	}
}
