/*
 * Closes SetValueAction over StringValue and string under Action/Values; it adds no members.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    public class SetStringValueAction : SetValueAction<StringValue,string>
    {
    }
}
