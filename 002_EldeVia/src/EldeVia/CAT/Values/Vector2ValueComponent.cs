/*
 * Specializes CATGenericValueComponent for Vector2; all behaviour comes from that base class.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    public class Vector2ValueComponent : CATGenericValueComponent<Vector2>
    {


    }
}
