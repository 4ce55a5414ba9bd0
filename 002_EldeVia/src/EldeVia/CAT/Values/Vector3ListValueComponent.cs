/*
 * Specializes CATGenericListValueComponent for Vector3 elements; all behaviour comes from that
 * base class.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.Values
{
    public class Vector3ListValueComponent : CATGenericListValueComponent<Vector3>
    {


    }
}
