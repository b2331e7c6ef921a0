// Stand-in for the Unity engine (not Unity's code): JsonUtility (reading only).
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Reads JSON into serialised fields (public or [SerializeField]; no properties, statics or
    /// consts). Objects are made with their parameterless constructor, keys missing from the text
    /// keep those values, unknown keys are ignored, and nested classes, lists and arrays that are
    /// missing or null come back empty. Malformed text throws ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        static readonly object Skip = new object();

        public static T FromJson<T>(string json)
        {
            var result = FromJson(json, typeof(T));
            return result == null ? default : (T)result;
        }

        internal static object FromJson(string json, Type type)
        {
            // Whitespace-only text also returns null here, while Unity's own check returns null
            // only for null or empty text and passes anything else to its parser.
            if (string.IsNullOrWhiteSpace(json)) return null;
            // Unity also throws ArgumentException here for abstract types; this stub has no such
            // check and passes an abstract type on to Serialization.New.
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            object target = Serialization.New(type);
            Overwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            Overwrite(json, objectToOverwrite);
        }

        static void Overwrite(string json, object target)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadObject(doc.RootElement, target);
            }
            Serialization.FillNullFields(target);
        }

        static void ReadObject(JsonElement json, object target)
        {
            var fields = Serialization.SerializedFields(target.GetType());
            foreach (var prop in json.EnumerateObject())
            {
                FieldInfo field = null;
                foreach (var f in fields)
                    if (f.Name == prop.Name) { field = f; break; }
                if (field == null || typeof(Object).IsAssignableFrom(field.FieldType)) continue;
                var value = ReadValue(prop.Value, field.FieldType, field.GetValue(target));
                if (value != Skip) field.SetValue(target, value);
            }
        }

        static object ReadValue(JsonElement e, Type t, object current)
        {
            if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined)
                return t.IsValueType ? Skip : null;

            if (t == typeof(string))
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();

            if (t == typeof(bool))
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.True: return true;
                    case JsonValueKind.False: return false;
                    case JsonValueKind.Number: return e.GetDouble() != 0;
                    case JsonValueKind.String:
                        var s = e.GetString().Trim();
                        if (bool.TryParse(s, out var b)) return b;
                        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return n != 0;
                        return Skip;
                    default: return Skip;
                }
            }

            if (t.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var l)) return Enum.ToObject(t, l);
                if (e.ValueKind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), true, out var en)) return en;
                return Skip;
            }

            if (t.IsPrimitive || t == typeof(decimal))
            {
                double number;
                if (e.ValueKind == JsonValueKind.Number) number = e.GetDouble();
                else if (e.ValueKind == JsonValueKind.String && double.TryParse(e.GetString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)) number = parsed;
                else if (e.ValueKind == JsonValueKind.True) number = 1;
                else if (e.ValueKind == JsonValueKind.False) number = 0;
                else return Skip;
                if (t == typeof(long) && e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var exact)) return exact;
                if (t == typeof(ulong) && e.ValueKind == JsonValueKind.Number && e.TryGetUInt64(out var uexact)) return uexact;
                if (t == typeof(char)) return Skip;
                try
                {
                    if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return Convert.ChangeType(number, t, CultureInfo.InvariantCulture);
                    return Convert.ChangeType(Math.Truncate(number), t, CultureInfo.InvariantCulture);
                }
                catch (OverflowException) { return Skip; }
            }

            var elementType = Serialization.ElementType(t);
            if (elementType != null)
            {
                if (e.ValueKind != JsonValueKind.Array) return Skip;
                var items = new System.Collections.Generic.List<object>();
                foreach (var item in e.EnumerateArray())
                {
                    var v = ReadValue(item, elementType, null);
                    if (v == Skip) v = elementType.IsValueType ? Activator.CreateInstance(elementType) : null;
                    if (v == null && Serialization.IsSerializableClass(elementType))
                        v = Serialization.New(elementType);
                    items.Add(v);
                }
                if (t.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }

            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return Skip;

            if ((t.IsValueType && !t.IsPrimitive) || Serialization.IsSerializableClass(t))
            {
                if (e.ValueKind != JsonValueKind.Object) return Skip;
                object target = current ?? Serialization.New(t);
                ReadObject(e, target);
                return target;
            }
            return Skip;
        }
    }
}
