using System.Collections.Generic;

namespace Quavefen.Entity
{
    /// <summary>
    /// One group of a grouped list: its Key is the group header, and its items are held as objects,
    /// so callers cast them back to T.
    /// </summary>
    public class StudyWordGroup<T> : List<object>
    {
        public object Key { get; set; }
    }
}
