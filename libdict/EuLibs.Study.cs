/*
 * Reads and edits the user's study list, notes and word books held in _user, with every public
 * method locking _sync and changes written back through SaveUserData. A word is on the study list
 * while its Rating is above 0. Word books are ids in each word's Categories plus named entries in
 * _user.Categories, and StudyAllId (-1) stands for all study words. Notes live on the same word
 * records, so a word can hold a note with no rating. GetStudySections builds the grouped views:
 * Listed pairs each item with the time it sorts by, and SectionName picks its group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace libdict
{
    public partial class EuLibs
    {
        #region Study words, notes and word books

        /// <summary>
        /// How many words a list holds: 0 the study words (of a word book, or all with -1),
        /// 1 the history, 2 the notes.
        /// </summary>
        public int GetCustomizeListCount(int listType, long categoryId)
        {
            lock (_sync)
            {
                switch (listType)
                {
                    case 0:
                        // Only rated words count. Example: categoryId -1 counts every rated word;
                        // 7 counts only rated words whose Categories holds 7.
                        return _user.Words.Count(w => w.Rating > 0 && (categoryId == StudyAllId || w.Categories.Contains(categoryId)));
                    case 1:
                        return _user.History.Count;
                    case 2:
                        // Notes are counted whatever the rating, so a noted but unrated word
                        // counts here only.
                        return _user.Words.Count(w => !string.IsNullOrEmpty(w.Note));
                    default:
                        // Any other listType throws, whereas GetStudySections treats an unknown
                        // type as the study list.
                        throw new ArgumentOutOfRangeException("listType");
                }
            }
        }

        /// <summary>
        /// The user's word books.
        /// </summary>
        public void GetCategoryList(List<EuCategoryItem> categories)
        {
            lock (_sync)
            {
                // Appends to the caller's list without clearing it.
                categories.AddRange(_user.Categories.Select(c => new EuCategoryItem { Catid = c.Id, Name = c.Name }));
            }
        }

        /// <summary>
        /// Adds a word book; its id follows every id used so far.
        /// </summary>
        public void AddStudyCategoryItem(string name)
        {
            lock (_sync)
            {
                // Takes the largest id among the books and also among the ids words still carry,
                // so a new book never reuses an id left on a word. Example: books 1 and 3, with a
                // word still in 5, give 6; no ids at all give 1.
                var id = _user.Categories.Select(c => c.Id)
                    .Concat(_user.Words.SelectMany(w => w.Categories))
                    .DefaultIfEmpty(0)
                    .Max();
                // Math.Max keeps the new id at 1 or more even when every id seen is negative.
                _user.Categories.Add(new EuCategoryRecord { Id = Math.Max(id, 0) + 1, Name = name });
                SaveUserData();
            }
        }

        public void RenameStudyCategoryItem(long categoryId, string name)
        {
            lock (_sync)
            {
                var category = _user.Categories.FirstOrDefault(c => c.Id == categoryId);
                if (category == null)
                {
                    // An unknown id changes nothing and nothing is saved.
                    return;
                }
                category.Name = name;
                SaveUserData();
            }
        }

        public long GetDefaultCategoryId()
        {
            lock (_sync)
            {
                return _user.DefaultCategory;
            }
        }

        public void SetDefaultCategoryId(long categoryId)
        {
            lock (_sync)
            {
                // Any id is stored, even one with no word book; RateWord then files no word into
                // it.
                _user.DefaultCategory = categoryId;
                SaveUserData();
            }
        }

        /// <summary>
        /// Deletes the word book; its words stay on the study list.
        /// </summary>
        public void RemoveStudyCategoryItem(long categoryId)
        {
            lock (_sync)
            {
                _user.Categories.RemoveAll(c => c.Id == categoryId);
                // Removes the id from every word but leaves their ratings, so they stay on the
                // list under StudyAllId.
                _user.Words.ForEach(w => w.Categories.Remove(categoryId));
                if (_user.DefaultCategory == categoryId)
                {
                    // 0 is an id AddStudyCategoryItem never gives a book.
                    _user.DefaultCategory = 0;
                }
                SaveUserData();
            }
        }

        /// <summary>
        /// Rates the word: 0 takes it off the study list and out of its word books, 1 to 5 set
        /// its star level. A word newly put on the list goes into the default word book.
        /// </summary>
        public void AddStudyRating(EuDBIndex dbIndex, int rating)
        {
            lock (_sync)
            {
                var record = _user.FindWord(dbIndex);
                // A word already rated passes StudyAllId, which names no book, so re-rating only
                // changes its stars. An unrated or unknown word goes to the default book. Example:
                // a new word, default book 4 existing, rating 3 gives rating 3 in book 4.
                RateWord(dbIndex, rating, record != null && record.Rating > 0 ? StudyAllId : _user.DefaultCategory);
            }
        }

        /// <summary>
        /// Puts the word into the word book, with this star level (1 to 5).
        /// </summary>
        public void AddStudyRating(EuDBIndex dbIndex, int rating, long categoryId)
        {
            lock (_sync)
            {
                // Unlike the two-argument form, this also files an already rated word into
                // categoryId.
                RateWord(dbIndex, rating, categoryId);
            }
        }

        public void AddAnnoNote(EuDBIndex dbIndex, string note)
        {
            lock (_sync)
            {
                var record = _user.FindWord(dbIndex);
                if (record == null)
                {
                    // A note alone creates the word record with rating 0, so the word stays off
                    // the study list.
                    record = new EuWordRecord { Dic = dbIndex.DicId, Word = dbIndex.Word };
                    _user.Words.Add(record);
                }
                SetNote(record, note);
                SaveUserData();
            }
        }

        public void DeleteAnnoNote(EuDBIndex dbIndex)
        {
            lock (_sync)
            {
                var record = _user.FindWord(dbIndex);
                if (record != null)
                {
                    // Clears the note but keeps the record.
                    SetNote(record, null);
                    SaveUserData();
                }
            }
        }

        /// <summary>
        /// Takes the words of the word book (all with -1) off the study list.
        /// </summary>
        public void ClearStudyList(long categoryId)
        {
            lock (_sync)
            {
                // Only rated words of the chosen book, or all of them with -1, are touched. Each
                // cleared word leaves every book, not only categoryId.
                foreach (var record in _user.Words.Where(w => w.Rating > 0 && (categoryId == StudyAllId || w.Categories.Contains(categoryId))))
                {
                    record.Rating = 0;
                    record.RatingTime = DateTime.UtcNow;
                    record.Categories.Clear();
                }
                // Saves even when nothing matched.
                SaveUserData();
            }
        }

        public void ClearAnnoList()
        {
            lock (_sync)
            {
                foreach (var record in _user.Words.Where(w => !string.IsNullOrEmpty(w.Note)))
                {
                    SetNote(record, null);
                }
                SaveUserData();
            }
        }

        /// <summary>
        /// A list (0 study words, 1 history, 2 notes) in groups: the group names and, at the same
        /// positions, their items.
        /// </summary>
        public void GetStudySections(int listType, int sortType, long categoryId, List<string> sections, List<IList<EuCustomizeListItem>> lists)
        {
            lock (_sync)
            {
                IEnumerable<KeyValuePair<DateTime, EuCustomizeListItem>> items;
                if (listType == 1)
                {
                    // Each history item looks up its word record for the rating and note; a word
                    // never rated shows 0 and an empty note.
                    items = _user.History.Select(h => Listed(h.ToIndex(), _user.FindWord(h.ToIndex()), h.Time));
                }
                else
                {
                    // listType 2 takes noted words, timed by NoteTime. Any other value takes the
                    // rated words of the book, timed by RatingTime.
                    items = _user.Words.Where(w => listType == 2
                            ? !string.IsNullOrEmpty(w.Note)
                            : w.Rating > 0 && (categoryId == StudyAllId || w.Categories.Contains(categoryId)))
                        .Select(w => Listed(new EuDBIndex { DicId = w.Dic, Word = w.Word }, w, listType == 2 ? w.NoteTime : w.RatingTime));
                }
                // sortType 1 sorts stars high to low, then by word ignoring case; 2 sorts by word
                // ignoring case; any other value puts the newest time first.
                var sorted = sortType == 1
                    ? items.OrderByDescending(i => i.Value.Rating).ThenBy(i => i.Value.DbIdx.Word, StringComparer.OrdinalIgnoreCase)
                    : sortType == 2
                        ? items.OrderBy(i => i.Value.DbIdx.Word, StringComparer.OrdinalIgnoreCase)
                        : items.OrderByDescending(i => i.Key);
                // GroupBy keeps groups in the order their keys first appear and items in sorted
                // order, so sections follow the sort. Example: sortType 0 with times on two days
                // gives two sections, the newer day first.
                foreach (var group in sorted.GroupBy(i => SectionName(sortType, i)))
                {
                    sections.Add(group.Key);
                    // Section names and lists stay at matching positions. The caller's lists are
                    // appended to, not cleared.
                    lists.Add(group.Select(i => i.Value).ToList());
                }
            }
        }

        private static KeyValuePair<DateTime, EuCustomizeListItem> Listed(EuDBIndex dbIndex, EuWordRecord record, DateTime time)
        {
            // The time is the key used for sorting and day groups. A null record gives rating 0
            // and an empty note.
            return new KeyValuePair<DateTime, EuCustomizeListItem>(time, new EuCustomizeListItem
            {
                DbIdx = dbIndex,
                Rating = record != null ? record.Rating : 0,
                Note = record != null && record.Note != null ? record.Note : string.Empty
            });
        }

        /// <summary>
        /// The group of an item: its day (by time), its stars, or its first letter (# for others).
        /// </summary>
        private static string SectionName(int sortType, KeyValuePair<DateTime, EuCustomizeListItem> item)
        {
            switch (sortType)
            {
                case 1:
                    // Example: rating 3 gives three black stars, and 0 gives one white star.
                    return item.Value.Rating > 0 ? new string('\u2605', item.Value.Rating) : "\u2606";
                case 2:
                    var first = string.IsNullOrEmpty(item.Value.DbIdx.Word) ? ' ' : char.ToUpperInvariant(item.Value.DbIdx.Word[0]);
                    // An empty word, or one starting with a digit or symbol, goes under #. Letters
                    // are upper-cased, so "apple" and "Apple" share A.
                    return char.IsLetter(first) ? first.ToString() : "#";
                default:
                    // Times are stored in UTC and grouped by the local day.
                    return item.Key.ToLocalTime().ToString("yyyy-MM-dd");
            }
        }

        private static void SetNote(EuWordRecord record, string note)
        {
            record.Note = note;
            // NoteTime also changes when a note is cleared; it is the time the notes list sorts
            // by.
            record.NoteTime = DateTime.UtcNow;
        }

        #endregion
    }
}
