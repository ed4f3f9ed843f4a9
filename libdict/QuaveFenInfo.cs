namespace libdict
{
    /// <summary>
    /// One dictionary: installed (DicPath is its file) or offered by the catalogue (DicPath is
    /// its download URL).
    /// </summary>
    public class QuaveFenInfo
    {
        public int DicId { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Description; '@' stands for a line break.
        /// </summary>
        public string Info { get; set; }

        public uint Version { get; set; }

        public int RecordCount { get; set; }

        public int DicType { get; set; }

        /// <summary>
        /// The kind of dictionary, as the list's icon colour reads it; the same number as DicType.
        /// </summary>
        public int DBType
        {
            get { return DicType; }
        }

        public string DicPath { get; set; }

        public string FileSize { get; set; }

        public bool IsOnlineDict { get; set; }

        /// <summary>
        /// Whether lookups search this dictionary.
        /// </summary>
        public bool Visible { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
