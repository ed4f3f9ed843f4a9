namespace libdict
{
    /// <summary>
    /// A word book (study category). Ids at or below 0 have fixed meanings for the app
    /// (history -3, notes -2, all study words -1, the default book 0).
    /// </summary>
    public class EuCategoryItem
    {
        public long Catid { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
