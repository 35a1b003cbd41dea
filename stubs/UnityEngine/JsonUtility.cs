// Stand-in for the Unity engine (not the engine): JsonUtility over System.Text.Json. Public and
// [SerializeField] fields by exact name; enums as numbers; as in the engine, a field of a
// [Serializable] class type is never left null and a missing list or array is empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                Fill(objectToOverwrite, doc.RootElement);
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                    if (Engine.IsSerialized(f) && !f.IsStatic) yield return f;
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void Fill(object target, JsonElement e)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
                else if (f.GetValue(target) == null) f.SetValue(target, Default(f.FieldType));
            }
        }

        static object Default(Type t)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (IsSerializableClass(t))
            {
                var o = Activator.CreateInstance(t, true);
                foreach (var f in SerializedFields(t)) if (f.GetValue(o) == null && f.FieldType != t) f.SetValue(o, Default(f.FieldType));
                return o;
            }
            return null;
        }

        static object Read(JsonElement v, Type t, object existing)
        {
            if (v.ValueKind == JsonValueKind.Null) return Default(t) ?? (t.IsValueType ? Activator.CreateInstance(t) : null);
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, v.ValueKind == JsonValueKind.Number ? (long)v.GetDouble() : 0);
            if (t.IsPrimitive || t == typeof(decimal))
                return v.ValueKind == JsonValueKind.Number ? Convert.ChangeType(v.GetDouble(), t) : Activator.CreateInstance(t);
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => Read(x, et, null)).ToList() : new List<object>();
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(x);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object || typeof(Object).IsAssignableFrom(t)) return existing;
            var obj = existing ?? Activator.CreateInstance(t, true);
            Fill(obj, v);
            return obj;
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            // A null object gives "{}" in this stub, unlike Unity, which returns an empty string.
            if (obj == null) return "{}";
            return Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        static JsonNode Write(object obj)
        {
            var t = obj?.GetType();
            switch (obj)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum en: return JsonValue.Create(Convert.ToInt64(en));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                // A list or array passed straight to ToJson becomes a JSON array here, whereas
                // Unity does not support serializing an array passed to it directly.
                case IList list:
                    var arr = new JsonArray();
                    foreach (var x in list) arr.Add(Write(x));
                    return arr;
            }
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(obj));
            var o = new JsonObject();
            foreach (var f in SerializedFields(t))
            {
                var value = f.GetValue(obj) ?? Default(f.FieldType);
                // Fields that hold a UnityEngine.Object are left out of the output in this stub,
                // whereas Unity writes such references as an instance ID.
                if (value is Object) continue;
                o[f.Name] = Write(value);
            }
            return o;
        }
    }
}
