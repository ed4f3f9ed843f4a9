using System;

namespace libdict
{
    /// <summary>
    /// Points at one word of one dictionary: the dictionary's id and the headword. RecordType
    /// chooses the view of that word (-1 the dictionary entry, 0 or more a record of the word's
    /// forms, the "cg" table); Tag marks search suggestions (-9 the original of an inflected form,
    /// -8 "not found here, search online"; -7 skips the history, -6 shows this dictionary only).
    /// Two indexes are equal when they point at the same word of the same dictionary, whatever
    /// their view, tag or scroll position, since pages find items with Equals.
    /// </summary>
    public class EuDBIndex
    {
        public const int RecordTypeEntry = -1;

        public EuDBIndex()
        {
            RecordType = RecordTypeEntry;
        }

        /// <summary>
        /// Id of the dictionary the word was found in (1 is the main dictionary; 0 when the word
        /// was found nowhere).
        /// </summary>
        public int DicId { get; set; }

        public string Word { get; set; }

        public int RecordType { get; set; }

        public int Tag { get; set; }

        /// <summary>
        /// Where the explanation page was scrolled to, kept while jumping between words.
        /// </summary>
        public int ScrollPosY { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as EuDBIndex;
            if (other == null)
            {
                return false;
            }
            return DicId == other.DicId && string.Equals(Word, other.Word, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return DicId * 397 ^ StringComparer.Ordinal.GetHashCode(Word ?? string.Empty);
        }

        public override string ToString()
        {
            return Word ?? string.Empty;
        }
    }
}
