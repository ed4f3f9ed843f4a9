// The stand-in web service: its own data (dictionaries, review books) and the work done from it (translation, speech).
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Quavefen.Server
{
    public sealed class ServerData
    {
        /// <summary>Dictionaries: dict_id, name, category, desc, ver, type, online, entries [{word, exp, zh, tw}].</summary>
        public JsonArray Dictionaries { get; }

        public JsonArray Books { get; }

        /// <summary>The app tells the online category by its own text for DictManage_Info_Online.</summary>
        public string OnlineCategory { get; }

        public ServerData(string folder)
        {
            Dictionaries = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "dictionaries.json"))).AsArray();
            Books = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "booklist.json"))).AsArray();
            var resw = Path.Combine(folder, "Resources.resw");
            OnlineCategory = File.Exists(resw)
                ? XDocument.Load(resw).Root.Elements("data").FirstOrDefault(e => (string)e.Attribute("name") == "DictManage_Info_Online")?.Element("value")?.Value
                : null;
            OnlineCategory ??= "Online";
            foreach (var dict in Dictionaries)
            {
                if ((bool?)dict["online"] == true) dict["category"] = OnlineCategory;
            }
        }

        public JsonObject Dictionary(int id) => Dictionaries.OfType<JsonObject>().FirstOrDefault(d => (int)d["dict_id"] == id);

        public static JsonObject Entry(JsonObject dict, string word) =>
            dict["entries"].AsArray().OfType<JsonObject>().FirstOrDefault(e => string.Equals((string)e["word"], word?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Word by word through the bilingual entries (their zh / tw fields): English to Chinese, or Chinese to English
        /// by the longest entry that matches. Words it does not know stay as they are.
        /// </summary>
        public string Translate(string text, string from, string to)
        {
            var target = (to ?? "").ToLowerInvariant() switch { "zh-cn" or "zh" or "zh-hans" => "zh", "zh-tw" or "zh-hant" => "tw", _ => "en" };
            var source = from is null or "" or "auto" ? (Regex.IsMatch(text, @"\p{IsCJKUnifiedIdeographs}") ? "zh" : "en") : from.StartsWith("zh") ? "zh" : "en";
            var entries = Dictionaries.OfType<JsonObject>().SelectMany(d => d["entries"].AsArray().OfType<JsonObject>()).Where(e => e["zh"] != null).ToList();
            if (source == "en" && target != "en")
            {
                var parts = Regex.Matches(text, @"[A-Za-z]+|\s+|[^A-Za-z\s]+").Select(m => m.Value).Select(token =>
                    !char.IsLetter(token[0]) ? token
                    : (string)(Find(entries, token) ?? (token.EndsWith('s') ? Find(entries, token[..^1]) : null))?[target] ?? token).ToList();
                var sb = new StringBuilder();
                for (var i = 0; i < parts.Count; i++)
                {
                    // Chinese is written without spaces between words.
                    if (char.IsWhiteSpace(parts[i][0]) && i > 0 && i + 1 < parts.Count && IsCjk(parts[i - 1][^1]) && IsCjk(parts[i + 1][0])) continue;
                    sb.Append(parts[i]);
                }
                return sb.ToString();
            }
            if (source == "zh" && target == "en")
            {
                var sb = new StringBuilder();
                for (var i = 0; i < text.Length;)
                {
                    var hit = entries.Where(e => Matches(text, i, (string)e["zh"]) || Matches(text, i, (string)e["tw"]))
                        .OrderByDescending(e => ((string)e["zh"]).Length).FirstOrDefault();
                    if (hit == null) { sb.Append(text[i++]); continue; }
                    if (sb.Length > 0 && char.IsLetter(sb[^1])) sb.Append(' ');
                    sb.Append((string)hit["word"]);
                    i += ((string)hit["zh"]).Length;
                    if (i < text.Length && IsCjk(text[i])) sb.Append(' ');
                }
                return sb.ToString();
            }
            return text;
        }

        private static JsonObject Find(List<JsonObject> entries, string word) =>
            entries.FirstOrDefault(e => string.Equals((string)e["word"], word, StringComparison.OrdinalIgnoreCase));

        private static bool Matches(string text, int at, string value) =>
            !string.IsNullOrEmpty(value) && string.CompareOrdinal(text, at, value, 0, value.Length) == 0;

        private static bool IsCjk(char c) => c >= 0x3400 && c <= 0x9fff;

        /// <summary>
        /// Speech as a tone per letter (16 kHz mono 16-bit WAV): the pitch follows the letter, the voice sets the base
        /// pitch (uk lower, us higher), spaces and marks are short pauses.
        /// </summary>
        public static byte[] Speak(string text, string voice)
        {
            const int rate = 16000;
            var basePitch = voice?.ToLowerInvariant() switch { "uk" or "4010" => 196.0, "us" or "4005" => 247.0, _ => 220.0 };
            var samples = new List<short>();
            foreach (var c in text.Length > 2000 ? text[..2000] : text)
            {
                if (char.IsWhiteSpace(c) || char.IsPunctuation(c))
                {
                    samples.AddRange(new short[rate * 60 / 1000]);
                    continue;
                }
                var step = char.IsLetter(c) && c < 128 ? char.ToLowerInvariant(c) - 'a' : c % 24;
                var freq = basePitch * Math.Pow(2, step / 12.0);
                var n = rate * 90 / 1000;
                for (var i = 0; i < n; i++)
                {
                    var fade = Math.Min(1.0, Math.Min(i, n - i) / (rate * 0.01));
                    samples.Add((short)(Math.Sin(2 * Math.PI * freq * i / rate) * 9000 * fade));
                }
            }
            var data = samples.Count * 2;
            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms);
            w.Write("RIFF"u8); w.Write(36 + data); w.Write("WAVE"u8);
            w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8); w.Write(data);
            foreach (var s in samples) w.Write(s);
            w.Flush();
            return ms.ToArray();
        }
    }
}
