// Stand-in for the Unity engine (not Unity's code): PlayerPrefs kept in memory and in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Strings and ints by key. When the host has set a file, it is read then and rewritten on
    /// every Set; without a file the values live in memory only.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string filePath;

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) =>
            key != null && values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static int GetInt(string key, int defaultValue) =>
            key != null && values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static void SetString(string key, string value)
        {
            values[key] = value ?? "";
            Write();
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
            Write();
        }

        internal static void SetFile(string path)
        {
            values.Clear();
            filePath = path;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    if (p.Value.ValueKind == JsonValueKind.String) values[p.Name] = p.Value.GetString();
                    else if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out int i)) values[p.Name] = i;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
            }
        }

        static void Write()
        {
            if (string.IsNullOrEmpty(filePath)) return;
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (var kv in values)
                    {
                        if (kv.Value is int i) w.WriteNumber(kv.Key, i);
                        else w.WriteString(kv.Key, (string)kv.Value);
                    }
                    w.WriteEndObject();
                }
                var dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                string temp = filePath + ".tmp";
                File.WriteAllBytes(temp, stream.ToArray());
                File.Move(temp, filePath, true);
            }
        }

        internal static void Reset()
        {
            values.Clear();
            filePath = null;
        }
    }
}
