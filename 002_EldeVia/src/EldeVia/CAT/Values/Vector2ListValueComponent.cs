/*
 * Specializes CATGenericListValueComponent for Vector2 elements; all behaviour comes from that
 * base class.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.Values
{
    public class Vector2ListValueComponent : CATGenericListValueComponent<Vector2>
    {


    }
}
