/*
 * Specializes AddToList for ScriptableObject elements; the constructor defaults value to a
 * ScriptableObjectValue built with CATargetType.Owner.
 */
using UnityEngine;
using EldeVia.CAT.Values;


namespace EldeVia.CAT
{
    public class AddToScriptableObjectListAction : AddToList<ScriptableObject, ScriptableObjectValue, ScriptableObjectListValue>
    {
        public AddToScriptableObjectListAction()
        {
            value = new ScriptableObjectValue(CATargetType.Owner);
        }
    }
}
