// Plain stand-in for Unity's Resources: objects the host registered under a path (its prefabs), else
// Resources/<path>.json beside the game read into a new ScriptableObject the way
// JsonUtility.FromJsonOverwrite fills one (serialized fields, nested serializable data, enums by
// name; a field holding a UnityEngine.Object takes a Resources path loaded the same way).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            var found = EngineHost.FindResource(path);
            if (found == null)
            {
                var file = Path.Combine(EngineHost.ResourcesDirectory, path + ".json");
                if (!File.Exists(file) || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
                var asset = ScriptableObject.CreateInstance(type);
                asset.name = Path.GetFileName(path);
                EngineHost.loadedAssets[path] = asset;
                using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                    JsonAsset.Populate(asset, doc.RootElement);
                found = asset;
            }
            if (type.IsInstanceOfType(found)) return found;
            var go = found as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
    }

    internal static class JsonAsset
    {
        public static void Populate(object target, JsonElement json)
        {
            foreach (var f in Serialization.Fields(target.GetType()))
            {
                JsonElement value;
                if (json.TryGetProperty(f.Name, out value)) f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
            }
        }

        static object Read(JsonElement v, Type t, object existing)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.GetString();
            if (t == typeof(bool)) return v.GetBoolean();
            // An enum is read either from a name, matched without regard to case, or from a
            // number, while JsonUtility reads enums only as numbers.
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(decimal)) return v.GetDecimal();
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t);
            if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(v.GetString(), t);
            if (t == typeof(LayerMask) && v.ValueKind == JsonValueKind.Number) return (LayerMask)v.GetInt32();
            if (t == typeof(Keyframe))
                return new Keyframe(Num(v, "time"), Num(v, "value"), Num(v, "inTangent"), Num(v, "outTangent"));
            if (t == typeof(AnimationCurve))
            {
                var keys = (Keyframe[])Read(v.ValueKind == JsonValueKind.Array ? v : v.GetProperty("keys"), typeof(Keyframe[]), null);
                return new AnimationCurve(keys);
            }
            if (t.IsArray)
            {
                var array = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
                int i = 0;
                foreach (var item in v.EnumerateArray()) array.SetValue(Read(item, t.GetElementType(), null), i++);
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in v.EnumerateArray()) list.Add(Read(item, t.GetGenericArguments()[0], null));
                return list;
            }
            var obj = existing ?? Activator.CreateInstance(t, true);
            Populate(obj, v);
            return obj;
        }

        static float Num(JsonElement v, string name)
        {
            JsonElement e;
            return v.TryGetProperty(name, out e) ? (float)e.GetDouble() : 0f;
        }
    }

    public static partial class EngineHost
    {
        internal static Object FindResource(string path)
        {
            Object o;
            if (resources.TryGetValue(path, out o) && Object.IsAlive(o)) return o;
            return loadedAssets.TryGetValue(path, out o) && Object.IsAlive(o) ? o : null;
        }
    }
}
