/*
 * Specializes the generic list value component to hold string elements.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {

    public class StringListValueComponent : CATGenericListValueComponent<string> {


    }
}
