using System.Collections.Generic;

namespace libdict
{
    /// <summary>
    /// A word's explanation page as EuLibs.GetDicExplain writes it: the page's file name in the
    /// temporary folder (shown at "/temp/" + HtmlLoc) and its sections.
    /// </summary>
    public class QuaveFenHtmlExplain
    {
        public QuaveFenHtmlExplain()
        {
            DicSections = new List<QuaveFenExplainSection>();
        }

        public string HtmlLoc { get; set; }

        public List<QuaveFenExplainSection> DicSections { get; private set; }
    }

    /// <summary>
    /// One section of an explanation page. Divid is the id of its element in the page; the
    /// section whose Divid is "#whichcg#" is no part of the page but switches the view: Libid is
    /// the RecordType to show (a forms record, or -1 for the dictionary entry).
    /// </summary>
    public class QuaveFenExplainSection
    {
        public const string WhichCgDivid = "#whichcg#";

        public string Name { get; set; }

        public string Divid { get; set; }

        public int Libid { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
