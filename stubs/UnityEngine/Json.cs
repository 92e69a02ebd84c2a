// Stand-in for Unity's JsonUtility: public and [SerializeField] fields to and from JSON (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine;

public static class JsonUtility
{
    static IEnumerable<FieldInfo> Fields(Type type)
    {
        for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                    yield return f;
            }
        }
    }

    public static string ToJson(object obj) { return ToJson(obj, false); }
    public static string ToJson(object obj, bool prettyPrint)
    {
        if (obj == null)
            return "";
        return Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
    }

    static JsonNode Write(object v)
    {
        switch (v)
        {
            // A null field is written as JSON null here, while Unity's serializer has no null for
            // strings, lists or custom classes and writes an empty value for them instead.
            case null: return null;
            case string s: return JsonValue.Create(s);
            case bool b: return JsonValue.Create(b);
            case Enum e: return JsonValue.Create(Convert.ToInt64(e));
            case float f: return JsonValue.Create(f);
            case double d: return JsonValue.Create(d);
            case Object o when !(v is ScriptableObject) && !(v is MonoBehaviour): return new JsonObject { ["instanceID"] = o.GetInstanceID() };
            case IList list:
                JsonArray a = new JsonArray();
                foreach (object e in list) a.Add(Write(e));
                return a;
        }
        if (v.GetType().IsPrimitive || v is decimal)
            return JsonValue.Create(Convert.ToDecimal(v));
        // Any nested class or struct is written field by field here, while Unity writes a nested
        // custom type only when it carries [Serializable].
        JsonObject obj = new JsonObject();
        foreach (FieldInfo f in Fields(v.GetType()))
            obj[f.Name] = Write(f.GetValue(v));
        return obj;
    }

    public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
    public static object FromJson(string json, Type type)
    {
        // A ScriptableObject type gets a new instance here, unlike Unity, whose FromJson throws
        // for MonoBehaviour and ScriptableObject types and leaves them to FromJsonOverwrite.
        object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
        FromJsonOverwrite(json, obj);
        return obj;
    }
    public static void FromJsonOverwrite(string json, object objectToOverwrite)
    {
        if (string.IsNullOrEmpty(json))
            return;
        Fill(JsonNode.Parse(json) as JsonObject, objectToOverwrite);
    }

    static void Fill(JsonObject node, object target)
    {
        if (node == null)
            throw new ArgumentException("JSON must represent an object type.");
        foreach (FieldInfo f in Fields(target.GetType()))
        {
            if (node.TryGetPropertyValue(f.Name, out JsonNode n))
                f.SetValue(target, Read(n, f.FieldType, f.GetValue(target)));
        }
    }

    static object Read(JsonNode n, Type type, object current)
    {
        if (n == null)
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type == typeof(string))
            return n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
        if (type.IsEnum)
            return n.GetValueKind() == JsonValueKind.String ? Enum.Parse(type, n.GetValue<string>()) : Enum.ToObject(type, n.GetValue<long>());
        if (type == typeof(bool))
            return n.GetValueKind() == JsonValueKind.True || (n.GetValueKind() == JsonValueKind.Number && n.GetValue<double>() != 0);
        if (type.IsPrimitive || type == typeof(decimal))
            return Convert.ChangeType(n.GetValue<JsonElement>().GetDouble(), type, CultureInfo.InvariantCulture);
        if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
            return current;
        Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (element != null)
        {
            List<object> items = ((JsonArray)n).Select(e => Read(e, element, null)).ToList();
            IList result = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; i++)
                if (type.IsArray) result[i] = items[i]; else result.Add(items[i]);
            return result;
        }
        object obj = current ?? (typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true));
        Fill((JsonObject)n, obj);
        return obj;
    }
}
