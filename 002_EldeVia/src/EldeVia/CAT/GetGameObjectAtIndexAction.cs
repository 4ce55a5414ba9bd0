using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Reads the GameObject at an index of a GameObject list.
    /// </summary>
    public class GetGameObjectAtIndexAction : GetAtIndex<GameObject, GameObjectValue, GameObjectListValue>
    {
        public GetGameObjectAtIndexAction()
        {}
    }
}
