/*
 * The .eudb dictionary file: one UTF-8 JSON object.
 *
 * {
 *   "format":   "eudb 1",
 *   "id":       1,                      dictionary id (1 is the main dictionary that ships with the app)
 *   "name":     "Quavefen English Dictionary",
 *   "category": "English",              optional
 *   "type":     1,                      optional, the kind of dictionary (QuaveFenInfo.DicType)
 *   "version":  1,                      optional
 *   "info":     "line one@line two",    optional description, '@' is a line break
 *   "online":   true,                   optional: an online dictionary, no entries; its explanation of a word
 *   "online_url": "http://...&word=",    is fetched from online_url with the URL-escaped word appended
 *   "entries": [                        one per headword
 *     { "word": "go",
 *       "phonetic": "ɡəʊ",              optional
 *       "sound": "go",                  optional, a key of "sounds"
 *       "sections": [ { "title": "Basic meanings", "lines": [ "v. to move ...", ... ] }, ... ] }
 *   ],
 *   "cg": [                             the forms of words ("cg" records), optional
 *     { "word": "go", "forms": { "past tense": "went", "past participle": "gone", ... } }
 *   ],
 *   "sounds": {                         optional: key -> "tones:<Hz>,<Hz>,..." (a tenth of a second each) or an http(s) URL
 *     "go": "tones:550,687.5"
 *   }
 * }
 *
 * In a line, [[word]] is a cross reference to another entry. Headwords are unique within a file.
 * The main dictionary is Data/main.eudb in the app folder; downloaded and imported dictionaries
 * are .eudb files in the local folder or a folder in it (downloads as <id>.eudb).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace libdict
{
    internal sealed class EuSection
    {
        public string Title;
        public List<string> Lines = new List<string>();
    }

    internal sealed class EuEntry
    {
        public string Word;
        public string Phonetic;
        public string Sound;
        public List<EuSection> Sections = new List<EuSection>();
    }

    /// <summary>
    /// A forms ("cg") record: a word and its forms, in the file's order (label, form).
    /// </summary>
    internal sealed class EuCgRecord
    {
        public int Number;
        public string Word;
        public List<KeyValuePair<string, string>> Forms = new List<KeyValuePair<string, string>>();
    }

    internal sealed class EuDictionary
    {
        private readonly Dictionary<string, EuEntry> _entries = new Dictionary<string, EuEntry>(StringComparer.Ordinal);
        private readonly Dictionary<string, List<EuEntry>> _entriesNoCase = new Dictionary<string, List<EuEntry>>(StringComparer.OrdinalIgnoreCase);
        private string[] _sortedWords = new string[0];
        private readonly List<EuCgRecord> _cg = new List<EuCgRecord>();
        private readonly Dictionary<string, List<EuCgRecord>> _cgByWord = new Dictionary<string, List<EuCgRecord>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<EuCgRecord>> _cgByForm = new Dictionary<string, List<EuCgRecord>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _sounds = new Dictionary<string, string>(StringComparer.Ordinal);

        public QuaveFenInfo Info { get; private set; }

        public string FilePath { get; private set; }

        public DateTime FileTime { get; private set; }

        /// <summary>
        /// Where an online dictionary's explanations are asked for (the word is appended); null for others.
        /// </summary>
        public string OnlineUrl { get; private set; }

        public static EuDictionary Load(string path)
        {
            var dict = new EuDictionary();
            dict.FilePath = path;
            dict.FileTime = File.GetLastWriteTimeUtc(path);
            var bytes = File.ReadAllBytes(path);
            using (var doc = JsonDocument.Parse(bytes, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                dict.Read(doc.RootElement);
            }
            dict.Info.FileSize = FileSizeToStr(bytes.Length);
            return dict;
        }

        private void Read(JsonElement root)
        {
            Info = new QuaveFenInfo
            {
                DicId = root.GetProperty("id").GetInt32(),
                Name = Str(root, "name") ?? string.Empty,
                Category = Str(root, "category") ?? string.Empty,
                Info = Str(root, "info") ?? string.Empty,
                Version = (uint)Int(root, "version", 1),
                DicType = Int(root, "type", 1),
                DicPath = FilePath,
                Visible = true
            };

            JsonElement list;
            Info.IsOnlineDict = root.TryGetProperty("online", out list) && list.ValueKind == JsonValueKind.True;
            OnlineUrl = Info.IsOnlineDict ? Str(root, "online_url") : null;
            if (root.TryGetProperty("entries", out list))
            {
                foreach (var e in list.EnumerateArray())
                {
                    var entry = new EuEntry
                    {
                        Word = Str(e, "word"),
                        Phonetic = Str(e, "phonetic"),
                        Sound = Str(e, "sound")
                    };
                    if (string.IsNullOrEmpty(entry.Word) || _entries.ContainsKey(entry.Word))
                    {
                        continue;
                    }
                    JsonElement sections;
                    if (e.TryGetProperty("sections", out sections))
                    {
                        foreach (var s in sections.EnumerateArray())
                        {
                            var section = new EuSection { Title = Str(s, "title") ?? string.Empty };
                            JsonElement lines;
                            if (s.TryGetProperty("lines", out lines))
                            {
                                section.Lines.AddRange(lines.EnumerateArray().Select(l => l.GetString()).Where(l => l != null));
                            }
                            entry.Sections.Add(section);
                        }
                    }
                    _entries.Add(entry.Word, entry);
                    List<EuEntry> same;
                    if (!_entriesNoCase.TryGetValue(entry.Word, out same))
                    {
                        _entriesNoCase[entry.Word] = same = new List<EuEntry>();
                    }
                    same.Add(entry);
                }
            }
            _sortedWords = _entries.Keys.ToArray();
            Array.Sort(_sortedWords, CompareWords);
            Info.RecordCount = _sortedWords.Length;

            if (root.TryGetProperty("cg", out list))
            {
                foreach (var c in list.EnumerateArray())
                {
                    var record = new EuCgRecord { Number = _cg.Count, Word = Str(c, "word") };
                    JsonElement forms;
                    if (string.IsNullOrEmpty(record.Word) || !c.TryGetProperty("forms", out forms))
                    {
                        continue;
                    }
                    foreach (var f in forms.EnumerateObject())
                    {
                        if (f.Value.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(f.Value.GetString()))
                        {
                            record.Forms.Add(new KeyValuePair<string, string>(f.Name, f.Value.GetString()));
                        }
                    }
                    _cg.Add(record);
                    AddTo(_cgByWord, record.Word, record);
                    foreach (var form in record.Forms.Select(f => f.Value).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        AddTo(_cgByForm, form, record);
                    }
                }
            }

            if (root.TryGetProperty("sounds", out list) && list.ValueKind == JsonValueKind.Object)
            {
                foreach (var s in list.EnumerateObject())
                {
                    if (s.Value.ValueKind == JsonValueKind.String)
                    {
                        _sounds[s.Name] = s.Value.GetString();
                    }
                }
            }
        }

        /// <summary>
        /// Headword order: letters compared without case, then with case.
        /// </summary>
        public static int CompareWords(string a, string b)
        {
            var c = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            return c != 0 ? c : string.CompareOrdinal(a, b);
        }

        /// <summary>
        /// The entry of a headword: the one spelt exactly so, else one that differs only in case.
        /// </summary>
        public EuEntry Find(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return null;
            }
            EuEntry entry;
            if (_entries.TryGetValue(word, out entry))
            {
                return entry;
            }
            List<EuEntry> same;
            if (_entriesNoCase.TryGetValue(word, out same))
            {
                return same.FirstOrDefault(e => e.Word == word.ToLowerInvariant()) ?? same[0];
            }
            return null;
        }

        /// <summary>
        /// Headwords that start with the prefix (without case), in headword order.
        /// </summary>
        public IEnumerable<string> WordsStartingWith(string prefix)
        {
            var lo = 0;
            var hi = _sortedWords.Length;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                if (string.Compare(_sortedWords[mid], prefix, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            for (var i = lo; i < _sortedWords.Length && _sortedWords[i].StartsWith(prefix, StringComparison.OrdinalIgnoreCase); i++)
            {
                yield return _sortedWords[i];
            }
        }

        public EuCgRecord CgRecord(int number)
        {
            return number >= 0 && number < _cg.Count ? _cg[number] : null;
        }

        /// <summary>
        /// The forms record of a word itself (the word is its base form).
        /// </summary>
        public EuCgRecord CgOfWord(string word)
        {
            List<EuCgRecord> records;
            if (word != null && _cgByWord.TryGetValue(word, out records))
            {
                return records.FirstOrDefault(r => r.Word == word) ?? records[0];
            }
            return null;
        }

        /// <summary>
        /// The records in which the word is one of the forms, other than its own record.
        /// </summary>
        public List<EuCgRecord> CgOfForm(string word)
        {
            List<EuCgRecord> records;
            if (word != null && _cgByForm.TryGetValue(word, out records))
            {
                return records.Where(r => !string.Equals(r.Word, word, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return new List<EuCgRecord>();
        }

        /// <summary>
        /// The first record that has anything about the word's forms, or null.
        /// </summary>
        public EuCgRecord FirstCgRecord(string word)
        {
            return CgOfWord(word) ?? CgOfForm(word).FirstOrDefault();
        }

        public string Sound(string key)
        {
            string value;
            return key != null && _sounds.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// The WAV file (8 kHz, 8-bit mono) of a "tones:" sound: each tone a tenth of a second, the whole rising
        /// and falling once; null when the key names no such sound.
        /// </summary>
        public byte[] SoundWav(string key)
        {
            var value = Sound(key);
            if (value == null || !value.StartsWith("tones:", StringComparison.Ordinal))
            {
                return null;
            }
            var tones = value.Substring(6).Split(',').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            const int rate = 8000;
            const int perTone = rate / 10;
            var samples = tones.Length * perTone;
            var wav = new MemoryStream();
            using (var w = new BinaryWriter(wav))
            {
                w.Write("RIFF".ToCharArray());
                w.Write(36 + samples);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate);
                w.Write((short)1);
                w.Write((short)8);
                w.Write("data".ToCharArray());
                w.Write(samples);
                for (var i = 0; i < samples; i++)
                {
                    var level = 90 * Math.Sin(Math.PI * i / samples) * Math.Sin(2 * Math.PI * tones[i / perTone] * i / rate);
                    w.Write((byte)(128 + (int)Math.Floor(level)));
                }
            }
            return wav.ToArray();
        }

        private static void AddTo(Dictionary<string, List<EuCgRecord>> map, string key, EuCgRecord record)
        {
            List<EuCgRecord> records;
            if (!map.TryGetValue(key, out records))
            {
                map[key] = records = new List<EuCgRecord>();
            }
            records.Add(record);
        }

        private static string Str(JsonElement e, string name)
        {
            JsonElement v;
            return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        private static int Int(JsonElement e, string name, int fallback)
        {
            JsonElement v;
            int i;
            return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out i) ? i : fallback;
        }

        /// <summary>
        /// Sizes in K below 1 MiB and in M above, two decimals.
        /// </summary>
        private static string FileSizeToStr(long size)
        {
            if (size < 1024 * 1024)
            {
                return string.Format("{0:F}", size / 1024.0) + "K";
            }
            return string.Format("{0:F}", size / (1024 * 1024.0)) + "M";
        }
    }
}
