/*
 * A concrete int form of ValueReferenceComponent that adds no members.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Custom")]
    public class IntegerValueReferenceComponent : ValueReferenceComponent<int>
    {
    }
}
