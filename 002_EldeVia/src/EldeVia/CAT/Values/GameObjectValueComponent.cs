/*
 * A concrete GameObject value; all behaviour comes from CATGenericValueComponent.
 */
namespace EldeVia.CAT.Values
{
	public class GameObjectValueComponent : CATGenericValueComponent<UnityEngine.GameObject>
	{
	}
}
