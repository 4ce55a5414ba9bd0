/*
 * A concrete Material value; all behaviour comes from CATGenericValueComponent.
 */
namespace EldeVia.CAT.Values
{
	public class MaterialValueComponent : CATGenericValueComponent<UnityEngine.Material>
	{
	}
}
