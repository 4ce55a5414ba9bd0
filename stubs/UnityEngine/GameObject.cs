// Stand-in for Unity's engine: GameObject, its components, activation and lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private Transform transformComponent;
        [NonSerialized] private bool selfActive = true;
        [NonSerialized] internal bool underConstruction;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformComponent = (Transform)AttachRaw(transformType);
            EngineLoop.Register(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // A copy made by Instantiate: it gets no messages until FinishConstruction.
        internal GameObject(string name, Type transformType, bool underConstruction)
        {
            this.name = name;
            this.underConstruction = underConstruction;
            transformComponent = (Transform)AttachRaw(transformType);
            EngineLoop.Register(this);
        }

        internal void FinishConstruction()
        {
            var all = new List<GameObject>();
            Collect(this, all);
            foreach (var go in all) go.underConstruction = false;
            if (activeInHierarchy) EngineLoop.Activate(this);
        }

        internal static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, into);
        }

        public Transform transform => transformComponent;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => selfActive;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || underConstruction) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.selfActive) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value || destroyed) return;
            bool was = activeInHierarchy;
            selfActive = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) EngineLoop.Activate(this);
            else EngineLoop.Deactivate(this);
        }

        internal Component AttachRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.RegisterBehaviour(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type componentType)
        {
            // Asking for a Transform hands back the existing one in this stub, whereas Unity
            // refuses to add a second Transform and returns null.
            if (typeof(Transform).IsAssignableFrom(componentType)) return GetComponent(componentType);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent is honoured in this stub; Unity
                // also adds the second and third types the attribute can name.
                Type t = req.m_Type0;
                if (t == null || t.IsAbstract || GetComponent(t) != null) continue;
                if (typeof(Transform).IsAssignableFrom(t)) ReplaceTransform(t);
                else AddComponent(t);
            }
            var c = AttachRaw(componentType);
            Serializer.FillNulls(c);
            EngineLoop.Added(c);
            return c;
        }

        // As in Unity, a component that needs a RectTransform turns the Transform into one.
        private void ReplaceTransform(Type type)
        {
            Transform old = transformComponent;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.go = this;
            t.CopyFrom(old);
            t.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
            foreach (var child in old.children)
            {
                child.parentTransform = t;
                t.children.Add(child);
            }
            components[components.IndexOf(old)] = t;
            old.destroyed = true;
            transformComponent = t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (c.Alive && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in components)
                if (c.Alive && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.Where(c => c.Alive && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            into.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray()) CollectInChildren(child.gameObject, includeInactive, into);
        }

        internal T[] GetComponentsInParent<T>()
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!rooted || t.parent == null)) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// Any tag string is compared as it stands here, so a tag that is not defined gives an
        /// empty array (or null from FindGameObjectWithTag), unlike Unity, which throws a
        /// UnityException for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => EngineLoop.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }
}
