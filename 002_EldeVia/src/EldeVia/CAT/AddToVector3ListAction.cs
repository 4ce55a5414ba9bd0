/*
 * Specializes AddToList for Vector3 elements; the constructor defaults value to a Vector3Value
 * built with CATargetType.Owner.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToVector3ListAction : AddToList<Vector3, Vector3Value, Vector3ListValue>
    {
        public AddToVector3ListAction()
        {
            value = new Vector3Value(CATargetType.Owner);
        }
    }
}
