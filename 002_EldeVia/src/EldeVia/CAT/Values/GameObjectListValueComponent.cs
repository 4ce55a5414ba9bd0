/*
 * A concrete GameObject list value; all behaviour comes from CATGenericListValueComponent.
 */
namespace EldeVia.CAT.Values
{
	public  class GameObjectListValueComponent : CATGenericListValueComponent<UnityEngine.GameObject>
	{
	}
}
