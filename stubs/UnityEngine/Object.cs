// Stand-in for Unity's engine: UnityEngine.Object with Unity's fake null, Instantiate, Destroy, and ScriptableObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName = "";

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? "";

        internal bool Alive => !destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            EngineLoop.QueueDestroy(obj);
        }

        // No scene is ever unloaded here, so every object already survives.
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate((Object)original, null, false, true, position, rotation);
            return (T)clone;
        }

        private static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
            => Instantiate(original, parent, worldPositionStays, false, default, default);

        private static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return Serializer.CloneScriptableObject(so);
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Serializer.CloneTree(source, map);
            Transform t = clone.transform;
            if (parent != null) t.SetParentSilently(parent);
            if (place)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent != null && worldPositionStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            clone.FinishConstruction();
            return map[original];
        }

        /// <summary>
        /// Only components are collected, so asking for GameObject gives an empty array. Unity's
        /// FindObjectsOfType also returns active GameObjects when asked for that type.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is T tc && c.Alive) result.Add(tc);
            return result.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        private static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillNulls(so);
            so.Wake();
            return so;
        }

        internal void Wake()
        {
            EngineLoop.SendMessage(this, "Awake");
            EngineLoop.SendMessage(this, "OnEnable");
        }
    }
}
