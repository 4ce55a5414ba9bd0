/*
 * Specializes the generic list value component to hold ScriptableObject elements.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    public class ScriptableObjectListValueComponent : CATGenericListValueComponent<ScriptableObject> {


    }
}
