/*
 * Specializes the generic list value component to hold Quaternion elements.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    public class QuaternionListValueComponent : CATGenericListValueComponent<Quaternion> {


    }
}
