using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace libdict
{
    /// <summary>
    /// The user's own data, kept as JSON in the local folder (quavefen_user.json): the words
    /// looked up (newest first), what the user keeps about words (study rating, note, word
    /// books), the word books, the default word book, and the order and visibility of the
    /// installed dictionaries.
    /// </summary>
    internal sealed class EuUserData
    {
        public const string FileName = "quavefen_user.json";
        public const int MaxHistory = 1000;

        [JsonPropertyName("version")]
        public int Version { get; set; } = 1;

        [JsonPropertyName("history")]
        public List<EuHistoryRecord> History { get; set; } = new List<EuHistoryRecord>();

        [JsonPropertyName("words")]
        public List<EuWordRecord> Words { get; set; } = new List<EuWordRecord>();

        [JsonPropertyName("categories")]
        public List<EuCategoryRecord> Categories { get; set; } = new List<EuCategoryRecord>();

        [JsonPropertyName("defaultCategory")]
        public long DefaultCategory { get; set; }

        [JsonPropertyName("dicts")]
        public List<EuDictRecord> Dicts { get; set; } = new List<EuDictRecord>();

        /// <summary>
        /// The account's lists as the last sync left them: per list ("ratings", "books", "notes") the items by key.
        /// </summary>
        [JsonPropertyName("synced")]
        public JsonObject Synced { get; set; }

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        public static EuUserData Load(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    var data = JsonSerializer.Deserialize<EuUserData>(File.ReadAllText(path, Encoding.UTF8), Options);
                    if (data != null)
                    {
                        data.History = data.History ?? new List<EuHistoryRecord>();
                        data.Words = data.Words ?? new List<EuWordRecord>();
                        data.Categories = data.Categories ?? new List<EuCategoryRecord>();
                        data.Dicts = data.Dicts ?? new List<EuDictRecord>();
                        return data;
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable file is kept aside and the user starts afresh.
                try
                {
                    File.Copy(path, path + ".bad", true);
                }
                catch (Exception)
                {
                }
            }
            return new EuUserData();
        }

        /// <summary>
        /// Writes the whole file through a temporary file, so a crash never leaves half of it.
        /// </summary>
        public void Save(string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(this, Options), new UTF8Encoding(false));
            File.Move(temp, path, true);
        }

        public EuWordRecord FindWord(EuDBIndex dbIndex)
        {
            return Words.FirstOrDefault(w => w.Dic == dbIndex.DicId && string.Equals(w.Word, dbIndex.Word, StringComparison.Ordinal));
        }

        public EuDictRecord FindDict(int dicId)
        {
            return Dicts.FirstOrDefault(d => d.Id == dicId);
        }
    }

    internal sealed class EuHistoryRecord
    {
        [JsonPropertyName("dic")]
        public int Dic { get; set; }

        [JsonPropertyName("word")]
        public string Word { get; set; }

        /// <summary>
        /// The view last shown: -1 the entry, 0 or more a forms record.
        /// </summary>
        [JsonPropertyName("recordType")]
        public int RecordType { get; set; } = EuDBIndex.RecordTypeEntry;

        [JsonPropertyName("time")]
        public DateTime Time { get; set; }

        public EuDBIndex ToIndex()
        {
            return new EuDBIndex { DicId = Dic, Word = Word, RecordType = RecordType };
        }
    }

    internal sealed class EuWordRecord
    {
        [JsonPropertyName("dic")]
        public int Dic { get; set; }

        [JsonPropertyName("word")]
        public string Word { get; set; }

        /// <summary>
        /// 0 when the word is not being studied, 1 to 5 otherwise.
        /// </summary>
        [JsonPropertyName("rating")]
        public int Rating { get; set; }

        [JsonPropertyName("ratingTime")]
        public DateTime RatingTime { get; set; }

        [JsonPropertyName("note")]
        public string Note { get; set; }

        [JsonPropertyName("noteTime")]
        public DateTime NoteTime { get; set; }

        /// <summary>
        /// The word books the word is in.
        /// </summary>
        [JsonPropertyName("categories")]
        public List<long> Categories { get; set; } = new List<long>();
    }

    internal sealed class EuCategoryRecord
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// An installed dictionary's place: the list's order is the order of lookup.
    /// </summary>
    internal sealed class EuDictRecord
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("visible")]
        public bool Visible { get; set; } = true;
    }
}
