/*
 * Closes SetValueAction over UntypedValue and object, so any value type fits; it adds no members.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Sets an untyped value to another value.")]
    public class SetUntypedValueAction : SetValueAction<UntypedValue,object>
    {
    }
}
