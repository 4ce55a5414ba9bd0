/*
 * Specializes the generic value component to hold a single string.
 */
using UnityEngine;
namespace EldeVia.CAT.Values {
    public class StringValueComponent : CATGenericValueComponent<string> {
    }
}
