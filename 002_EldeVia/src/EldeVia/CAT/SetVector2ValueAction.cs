/*
 * Closes SetValueAction over Vector2Value and Vector2 under Action/Values; it adds no members.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    public class SetVector2ValueAction : SetValueAction<Vector2Value,Vector2>
    {
    }
}
