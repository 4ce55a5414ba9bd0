/*
 * Closes SetValueAction over Vector3Value and Vector3 under Action/Values; it adds no members.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Sets a Vector3 to a Vector3 Value.")]
    public class SetVector3ValueAction : SetValueAction<Vector3Value,Vector3>
    {
    }
}
