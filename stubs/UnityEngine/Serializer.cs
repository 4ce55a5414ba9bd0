// Stand-in for Unity's engine: the serializer's effects (null serialized fields filled on creation, deep copy for Instantiate).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        private const int MaxDepth = 10;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        private static FieldInfo[] SerializedFields(Type type)
        {
            return fieldCache.GetOrAdd(type, t =>
            {
                var list = new List<FieldInfo>();
                for (Type c = t; c != null && c != typeof(object) && c != typeof(Object); c = c.BaseType)
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized
                            && IsSerializable(f.FieldType, true))
                            list.Add(f);
                return list.ToArray();
            });
        }

        private static bool IsUnityObject(Type t) => typeof(Object).IsAssignableFrom(t);

        private static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == typeof(Object).Assembly);

        private static bool IsCustom(Type t)
        {
            if (IsPlain(t) || t.IsAbstract || t.IsInterface || IsUnityObject(t)) return false;
            string asm = t.Assembly.GetName().Name;
            if (typeof(Delegate).IsAssignableFrom(t) || asm == "mscorlib" || asm == "System" || asm.StartsWith("System.") || asm.StartsWith("Microsoft.")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        private static bool IsSerializable(Type t, bool allowCollection)
        {
            if (IsPlain(t) || IsUnityObject(t) || IsCustom(t)) return true;
            Type e = ElementType(t);
            return allowCollection && e != null && IsSerializable(e, false);
        }

        /// <summary>What the serializer does to a new object: null strings, arrays, lists and serializable classes get values.</summary>
        internal static void FillNulls(object target) => Fill(target, 0);

        private static void Fill(object target, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                object v = f.GetValue(target);
                object filled = FillValue(v, f.FieldType, depth);
                if (!ReferenceEquals(v, filled) || f.FieldType.IsValueType) f.SetValue(target, filled);
            }
        }

        private static object FillValue(object v, Type type, int depth)
        {
            if (type == typeof(string)) return v ?? "";
            if (IsUnityObject(type) || IsPlain(type)) return v;
            Type e = ElementType(type);
            if (e != null)
            {
                if (v == null) return type.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(type);
                if (IsCustom(e) && depth < MaxDepth)
                {
                    var list = (IList)v;
                    for (int i = 0; i < list.Count; i++) list[i] = FillValue(list[i], e, depth + 1);
                }
                return v;
            }
            if (!IsCustom(type) || depth >= MaxDepth) return v;
            if (v == null) v = New(type);
            Fill(v, depth + 1);
            return v;
        }

        private static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
        }

        internal static ScriptableObject CloneScriptableObject(ScriptableObject so)
        {
            var clone = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
            clone.name = so.name;
            CopyFields(so, clone, new Dictionary<Object, Object>());
            FillNulls(clone);
            clone.Wake();
            return clone;
        }

        /// <summary>Copies a GameObject tree; the clone is under construction (no messages) until FinishConstruction.</summary>
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneObject(source, null, map, pairs);
            foreach (var p in pairs)
            {
                CopyFields(p.Key, p.Value, map);
                FillNulls(p.Value);
            }
            return root;
        }

        private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = new GameObject(source.name, source.transform.GetType(), true)
            {
                tag = source.tag,
            };
            if (!source.activeSelf) clone.SetActive(false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.CopyFrom(source.transform);
            clone.transform.SetParentSilently(parent);
            foreach (var c in source.components)
            {
                if (c is Transform || !c.Alive) continue;
                Component cc = clone.AttachRaw(c.GetType());
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (var child in source.transform.children)
                CloneObject(child.gameObject, clone.transform, map, pairs);
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
        }

        private static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            if (IsPlain(v.GetType())) return v;
            Type e = ElementType(type);
            if (e != null)
            {
                var src = (IList)v;
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(e, src.Count);
                    for (int i = 0; i < src.Count; i++) arr.SetValue(CopyValue(src[i], e, map, depth + 1), i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in src) list.Add(CopyValue(item, e, map, depth + 1));
                return list;
            }
            if (!IsCustom(v.GetType()) || depth > MaxDepth) return null;
            // The copy takes the value's runtime type. Unity's plain serialization goes by the
            // field's declared type, so a derived [Serializable] instance would come back there as
            // the base type.
            object copy = New(v.GetType());
            foreach (var f in SerializedFields(v.GetType()))
                f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
            return copy;
        }
    }
}
