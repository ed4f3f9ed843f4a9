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
    public partial class EuLibs
    {
        #region Study words, notes and word books (issue 4 writes them)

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
                        return _user.Words.Count(w => w.Rating > 0 && (categoryId == -1 || w.Categories.Contains(categoryId)));
                    case 1:
                        return _user.History.Count;
                    case 2:
                        return _user.Words.Count(w => !string.IsNullOrEmpty(w.Note));
                    default:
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
                var id = _user.Categories.Select(c => c.Id)
                    .Concat(_user.Words.SelectMany(w => w.Categories))
                    .DefaultIfEmpty(0)
                    .Max();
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
            throw new NotImplementedException("Word books: issue 4.");
        }

        public void RemoveStudyCategoryItem(long categoryId)
        {
            throw new NotImplementedException("Word books: issue 4.");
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
                RateWord(dbIndex, rating, categoryId);
            }
        }

        public void AddAnnoNote(EuDBIndex dbIndex, string note)
        {
            throw new NotImplementedException("Notes: issue 4.");
        }

        public void DeleteAnnoNote(EuDBIndex dbIndex)
        {
            throw new NotImplementedException("Notes: issue 4.");
        }

        public void ClearStudyList(long categoryId)
        {
            throw new NotImplementedException("Study words: issue 4.");
        }

        public void ClearAnnoList()
        {
            throw new NotImplementedException("Notes: issue 4.");
        }

        /// <summary>
        /// A list (0 study words, 1 history, 2 notes) in groups: the group names and, at the same
        /// positions, their items.
        /// </summary>
        public void GetStudySections(int listType, int sortType, long categoryId, List<string> sections, List<IList<EuCustomizeListItem>> lists)
        {
            throw new NotImplementedException("Study lists: issue 4.");
        }

        #endregion
    }
}
