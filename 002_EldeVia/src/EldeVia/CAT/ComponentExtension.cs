/*
 * Returns the component of type T already on a GameObject, adding one only when none is found.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public static class ComponentExtension
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T bind = gameObject.GetComponent<T>();
            if (bind == null) {
                bind = gameObject.AddComponent<T>();
            }
            return bind;
        }
    }
}
