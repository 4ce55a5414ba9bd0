/*
 * Specializes the generic value component to hold a single Quaternion.
 */
using UnityEngine;
namespace EldeVia.CAT.Values {
    public class QuaternionValueComponent : CATGenericValueComponent<Quaternion> {
    }
}
