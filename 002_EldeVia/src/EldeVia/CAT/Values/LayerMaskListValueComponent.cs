/*
 * A concrete LayerMask list value; all behaviour comes from CATGenericListValueComponent.
 */
using UnityEngine;


namespace EldeVia.CAT.Values
{
	public class LayerMaskListValueComponent : CATGenericListValueComponent<LayerMask>
	{

	}
}
