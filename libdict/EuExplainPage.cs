/*
 * Builds one explanation page as an HTML string that grows in a single StringBuilder. The
 * constructor writes the head, the theme's colours and the script; the caller then appends body
 * parts in page order with Head, StudyBar, BeginDict with Section, CgRecord or Paragraph and a
 * matching EndDict, and Finish closes the page and returns the text. Every link goes under
 * LinkBase, so the host can read a tapped link as a command. Text passes through Html, while
 * Paragraph and the inner HTML of Link take markup as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace libdict
{
    /// <summary>
    /// Writes a word's explanation page: plain HTML whose links are the commands the word page
    /// parses (dic/, cg/, sound/, speak/, cmd/...), with the few script functions the word page
    /// invokes and a click handler that looks up a touched word (selectWord/).
    /// </summary>
    internal sealed class EuExplainPage
    {
        /// <summary>
        /// The script's click handler builds its selectWord/ address from this same prefix written
        /// out by hand, so the two must change together.
        /// </summary>
        public const string LinkBase = "http://www.dictionary.example/winrt/";

        /// <summary>
        /// Group 1 is the target, which cannot contain ']'; in "see [[went]]" it is "went".
        /// </summary>
        private static readonly Regex CrossRef = new Regex(@"\[\[([^\]]+)\]\]");
        /// <summary>
        /// Matches only at the start of a line: "v. to move" matches "v. ", length 3, while "vv. x"
        /// does not match.
        /// </summary>
        private static readonly Regex PartOfSpeech = new Regex(@"^(n|v|adj|adv|prep|pron|conj|int|num|art)\.\s+");

        /// <summary>
        /// Background, text, link and dim colours of the three themes (ThemeSwitchIndex 0 light
        /// grey, 1 blue grey, 2 parchment), as the word page paints its own background.
        /// </summary>
        private static readonly string[][] Themes =
        {
            new[] { "#f6f6f6", "#222222", "#1b7fc4", "#6b6b6b" },
            new[] { "#33373b", "#e6e6e6", "#6cc4f0", "#a8adb2" },
            new[] { "#f6efdc", "#3b2f1e", "#8a5a00", "#7a6a50" }
        };

        private const string Script =
@"var qfClick = false;
function setClick(v) { qfClick = (v === true || v === 'true'); }
function SetInnerHTML(id, html) { var e = document.getElementById(id); if (e) { e.innerHTML = html; } }
function restoreLastPostionY(y) { window.scrollTo(0, parseInt(y, 10) || 0); }
function getLastPostionY() { window.external.notify('cmd://lastY/' + Math.round(window.pageYOffset || 0)); }
function findSelectText() { return window.getSelection ? String(window.getSelection()) : ''; }
function setNoteAction(note) { SetInnerHTML('note', note); }
function initStarView(rate) { showSV(rate); }
function hideStarView() { var e = document.getElementById('starview'); if (e) { e.style.display = 'none'; } }
function showSV(rate) { var e = document.getElementById('starview'); if (!e) { return; } e.style.display = ''; var r = parseInt(rate, 10) || 0; for (var i = 1; i <= 5; i++) { SetInnerHTML('star' + i, i <= r ? '\u2605' : '\u2606'); } }
function toggleSV() { var e = document.getElementById('starview'); if (e) { e.style.display = e.style.display === 'none' ? '' : 'none'; } }
function setFontSize(size) { document.body.style.fontSize = size + 'px'; }
function JumpScrollViewDicAction(id) { var e = document.getElementById(id); if (e) { e.scrollIntoView(); } }
document.addEventListener('click', function (e) {
  if (e.target.tagName === 'A') { return; }
  if (qfClick) { qfClick = false; window.external.notify('click'); return; }
  var r = document.caretRangeFromPoint ? document.caretRangeFromPoint(e.clientX, e.clientY) : null;
  var t = r && r.startContainer.data; if (!t) { return; }
  var a = r.startOffset, b = a;
  while (a > 0 && /[A-Za-z'-]/.test(t.charAt(a - 1))) { a--; }
  while (b < t.length && /[A-Za-z'-]/.test(t.charAt(b))) { b++; }
  if (b > a) { window.location.href = 'http://www.dictionary.example/winrt/selectWord/' + encodeURIComponent(t.substring(a, b)); }
});";

        private readonly StringBuilder _sb = new StringBuilder();

        public EuExplainPage(string title, int theme)
        {
            // A theme outside 0 to 2, such as -1 or 3, falls back to light grey.
            var c = Themes[theme >= 0 && theme < Themes.Length ? theme : 0];
            _sb.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n");
            _sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n");
            _sb.Append("<title>").Append(Html(title)).Append("</title>\n<style>\n");
            // The doubled braces are literal CSS braces for AppendFormat; only {0} and {1} are
            // filled.
            _sb.AppendFormat("body {{ background: {0}; color: {1}; font-family: 'Segoe UI', sans-serif; font-size: 16px; margin: 12px; }}\n", c[0], c[1]);
            _sb.AppendFormat("a {{ color: {0}; text-decoration: none; }}\n", c[2]);
            _sb.AppendFormat(".phonetic, .dictname, .tools, .foot, .pos {{ color: {0}; }}\n.pos {{ font-style: italic; }}\n", c[3]);
            _sb.Append("h1 { font-size: 1.8em; margin: 0 0 4px 0; }\nh3 { font-size: 1.05em; margin: 12px 0 4px 0; }\n");
            _sb.Append(".dict { margin-top: 14px; }\n.dictname { font-size: 0.85em; text-transform: uppercase; }\n");
            _sb.Append("td { padding: 2px 12px 2px 0; }\n</style>\n<script>\n").Append(Script).Append("\n</script>\n</head>\n<body>\n");
        }

        /// <summary>
        /// The word, its pronunciation and the links that say it.
        /// </summary>
        public void Head(string word, string phonetic, string soundPath)
        {
            _sb.Append("<div id=\"head\">\n<h1 class=\"word\">").Append(Html(word)).Append("</h1>\n<div class=\"tools\">");
            if (!string.IsNullOrEmpty(phonetic))
            {
                _sb.Append("<span class=\"phonetic\">/").Append(Html(phonetic)).Append("/</span> ");
            }
            // The word is URI-escaped for the speak links ("ice cream" becomes "ice%20cream"), and
            // Link then HTML-encodes the whole path.
            var w = Uri.EscapeDataString(word);
            _sb.Append(Link("speak/_uk_/" + w, "UK")).Append(' ');
            _sb.Append(Link("speak/_us_/" + w, "US")).Append(' ');
            if (!string.IsNullOrEmpty(soundPath))
            {
                _sb.Append(Link("sound/" + soundPath, "Sound")).Append(' ');
            }
            _sb.Append("</div>\n</div>\n");
        }

        /// <summary>
        /// The study stars (links that set the rating), the word-book link and the note.
        /// </summary>
        public void StudyBar(int rating, string note, bool withNote)
        {
            _sb.Append("<div id=\"studybar\" class=\"tools\">\n<span id=\"starview\">Study ");
            for (var i = 1; i <= 5; i++)
            {
                // Stars up to the rating are filled, so rating 3 gives ★★★☆☆ and rating 0 gives
                // all empty ones. The ids star1 to star5 are the ones showSV repaints when the
                // host changes the rating.
                _sb.Append("<a id=\"star").Append(i).Append("\" href=\"").Append(LinkBase).Append("cmd/studyflag").Append(i).Append("\">")
                    .Append(i <= rating ? "\u2605" : "\u2606").Append("</a>");
            }
            _sb.Append("</span> ").Append(Link("cmd/studyflag0", "Add to word book")).Append("\n</div>\n");
            // A note stored as "a<br>b&nbsp;c" is decoded to "a\nb c", encoded, and then shown as
            // "a<br>b c".
            if (withNote)
            {
                // The app keeps a note's line breaks as <br> and its spaces as &nbsp;; the rest is text.
                _sb.Append("<div id=\"notebox\" class=\"tools\">").Append(Link("cmd/doEditNote", "Note")).Append(": <span id=\"note\">")
                    .Append(Html((note ?? string.Empty).Replace("<br>", "\n").Replace("&nbsp;", " ")).Replace("\n", "<br>")).Append("</span></div>\n");
            }
        }

        public void BeginDict(string divid, string name)
        {
            // The div's id is what JumpScrollViewDicAction scrolls to.
            _sb.Append("<div class=\"dict\" id=\"").Append(Html(divid)).Append("\">\n<div class=\"dictname\">").Append(Html(name)).Append("</div>\n");
        }

        public void EndDict()
        {
            _sb.Append("</div>\n");
        }

        public void Section(string divid, EuSection section, bool numbered)
        {
            _sb.Append("<div class=\"section\" id=\"").Append(Html(divid)).Append("\">\n<h3>").Append(Html(section.Title)).Append("</h3>\n");
            // numbered chooses an ordered list; otherwise the lines are bullets.
            _sb.Append(numbered ? "<ol>\n" : "<ul>\n");
            foreach (var line in section.Lines)
            {
                _sb.Append("<li>").Append(Line(line)).Append("</li>\n");
            }
            _sb.Append(numbered ? "</ol>\n" : "</ul>\n").Append("</div>\n");
        }

        /// <summary>
        /// A forms record: what the shown word is of the record's word, and the record's table.
        /// </summary>
        public void CgRecord(string divid, string shownWord, EuCgRecord record)
        {
            _sb.Append("<div class=\"section\" id=\"").Append(Html(divid)).Append("\">\n<h3>Forms of ")
                .Append(Link("dic/" + Uri.EscapeDataString(record.Word), Html(record.Word))).Append("</h3>\n");
            // These are the labels of the forms equal to the shown word. For record go {past
            // tense: went}, shown "went" gives ["past tense"], and the page reads "went is the
            // past tense of go." The sentence is left out when the shown word is the record's own
            // word or matches no form.
            var labels = record.Forms.Where(f => string.Equals(f.Value, shownWord, StringComparison.OrdinalIgnoreCase)).Select(f => f.Key).ToList();
            if (labels.Count > 0 && !string.Equals(record.Word, shownWord, StringComparison.OrdinalIgnoreCase))
            {
                _sb.Append("<p>").Append(Html(shownWord)).Append(" is the ").Append(Html(JoinAnd(labels))).Append(" of ")
                    .Append(Link("dic/" + Uri.EscapeDataString(record.Word), Html(record.Word))).Append(".</p>\n");
            }
            _sb.Append("<table>\n<tr><td>base form</td><td>").Append(Link("dic/" + Uri.EscapeDataString(record.Word), Html(record.Word))).Append("</td></tr>\n");
            foreach (var form in record.Forms)
            {
                // Each form links through cg/, to its forms view, while the base form links
                // through dic/, to its entry.
                _sb.Append("<tr><td>").Append(Html(form.Key)).Append("</td><td>")
                    .Append(Link("cg/" + Uri.EscapeDataString(form.Value), Html(form.Value))).Append("</td></tr>\n");
            }
            _sb.Append("</table>\n</div>\n");
        }

        public void Paragraph(string html)
        {
            // The html is appended without encoding, so the caller must encode any text it
            // contains.
            _sb.Append("<p>").Append(html).Append("</p>\n");
        }

        public string Finish()
        {
            // This closes body and html, so anything appended after Finish falls outside the page.
            _sb.Append("<div class=\"foot\">").Append(Link("cmd/nav/popView", "Back")).Append("</div>\n</body>\n</html>\n");
            return _sb.ToString();
        }

        public static string Link(string path, string innerHtml)
        {
            // Only path is encoded, for the attribute. innerHtml is inserted raw, so callers pass
            // text through Html first.
            return "<a href=\"" + LinkBase + Html(path) + "\">" + innerHtml + "</a>";
        }

        public static string Html(string text)
        {
            // A null text becomes an empty string instead of failing.
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// A dictionary line: [[word]] becomes a cross reference (a dic/ link); a touched word is
        /// looked up through the page's script (selectWord/).
        /// </summary>
        public static string Line(string line)
        {
            var sb = new StringBuilder();
            var at = 0;
            // The part-of-speech prefix is handled first, and at then skips it. The prefix
            // contains no '[', so no cross reference can overlap it. For "v. to [[go]] away":
            // at=3, the match at index 6 emits "to " and a dic/go link, at becomes 12, and " away"
            // follows.
            var pos = PartOfSpeech.Match(line);
            if (pos.Success)
            {
                sb.Append("<span class=\"pos\">").Append(Html(pos.Value.Trim())).Append("</span> ");
                at = pos.Length;
            }
            foreach (Match m in CrossRef.Matches(line))
            {
                sb.Append(Html(line.Substring(at, m.Index - at)));
                var target = m.Groups[1].Value;
                // The target is URI-escaped for the address and then HTML-encoded for the
                // attribute, so "a&b" becomes "a%26b".
                sb.Append("<a class=\"ref\" href=\"").Append(LinkBase).Append("dic/").Append(Html(Uri.EscapeDataString(target))).Append("\">")
                    .Append(Html(target)).Append("</a>");
                at = m.Index + m.Length;
            }
            sb.Append(Html(line.Substring(at)));
            return sb.ToString();
        }

        /// <summary>
        /// The text of a line without its markup.
        /// </summary>
        public static string Plain(string line)
        {
            // "see [[went]]" becomes "see went"; a part-of-speech prefix stays as plain text.
            return CrossRef.Replace(line, m => m.Groups[1].Value);
        }



        private static string JoinAnd(IList<string> items)
        {
            // Needs at least one item, which CgRecord ensures by calling this only when labels is
            // not empty. ["a"] gives "a", and ["a","b","c"] gives "a, b and c".
            if (items.Count == 1)
            {
                return items[0];
            }
            return string.Join(", ", items.Take(items.Count - 1)) + " and " + items[items.Count - 1];
        }
    }
}
