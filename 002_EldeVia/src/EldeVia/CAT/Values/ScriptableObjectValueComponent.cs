/*
 * Specializes the generic value component to hold one ScriptableObject reference.
 */
using UnityEngine;
namespace EldeVia.CAT.Values {
    public class ScriptableObjectValueComponent : CATGenericValueComponent<ScriptableObject> {
    }
}
