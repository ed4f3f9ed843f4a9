using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace libdict
{
    /// <summary>
    /// The app's dictionary engine: the installed dictionaries (the main one shipped in the app
    /// folder as Data/main.eudb, and *.eudb files in the local folder), lookups, explanation
    /// pages, and the user's data (history, ratings, notes, word books) kept in the local folder.
    /// One instance serves the whole app; every member may be called from any thread.
    /// </summary>
    public partial class EuLibs
    {
        private const string MainDictRelativePath = "Data/main.eudb";
        private const string DictExtension = ".eudb";
        private const string ThemeSettingKey = "ThemeWithIndexKey";
        private const int MainDicId = 1;
        private const long StudyAllId = -1;
        private const int TagCgOriginal = -9;
        private const int TagNotFound = -8;
        private const int TagSkipHistory = -7;
        private const int TagCurrentLibOnly = -6;
        private const int MaxResults = 100;
        private const int CompactLength = 120;
        private const int KeptPages = 8;

        private const string ApiBase = "http://api.dictservice.example/api/v2/";
        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();
        private readonly object _sync = new object();
        private readonly List<EuDictionary> _dicts = new List<EuDictionary>();
        private readonly Dictionary<string, DateTime> _badFiles = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        private EuUserData _user = new EuUserData();
        private string _userPath;
        private string _localDir;
        private string _tempDir;
        private int _theme;
        private int _pageSeq;
        private string _cgSpeakLine = string.Empty;

        /// <summary>
        /// Raised with an online dictionary's answer for the page being shown.
        /// </summary>
        public event OnlineDictLoadFinishEventHandler onlineDictLoadFinishHandler;

        #region Start and save

        /// <summary>
        /// Loads the main dictionary, the dictionaries in the local folder and the user's data;
        /// false when the main dictionary cannot be read.
        /// </summary>
        public bool Init()
        {
            lock (_sync)
            {
                _localDir = ApplicationData.Current.LocalFolder.Path;
                _tempDir = ApplicationData.Current.TemporaryFolder.Path;
                _userPath = Path.Combine(_localDir, EuUserData.FileName);
                _user = EuUserData.Load(_userPath);
                _dicts.Clear();
                var loaded = false;
                try
                {
                    _dicts.Add(LoadDictionary(Path.Combine(AppContext.BaseDirectory, MainDictRelativePath)));
                    loaded = true;
                }
                catch (Exception)
                {
                }
                RefreshLocalDictionaries();
                ReloadTheme();
                return loaded;
            }
        }

        /// <summary>
        /// Writes the user's data to the local folder.
        /// </summary>
        public void Save()
        {
            lock (_sync)
            {
                SaveUserData();
            }
        }

        /// <summary>
        /// Takes the explanation theme from the app's setting (ThemeSwitchIndex) for the pages
        /// written from now on.
        /// </summary>
        public void ReloadExpStyle()
        {
            lock (_sync)
            {
                ReloadTheme();
            }
        }

        #endregion

        #region Lookup

        /// <summary>
        /// Live search: the headwords of the visible dictionaries that start with the input, in
        /// order (an exact match first); suggestions: the forms record of the input (RecordType 0
        /// or more) and, when the input is an inflected form, its original (Tag -9). When nothing
        /// is found at all, one suggestion with Tag -8 (not found here, search online).
        /// </summary>
        public void SearchDic(string word, List<EuDBIndex> results, List<EuDBIndex> sugResults)
        {
            var input = (word ?? string.Empty).Trim();
            if (input.Length == 0)
            {
                return;
            }
            lock (_sync)
            {
                RefreshLocalDictionaries();
                var visible = VisibleDicts();

                var seen = new HashSet<string>(StringComparer.Ordinal);
                var found = new List<EuDBIndex>();
                foreach (var dict in visible)
                {
                    foreach (var headword in dict.WordsStartingWith(input))
                    {
                        if (seen.Add(headword))
                        {
                            found.Add(new EuDBIndex { DicId = dict.Info.DicId, Word = headword });
                        }
                    }
                }
                found.Sort((a, b) =>
                {
                    var ea = string.Equals(a.Word, input, StringComparison.Ordinal) ? 0 : 1;
                    var eb = string.Equals(b.Word, input, StringComparison.Ordinal) ? 0 : 1;
                    return ea != eb ? ea - eb : EuDictionary.CompareWords(a.Word, b.Word);
                });
                results.AddRange(found.Take(MaxResults));

                var sugSeen = new HashSet<string>(StringComparer.Ordinal);
                foreach (var dict in visible)
                {
                    var record = dict.FirstCgRecord(input);
                    if (record == null)
                    {
                        continue;
                    }
                    var spelling = CgSpelling(record, input);
                    if (sugSeen.Add("cg:" + spelling))
                    {
                        sugResults.Add(new EuDBIndex { DicId = dict.Info.DicId, Word = spelling, RecordType = record.Number });
                    }
                    foreach (var origin in dict.CgOfForm(input))
                    {
                        var entryDict = visible.FirstOrDefault(d => d.Find(origin.Word) != null);
                        var original = entryDict != null ? entryDict.Find(origin.Word).Word : origin.Word;
                        if (sugSeen.Add("org:" + original))
                        {
                            sugResults.Add(new EuDBIndex { DicId = (entryDict ?? dict).Info.DicId, Word = original, Tag = TagCgOriginal });
                        }
                    }
                }

                if (results.Count == 0 && sugResults.Count == 0)
                {
                    sugResults.Add(new EuDBIndex { Word = input, Tag = TagNotFound });
                }
            }
        }

        /// <summary>
        /// Finds the entry of one word (or, for an inflected form, of its original) in the visible
        /// dictionaries and fills dbIndex with it. When there is none, dbIndex holds the word with
        /// Tag -8 and the answer is false.
        /// </summary>
        public bool SearchDic(string word, EuDBIndex dbIndex)
        {
            var input = TrimWord(word);
            lock (_sync)
            {
                var visible = VisibleDicts();
                foreach (var dict in visible)
                {
                    var entry = dict.Find(input);
                    if (entry != null)
                    {
                        Fill(dbIndex, dict.Info.DicId, entry.Word, EuDBIndex.RecordTypeEntry, 0);
                        return true;
                    }
                }
                foreach (var dict in visible)
                {
                    foreach (var origin in dict.CgOfForm(input))
                    {
                        foreach (var entryDict in visible)
                        {
                            var entry = entryDict.Find(origin.Word);
                            if (entry != null)
                            {
                                Fill(dbIndex, entryDict.Info.DicId, entry.Word, EuDBIndex.RecordTypeEntry, 0);
                                return true;
                            }
                        }
                    }
                }
                Fill(dbIndex, 0, input, EuDBIndex.RecordTypeEntry, TagNotFound);
                return false;
            }
        }

        /// <summary>
        /// Finds the forms record of a word (its own table, or the table it is a form in) and
        /// fills dbIndex with it (RecordType 0 or more).
        /// </summary>
        public bool SearchCg(string word, EuDBIndex dbIndex)
        {
            var input = TrimWord(word);
            lock (_sync)
            {
                foreach (var dict in VisibleDicts())
                {
                    var record = dict.FirstCgRecord(input);
                    if (record != null)
                    {
                        Fill(dbIndex, dict.Info.DicId, CgSpelling(record, input), record.Number, 0);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The short explanation of a word: its first meanings on one line ("" when there is none).
        /// </summary>
        public string GetDicCompactExplain(EuDBIndex dbIndex)
        {
            if (dbIndex == null || string.IsNullOrEmpty(dbIndex.Word) || dbIndex.Tag == TagNotFound)
            {
                return string.Empty;
            }
            lock (_sync)
            {
                if (dbIndex.RecordType >= 0)
                {
                    return CompactCg(dbIndex);
                }
                EuDictionary dict;
                var entry = FindEntry(dbIndex, out dict);
                if (entry == null)
                {
                    return string.Empty;
                }
                var section = entry.Sections.FirstOrDefault(s => s.Lines.Count > 0);
                if (section == null)
                {
                    return string.Empty;
                }
                return Shorten(string.Join("; ", section.Lines.Select(EuExplainPage.Plain)));
            }
        }

        public IAsyncOperation<string> GetDicCompactExplainAsync(EuDBIndex dbIndex)
        {
            // The lookup is in memory, so the operation completes at once and its Completed
            // handler runs on the caller's thread.
            return Task.FromResult(GetDicCompactExplain(dbIndex)).AsAsyncOperation();
        }

        /// <summary>
        /// Writes the word's explanation page into the temporary folder (HtmlLoc is its name
        /// there), fills its sections, and adds the word to the history. RecordType 0 or more
        /// shows the word's forms; otherwise its entries in the visible dictionaries. False when
        /// nothing was found (the page then says so).
        /// </summary>
        public bool GetDicExplain(EuDBIndex dbIndex, QuaveFenHtmlExplain htmlExplain)
        {
            lock (_sync)
            {
                htmlExplain.DicSections.Clear();
                var word = dbIndex.Word ?? string.Empty;
                string html;
                bool found;
                if (dbIndex.RecordType >= 0)
                {
                    found = BuildCgPage(dbIndex, word, htmlExplain.DicSections, out html);
                }
                else
                {
                    found = BuildEntryPage(dbIndex, word, htmlExplain.DicSections, out html);
                }

                _pageSeq++;
                var name = "explain_" + (_pageSeq % KeptPages) + ".html";
                Directory.CreateDirectory(_tempDir);
                File.WriteAllText(Path.Combine(_tempDir, name), html, new UTF8Encoding(false));
                htmlExplain.HtmlLoc = name;

                if (found && dbIndex.Tag != TagSkipHistory && dbIndex.Tag != TagNotFound)
                {
                    AddHistory(dbIndex);
                }
                return found;
            }
        }

        /// <summary>
        /// Reads what the user keeps about the word: its study rating, and its note when withNote.
        /// </summary>
        public bool GetCustomizeInfo(EuDBIndex dbIndex, EuCustomizeListItem item, bool withNote)
        {
            lock (_sync)
            {
                var record = _user.FindWord(dbIndex);
                item.DbIdx = dbIndex;
                item.Rating = record != null ? record.Rating : 0;
                if (withNote)
                {
                    item.Note = record != null && record.Note != null ? record.Note : string.Empty;
                }
                return record != null;
            }
        }

        /// <summary>
        /// The forms of the word whose forms page was written last, as one line to be spoken.
        /// </summary>
        public string GetCurrentCGSpeakLine()
        {
            lock (_sync)
            {
                return _cgSpeakLine;
            }
        }

        #endregion

        #region History

        /// <summary>
        /// The words looked up, newest first.
        /// </summary>
        public void GetHistoryList(List<EuDBIndex> results)
        {
            lock (_sync)
            {
                results.AddRange(_user.History.Select(h => h.ToIndex()));
            }
        }

        /// <summary>
        /// Deletes the history item at this position of GetHistoryList's list.
        /// </summary>
        public void DeleteHistory(int index)
        {
            lock (_sync)
            {
                if (index < 0 || index >= _user.History.Count)
                {
                    return;
                }
                _user.History.RemoveAt(index);
                SaveUserData();
            }
        }

        public void DeleteHistory(EuDBIndex dbIndex)
        {
            lock (_sync)
            {
                if (_user.History.RemoveAll(h => dbIndex.Equals(h.ToIndex())) > 0)
                {
                    SaveUserData();
                }
            }
        }

        public void ClearHistoryList()
        {
            lock (_sync)
            {
                _user.History.Clear();
                SaveUserData();
            }
        }

        #endregion

        #region Pages

        private bool BuildEntryPage(EuDBIndex dbIndex, string word, List<QuaveFenExplainSection> sections, out string html)
        {
            var shown = new List<KeyValuePair<EuDictionary, EuEntry>>();
            foreach (var dict in _dicts)
            {
                var own = dict.Info.DicId == dbIndex.DicId;
                if (dbIndex.Tag == TagCurrentLibOnly ? !own : !(own || dict.Info.Visible))
                {
                    continue;
                }
                var entry = dict.Find(word);
                if (entry != null)
                {
                    shown.Add(new KeyValuePair<EuDictionary, EuEntry>(dict, entry));
                }
            }
            var cgDict = VisibleDicts().FirstOrDefault(d => d.FirstCgRecord(word) != null);

            if (shown.Count == 0 || dbIndex.Tag == TagNotFound)
            {
                html = NotFoundPage(word, cgDict, sections);
                return false;
            }

            var headword = shown[0].Value.Word;
            var page = new EuExplainPage(headword, _theme);
            var phonetic = shown.Select(s => s.Value.Phonetic).FirstOrDefault(p => !string.IsNullOrEmpty(p));
            var sound = shown.Where(s => s.Key.Sound(s.Value.Sound) != null)
                .Select(s => s.Key.Info.DicId + "/" + Uri.EscapeDataString(s.Value.Sound)).FirstOrDefault();
            page.Head(headword, phonetic, sound);
            var custom = _user.FindWord(dbIndex);
            page.StudyBar(custom != null ? custom.Rating : 0, custom != null ? custom.Note : null, true);

            foreach (var pair in shown)
            {
                var dicId = pair.Key.Info.DicId;
                page.BeginDict("dict_" + dicId, pair.Key.Info.Name);
                for (var i = 0; i < pair.Value.Sections.Count; i++)
                {
                    var section = pair.Value.Sections[i];
                    var divid = "d" + dicId + "s" + i;
                    page.Section(divid, section, i == 0);
                    sections.Add(new QuaveFenExplainSection
                    {
                        Name = shown.Count > 1 ? pair.Key.Info.Name + ": " + section.Title : section.Title,
                        Divid = divid,
                        Libid = dicId
                    });
                }
                page.EndDict();
            }
            AddOnlineSections(page, headword, sections);

            if (cgDict != null)
            {
                var record = cgDict.FirstCgRecord(word);
                page.Paragraph(EuExplainPage.Link("cg/" + Uri.EscapeDataString(headword), "Word forms of " + EuExplainPage.Html(headword)));
                sections.Add(new QuaveFenExplainSection { Name = "Word forms", Divid = QuaveFenExplainSection.WhichCgDivid, Libid = record.Number });
            }
            html = page.Finish();
            return true;
        }

        private bool BuildCgPage(EuDBIndex dbIndex, string word, List<QuaveFenExplainSection> sections, out string html)
        {
            // The record number is a hint: it is used when it belongs to this word in the index's
            // dictionary, and otherwise the word's records are looked up again.
            var shown = new List<KeyValuePair<EuDictionary, EuCgRecord>>();
            var own = _dicts.FirstOrDefault(d => d.Info.DicId == dbIndex.DicId);
            if (own != null)
            {
                var hint = own.CgRecord(dbIndex.RecordType);
                if (hint != null && (string.Equals(hint.Word, word, StringComparison.OrdinalIgnoreCase)
                    || hint.Forms.Any(f => string.Equals(f.Value, word, StringComparison.OrdinalIgnoreCase))))
                {
                    shown.Add(new KeyValuePair<EuDictionary, EuCgRecord>(own, hint));
                }
            }
            foreach (var dict in _dicts.Where(d => d.Info.Visible || d == own))
            {
                var records = new List<EuCgRecord>();
                var mine = dict.CgOfWord(word);
                if (mine != null)
                {
                    records.Add(mine);
                }
                records.AddRange(dict.CgOfForm(word));
                foreach (var record in records)
                {
                    if (!shown.Any(s => s.Key == dict && s.Value == record))
                    {
                        shown.Add(new KeyValuePair<EuDictionary, EuCgRecord>(dict, record));
                    }
                }
            }
            var entryDict = VisibleDicts().FirstOrDefault(d => d.Find(word) != null);

            if (shown.Count == 0)
            {
                html = NotFoundPage(word, null, sections);
                return false;
            }

            var spelling = CgSpelling(shown[0].Value, word);
            var entry = entryDict != null ? entryDict.Find(word) : null;
            var page = new EuExplainPage(spelling, _theme);
            page.Head(spelling, entry != null ? entry.Phonetic : null,
                entry != null && entryDict.Sound(entry.Sound) != null ? entryDict.Info.DicId + "/" + Uri.EscapeDataString(entry.Sound) : null);
            page.BeginDict("cg", "Word forms");
            foreach (var pair in shown)
            {
                var divid = "cg_" + pair.Key.Info.DicId + "_" + pair.Value.Number;
                page.CgRecord(divid, spelling, pair.Value);
                sections.Add(new QuaveFenExplainSection { Name = "Forms of " + pair.Value.Word, Divid = divid, Libid = pair.Key.Info.DicId });
            }
            page.EndDict();
            if (entryDict != null)
            {
                page.Paragraph("Dictionary entry: " + EuExplainPage.Link("dic/" + Uri.EscapeDataString(entry.Word), EuExplainPage.Html(entry.Word)));
                sections.Add(new QuaveFenExplainSection { Name = "Dictionary entry", Divid = QuaveFenExplainSection.WhichCgDivid, Libid = EuDBIndex.RecordTypeEntry });
            }

            var first = shown[0].Value;
            _cgSpeakLine = string.Join(", ", new[] { first.Word }.Concat(first.Forms.Select(f => f.Value)).Distinct(StringComparer.OrdinalIgnoreCase));
            html = page.Finish();
            return true;
        }

        private string NotFoundPage(string word, EuDictionary cgDict, List<QuaveFenExplainSection> sections)
        {
            var page = new EuExplainPage(word, _theme);
            page.Head(word, null, null);
            page.Paragraph("No entry for \u201c" + EuExplainPage.Html(word) + "\u201d in the installed dictionaries.");
            AddOnlineSections(page, word, sections);
            if (cgDict != null)
            {
                var record = cgDict.FirstCgRecord(word);
                page.Paragraph(EuExplainPage.Link("cg/" + Uri.EscapeDataString(word), "Word forms of " + EuExplainPage.Html(word)));
                sections.Add(new QuaveFenExplainSection { Name = "Word forms", Divid = QuaveFenExplainSection.WhichCgDivid, Libid = record.Number });
            }
            var near = NearWords(word);
            if (near.Count > 0)
            {
                page.Paragraph("Words that begin the same way: " + string.Join(", ",
                    near.Select(w => EuExplainPage.Link("dic/" + Uri.EscapeDataString(w), EuExplainPage.Html(w)))));
            }
            return page.Finish();
        }

        /// <summary>
        /// Headwords sharing the longest beginning with the word (at least two letters).
        /// </summary>
        private List<string> NearWords(string word)
        {
            var visible = VisibleDicts();
            for (var length = word.Length - 1; length >= 2; length--)
            {
                var prefix = word.Substring(0, length);
                var words = visible.SelectMany(d => d.WordsStartingWith(prefix)).Distinct(StringComparer.Ordinal)
                    .OrderBy(w => w, Comparer<string>.Create(EuDictionary.CompareWords)).Take(10).ToList();
                if (words.Count > 0)
                {
                    return words;
                }
            }
            return new List<string>();
        }

        private string CompactCg(EuDBIndex dbIndex)
        {
            foreach (var dict in VisibleDicts())
            {
                var mine = dict.CgOfWord(dbIndex.Word);
                var of = dict.CgOfForm(dbIndex.Word);
                if (of.Count > 0)
                {
                    return Shorten(string.Join("; ", of.Select(r => string.Join(", ", r.Forms
                        .Where(f => string.Equals(f.Value, dbIndex.Word, StringComparison.OrdinalIgnoreCase))
                        .Select(f => f.Key)) + " of " + r.Word)));
                }
                if (mine != null)
                {
                    return Shorten(string.Join(", ", mine.Forms.Select(f => f.Value).Distinct(StringComparer.OrdinalIgnoreCase)));
                }
            }
            return string.Empty;
        }

        #endregion

        #region Helpers

        private List<EuDictionary> VisibleDicts()
        {
            return _dicts.Where(d => d.Info.Visible).ToList();
        }

        /// <summary>
        /// The entry an index points at: in its own dictionary, else in the first visible one.
        /// </summary>
        private EuEntry FindEntry(EuDBIndex dbIndex, out EuDictionary dict)
        {
            dict = _dicts.FirstOrDefault(d => d.Info.DicId == dbIndex.DicId);
            var entry = dict != null ? dict.Find(dbIndex.Word) : null;
            if (entry != null)
            {
                return entry;
            }
            foreach (var d in VisibleDicts())
            {
                entry = d.Find(dbIndex.Word);
                if (entry != null)
                {
                    dict = d;
                    return entry;
                }
            }
            dict = null;
            return null;
        }

        /// <summary>
        /// The word as the record spells it.
        /// </summary>
        private static string CgSpelling(EuCgRecord record, string word)
        {
            if (string.Equals(record.Word, word, StringComparison.OrdinalIgnoreCase))
            {
                return record.Word;
            }
            return record.Forms.Select(f => f.Value).FirstOrDefault(f => string.Equals(f, word, StringComparison.OrdinalIgnoreCase)) ?? word;
        }

        private static void Fill(EuDBIndex dbIndex, int dicId, string word, int recordType, int tag)
        {
            dbIndex.DicId = dicId;
            dbIndex.Word = word;
            dbIndex.RecordType = recordType;
            dbIndex.Tag = tag;
            dbIndex.ScrollPosY = 0;
        }

        /// <summary>
        /// A touched or passed word without the spaces and punctuation around it.
        /// </summary>
        private static string TrimWord(string word)
        {
            return (word ?? string.Empty).Trim().Trim('.', ',', ';', ':', '!', '?', '"', '\'', '(', ')', '[', ']', '\u201c', '\u201d', '\u2018', '\u2019').Trim();
        }

        private static string Shorten(string text)
        {
            return text.Length <= CompactLength ? text : text.Substring(0, CompactLength - 3).TrimEnd() + "...";
        }

        private void AddHistory(EuDBIndex dbIndex)
        {
            // A word that has an entry is kept as its entry, whichever view was shown; a form
            // that has no entry of its own is kept as its forms page.
            var recordType = dbIndex.RecordType >= 0 && VisibleDicts().Any(d => d.Find(dbIndex.Word) != null)
                ? EuDBIndex.RecordTypeEntry
                : dbIndex.RecordType;
            var record = new EuHistoryRecord
            {
                Dic = dbIndex.DicId,
                Word = dbIndex.Word,
                RecordType = recordType,
                Time = DateTime.UtcNow
            };
            _user.History.RemoveAll(h => dbIndex.Equals(h.ToIndex()));
            _user.History.Insert(0, record);
            if (_user.History.Count > EuUserData.MaxHistory)
            {
                _user.History.RemoveRange(EuUserData.MaxHistory, _user.History.Count - EuUserData.MaxHistory);
            }
            SaveUserData();
        }

        /// <summary>
        /// Sets the word's rating (0 takes it off the study list) and, when the word book exists,
        /// puts the word into it.
        /// </summary>
        private void RateWord(EuDBIndex dbIndex, int rating, long categoryId)
        {
            var record = _user.FindWord(dbIndex);
            if (rating <= 0)
            {
                if (record == null || record.Rating == 0)
                {
                    return;
                }
                record.Rating = 0;
                record.RatingTime = DateTime.UtcNow;
                record.Categories.Clear();
                SaveUserData();
                return;
            }
            if (record == null)
            {
                record = new EuWordRecord { Dic = dbIndex.DicId, Word = dbIndex.Word };
                _user.Words.Add(record);
            }
            if (record.Rating == 0)
            {
                record.RatingTime = DateTime.UtcNow;
            }
            record.Rating = Math.Min(rating, 5);
            if (_user.Categories.Any(c => c.Id == categoryId) && !record.Categories.Contains(categoryId))
            {
                record.Categories.Add(categoryId);
            }
            SaveUserData();
        }

        private void SaveUserData()
        {
            if (_userPath == null)
            {
                return;
            }
            try
            {
                _user.Save(_userPath);
            }
            catch (IOException)
            {
                // The data stays in memory and the next change or Save writes it.
            }
        }

        private void ReloadTheme()
        {
            try
            {
                var values = ApplicationData.Current.LocalSettings.Values;
                _theme = values.ContainsKey(ThemeSettingKey) && values[ThemeSettingKey] is int theme ? theme : 0;
            }
            catch (Exception)
            {
                _theme = 0;
            }
        }

        /// <summary>
        /// Loads the *.eudb files of the local folder (and its folders) that are new or changed (downloads finish
        /// there), drops those whose file is gone, and puts the dictionaries in the user's order.
        /// </summary>
        private void RefreshLocalDictionaries()
        {
            if (_localDir == null)
            {
                return;
            }
            string[] files;
            try
            {
                files = Directory.Exists(_localDir) ? Directory.GetFiles(_localDir, "*" + DictExtension, SearchOption.AllDirectories) : new string[0];
            }
            catch (IOException)
            {
                return;
            }
            var changed = false;
            foreach (var file in files)
            {
                var time = File.GetLastWriteTimeUtc(file);
                var loaded = _dicts.FirstOrDefault(d => string.Equals(d.FilePath, file, StringComparison.Ordinal));
                DateTime badTime;
                if (loaded != null && loaded.FileTime == time || _badFiles.TryGetValue(file, out badTime) && badTime == time)
                {
                    continue;
                }
                try
                {
                    var dict = LoadDictionary(file);
                    _dicts.RemoveAll(d => d == loaded || d.Info.DicId == dict.Info.DicId && d.Info.DicId != MainDicId);
                    if (dict.Info.DicId != MainDicId)
                    {
                        _dicts.Add(dict);
                    }
                    _badFiles.Remove(file);
                    changed = true;
                }
                catch (Exception)
                {
                    // A file still being written or not a dictionary: tried again when it changes.
                    _badFiles[file] = time;
                }
            }
            changed |= _dicts.RemoveAll(d => d.Info.DicId != MainDicId && !files.Contains(d.FilePath)) > 0;
            if (changed || _user.Dicts.Count != _dicts.Count)
            {
                ApplyDictOrder();
            }
        }

        /// <summary>
        /// Reads a dictionary file; it is visible unless the user hid it.
        /// </summary>
        private EuDictionary LoadDictionary(string path)
        {
            var dict = EuDictionary.Load(path);
            var record = _user.FindDict(dict.Info.DicId);
            dict.Info.Visible = record == null || record.Visible;
            return dict;
        }

        private void ApplyDictOrder()
        {
            var order = _user.Dicts.Select(d => d.Id).ToList();
            var ordered = _dicts.OrderBy(d =>
            {
                var at = order.IndexOf(d.Info.DicId);
                return at < 0 ? int.MaxValue : at;
            }).ToList();
            _dicts.Clear();
            _dicts.AddRange(ordered);
            _user.Dicts = _dicts.Select(d => new EuDictRecord { Id = d.Info.DicId, Visible = d.Info.Visible }).ToList();
        }

        #endregion
    }
}
