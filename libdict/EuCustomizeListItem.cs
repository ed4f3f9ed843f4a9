namespace libdict
{
    /// <summary>
    /// What the user keeps about one word: its study rating (0 when it is not being studied,
    /// 1 to 5 otherwise) and its note.
    /// </summary>
    public class EuCustomizeListItem
    {
        public EuDBIndex DbIdx { get; set; }

        public int Rating { get; set; }

        public string Note { get; set; }

        public override string ToString()
        {
            return DbIdx == null ? string.Empty : DbIdx.ToString();
        }
    }
}
