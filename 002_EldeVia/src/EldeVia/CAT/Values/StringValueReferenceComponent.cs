/*
 * Fixes the value reference component's type parameter to string, under Custom.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    [CATegory("Custom")]
    public class StringValueReferenceComponent : ValueReferenceComponent<string> {
    }
}
