using System.Linq;

namespace libdict
{
    public partial class EuLibs
    {
        private int _reciteCard;

        /// <summary>
        /// The next word of the study list, from its first word again after the last; null when the list is empty.
        /// </summary>
        public EuDBIndex GetNextReciteCard()
        {
            lock (_sync)
            {
                var words = _user.Words.Where(w => w.Rating > 0).ToList();
                if (words.Count == 0)
                {
                    return null;
                }
                var word = words[_reciteCard++ % words.Count];
                return new EuDBIndex { DicId = word.Dic, Word = word.Word };
            }
        }
    }
}
