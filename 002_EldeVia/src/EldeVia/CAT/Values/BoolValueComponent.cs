/*
 * A concrete bool value; all behaviour comes from CATGenericValueComponent.
 */
namespace EldeVia.CAT.Values
{
	public class BoolValueComponent : CATGenericValueComponent<bool>
	{
	}
}
