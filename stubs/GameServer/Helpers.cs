// Stand-in for the game's HTTP server and bundle server (not rebuilt): it computes every answer
// from the request and the in-memory accounts. Small helpers: form parsing, zipping, JSON, times.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    internal static class Helpers
    {
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            PreferredObjectCreationHandling = System.Text.Json.Serialization.JsonObjectCreationHandling.Populate,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static string Time(DateTime utc)
        {
            return utc.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        public static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, Json);
        }

        public static int Int(Dictionary<string, string> form, string name, int fallback = 0)
        {
            return form.TryGetValue(name, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;
        }

        public static string Str(Dictionary<string, string> form, string name)
        {
            return form.TryGetValue(name, out string s) && s != null ? s : "";
        }

        /// <summary>The JSON object in a data file; empty when the file is missing.</summary>
        public static JsonObject ReadObject(string folder, string file)
        {
            string path = Path.Combine(folder, file);
            if (!File.Exists(path)) return new JsonObject();
            return JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
        }

        public static int IntOf(JsonObject obj, string name, int fallback = 0)
        {
            JsonNode n = obj[name];
            if (n is JsonValue v)
            {
                if (v.TryGetValue(out int i)) return i;
                if (v.TryGetValue(out string s) && int.TryParse(s, out i)) return i;
            }
            return fallback;
        }

        public static bool BoolOf(JsonObject obj, string name)
        {
            JsonNode n = obj[name];
            if (n is JsonValue v)
            {
                if (v.TryGetValue(out bool b)) return b;
                if (v.TryGetValue(out int i)) return i != 0;
                if (v.TryGetValue(out string s)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>Form fields of an x-www-form-urlencoded body.</summary>
        public static Dictionary<string, string> ParseForm(byte[] body)
        {
            var form = new Dictionary<string, string>();
            AddUrlEncoded(form, Encoding.UTF8.GetString(body));
            return form;
        }

        static void AddUrlEncoded(Dictionary<string, string> form, string text)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                form[name] = value;
            }
        }

        static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        /// <summary>Every file under the folder as a zip entry named by its path relative to the folder.</summary>
        public static byte[] ZipFolder(string folder)
        {
            using var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                var files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    string name = Path.GetRelativePath(folder, file).Replace('\\', '/');
                    ZipArchiveEntry entry = zip.CreateEntry(name, CompressionLevel.Fastest);
                    using Stream s = entry.Open();
                    using FileStream f = File.OpenRead(file);
                    f.CopyTo(s);
                }
            }
            return ms.ToArray();
        }
    }
}
