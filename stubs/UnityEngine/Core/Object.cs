// Plain stand-in for Unity's object model: Object with the engine's fake null, ScriptableObject,
// Instantiate (deep copy of serialized data with references remapped inside the copy) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        /// <summary>
        /// Only two of Unity's flag names are defined here, with Unity's values.
        /// </summary>
        DontSaveInBuild = 16, HideAndDontSave = 61
    }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        [SerializeField] string m_Name = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>Raised once when the object is really destroyed.</summary>
        internal event Action Destroyed;

        public Object()
        {
            EngineHost.Register(this);
        }

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public int GetInstanceID() { return instanceId; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        internal void RaiseDestroyed()
        {
            destroyed = true;
            var d = Destroyed;
            Destroyed = null;
            if (d != null) d();
        }

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, null)) return ReferenceEquals(y, null) || y.destroyed;
            if (ReferenceEquals(y, null)) return x.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return IsAlive(o); }

        public override bool Equals(object other)
        {
            var o = other as Object;
            return other == null ? destroyed : !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return string.Format("{0} ({1})", name, GetType().FullName); }

        public static void Destroy(Object obj, float t = 0f) { EngineHost.QueueDestroy(obj, t); }

        public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child's whole root hierarchy is moved here, while Unity acts only on root objects
            // and warns when given a child.
            if (go != null) EngineHost.MoveToDontDestroy(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineHost.Live<T>().Where(o =>
            {
                var go = o as GameObject ?? (o as Component)?.gameObject;
                return go == null || go.activeInHierarchy;
            }).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var clone = Cloner.Clone(original, parent, false);
            var go = clone as GameObject ?? (clone as Component).gameObject;
            go.transform.position = position;
            go.transform.rotation = rotation;
            return (T)clone;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }

    /// <summary>What Unity serializes: the fields a scene, prefab or asset file would hold.</summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (cache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (IsSerializable(f.FieldType)) list.Add(f);
                }
            }
            return cache[type] = list.ToArray();
        }

        public static bool IsSerializable(Type t)
        {
            // decimal counts as serialized here, while Unity's serializer does not support it.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // The element check recurses, so arrays of arrays and lists of lists pass here, while
            // Unity does not serialize such nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            if (t.IsValueType) return t.IsSerializable || t.Namespace == "UnityEngine";
            return t.IsSerializable && !typeof(IDictionary).IsAssignableFrom(t);
        }
    }

    /// <summary>Instantiate: copies a hierarchy and the serialized data of its components.</summary>
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var so = original as ScriptableObject;
            if (so != null)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var root = original as GameObject ?? ((Component)original).gameObject;
            GameObject rootCopy;
            EngineHost.Quiet(() =>
            {
                rootCopy = CopyObjects(root, map);
                foreach (var pair in map.ToArray())
                {
                    var src = pair.Key as Component;
                    if (src != null) CopyFields(src, pair.Value, map);
                }
            });
            rootCopy = (GameObject)map[root];
            rootCopy.name = root.name + "(Clone)";
            if (parent != null) rootCopy.transform.SetParent(parent, worldPositionStays);
            EngineHost.ActivateTree(rootCopy);
            return map[original];
        }

        static GameObject CopyObjects(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType()) { layer = src.layer, tag = src.tag };
            go.SetActiveQuietly(src.activeSelf);
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform)
            {
                var childCopy = CopyObjects(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialization.Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        public static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            var obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            var array = value as Array;
            if (array != null)
            {
                var result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(Copy(array.GetValue(i), map), i);
                return result;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            if (t.IsValueType)
            {
                object boxed = value;
                foreach (var f in Serialization.Fields(t))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) f.SetValue(boxed, Copy(f.GetValue(boxed), map));
                return boxed;
            }
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
