namespace libdict
{
    /// <summary>
    /// The answer of an online dictionary for the page being shown: the HTML that goes into the
    /// page's element Divid, and script to run after it.
    /// </summary>
    public class EuOnlineDicData
    {
        public bool Success { get; set; }

        public string Divid { get; set; }

        public string Html { get; set; }

        public string Javascript { get; set; }
    }

    public delegate void OnlineDictLoadFinishEventHandler(EuOnlineDicData olnData);
}
