/*
 * Specializes AddToList for GameObject elements; the constructor defaults value to a
 * GameObjectValue built with CATargetType.Owner.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToGameObjectListAction : AddToList<GameObject, GameObjectValue, GameObjectListValue>
    {
        public AddToGameObjectListAction()
        {
            value = new GameObjectValue(CATargetType.Owner);
        }
    }
}
