/*
 * A concrete GameObject form of ValueReferenceComponent that adds no members.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Custom")]
    public class GameObjectValueReferenceComponent : ValueReferenceComponent<GameObject>
    {
    }
}
