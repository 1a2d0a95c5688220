// Stand-in for Unity's Instantiate: copies a GameObject with its children and components, serialized
// field values copied, references into the copied hierarchy pointing at the copies, then Awake/OnEnable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Clone
    {
        static readonly Assembly standIn = typeof(Clone).Assembly;

        internal static T Make<T>(T original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            bool wasAssetMode = GameObject.AssetMode;
            GameObject.AssetMode = true;
            GameObject root;
            try { root = Structure(source, map); }
            finally { GameObject.AssetMode = wasAssetMode; }
            foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
            root.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                root.transform.localPosition = position.Value;
                root.transform.localRotation = rotation.Value;
            }
            if (parent != null)
            {
                if (position.HasValue || worldSpace) root.transform.SetParent(parent, true);
                else
                {
                    Vector3 p = root.transform.localPosition;
                    Quaternion r = root.transform.localRotation;
                    root.transform.SetParent(parent, false);
                    root.transform.localPosition = p;
                    root.transform.localRotation = r;
                }
            }
            foreach (var go in map.Values.OfType<GameObject>()) go.asset = false;
            root.asset = wasAssetMode;
            if (!root.IsAsset) Lifecycle.Enter(root);
            return (T)map[original];
        }

        static GameObject Structure(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.destroyed) continue;
                GameObject cg = Structure(child.gameObject, map);
                cg.transform.parentTransform = copy.transform;
                copy.transform.children.Add(cg.transform);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (t.Assembly == standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                if (from.GetType().Assembly != standIn && f.DeclaringType.Assembly != standIn && !Serializable(f.FieldType)) continue;
                f.SetValue(to, Value(f.GetValue(from), map, 0));
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) || t.Assembly == standIn && !t.IsInterface;
        }

        static object Value(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
            if (v.GetType().IsValueType || depth > 8 || v is Delegate) return v;
            // One copy is made per source object, so two fields that share a plain serializable
            // object also share its copy. Unity's serializer gives each field a separate copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) nl.Add(Value(e, map, depth + 1));
                return nl;
            }
            // Values of types Unity does not serialize, dictionaries among them, are shared by
            // reference with the original here. Unity does not carry them into the clone.
            if (!Serializable(v.GetType()) || v is IDictionary) return v;
            Type type = v.GetType();
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            map[v] = copy;
            // Every field of a nested object is copied, including private ones without
            // SerializeField and readonly ones. Unity copies only the fields it serializes.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized) f.SetValue(copy, Value(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }
}
