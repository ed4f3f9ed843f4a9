namespace libdict
{
    /// <summary>
    /// The answer of EuLibs.GetTranslation.
    /// </summary>
    public class EuTranslationResult
    {
        public string Result { get; set; }
    }
}
