/*
 * Specializes the generic value component to hold a value of any type.
 */
using UnityEngine;
namespace EldeVia.CAT.Values {
    public class UntypedValueComponent : CATGenericValueComponent<object> {
    }
}
