// Stand-in for the Unity engine's Object.Instantiate: a deep copy of an object tree with its serialized fields
// (public or [SerializeField], not [NonSerialized]; all fields of engine components), inner references remapped
// to the copies, named "<name>(Clone)", then awoken like a new scene object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool prefab = Loop.buildingPrefab;
            Loop.buildingPrefab = true;   // no messages while the copy is half made
            GameObject copy;
            try { copy = CopyTree(source, null, map); }
            finally { Loop.buildingPrefab = prefab; }
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!prefab) Activate(copy);
            return original is Component c ? (Object)map[c] : copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
            go.selfActive = source.selfActive;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) { go.transform.parent = parent; }
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.owner = go;
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        // Makes the copy a scene object: registers it and its components, Awake on the active ones.
        static void Activate(GameObject go)
        {
            go.isPrefab = false;
            Loop.Register(go);
            foreach (Transform child in go.transform.children) Activate(child.gameObject);
            if (go.transform.parent == null)
                foreach (Component c in go.GetComponentsInChildren<Component>(true)) Loop.ComponentAdded(c);
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.FieldType == typeof(GameObject) && f.Name == "owner") continue;
                    if (engine ? f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Transform) && f.Name == "children" || f.Name == "parentTransform"
                               : !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object value = CopyValue(f.GetValue(from), f.FieldType, map);
                if (value != Skip || engine) f.SetValue(to, value == Skip ? f.GetValue(from) : value);
            }
        }

        // What Unity doesn't serialize (dictionaries, delegates, plain classes) keeps the copy's own initial value.
        static readonly object Skip = new object();

        static object CopyValue(object value, Type declared, Dictionary<object, object> map)
        {
            // A null field of a plain [Serializable] class type stays null in the copy here;
            // Unity's serializer, for fields without [SerializeReference], gives the copy a new
            // default instance instead.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : value;
            Type type = value.GetType();
            if (type.IsValueType) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), type.GetElementType(), map);
                    if (item == Skip) return Skip;
                    copy.SetValue(item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object copied = CopyValue(item, type.GetGenericArguments()[0], map);
                    if (copied == Skip) return Skip;
                    list.Add(copied);
                }
                return list;
            }
            if (type.IsSerializable && !(value is Delegate) && type.GetConstructor(Type.EmptyTypes) != null && !typeof(IEnumerable).IsAssignableFrom(type))
            {
                object copy = Activator.CreateInstance(type);
                CopyFields(value, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
