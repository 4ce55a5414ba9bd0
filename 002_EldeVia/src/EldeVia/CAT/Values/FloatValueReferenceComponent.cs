/*
 * A concrete float form of ValueReferenceComponent that adds no members of its own.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Custom")]
    public class FloatValueReferenceComponent : ValueReferenceComponent<float>
    {
    }
}
