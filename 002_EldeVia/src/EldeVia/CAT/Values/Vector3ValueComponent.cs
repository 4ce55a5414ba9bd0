/*
 * Specializes CATGenericValueComponent for Vector3; all behaviour comes from that base class.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.Values
{
    public class Vector3ValueComponent : CATGenericValueComponent<Vector3>
    {


    }
}
