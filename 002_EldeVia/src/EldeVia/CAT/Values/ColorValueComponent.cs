/*
 * A concrete Color value; all behaviour comes from CATGenericValueComponent.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
	public class ColorValueComponent : CATGenericValueComponent<Color>
	{
    }
}
