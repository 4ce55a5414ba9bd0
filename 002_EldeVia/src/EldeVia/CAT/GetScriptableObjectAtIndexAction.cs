using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Reads the ScriptableObject at an index of a ScriptableObject list.
    /// </summary>
    public class GetScriptableObjectAtIndexAction : GetAtIndex<ScriptableObject, ScriptableObjectValue, ScriptableObjectListValue>
    {
        public GetScriptableObjectAtIndexAction()
        {}
    }
}
