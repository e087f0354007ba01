// Stand-in for the HtmlToOpenXml package (not served here): a small HTML to Word converter on
// DocumentFormat.OpenXml. Block elements (p, div, h1-h6, li, pre, blockquote, tr) and br start new
// paragraphs; b/strong, i/em and u make bold, italic and underlined runs; headings are bold and
// larger; list items get a bullet or their number; text is HTML-decoded and its white space
// collapsed (kept inside pre). Other tags (images, links, tables' cells) keep only their text.
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace HtmlToOpenXml
{
    public class HtmlConverter
    {
        private static readonly Regex token_ = new(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Singleline);
        private static readonly Regex space_ = new(@"[ \t\r\n\f]+");
        private static readonly HashSet<string> blocks_ = new()
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "pre", "blockquote", "tr", "ul", "ol", "table",
        };

        private readonly List<OpenXmlCompositeElement> paragraphs_ = new();
        private readonly Stack<int> lists_ = new();
        private Paragraph paragraph_;
        private int bold_;
        private int italic_;
        private int underline_;
        private int pre_;
        private int heading_;

        /// <summary>
        /// Ignores mainPart, unlike the HtmlToOpenXml converter, which keeps the part so it can add
        /// images, hyperlink relationships and numbering definitions to it.
        /// </summary>
        public HtmlConverter(MainDocumentPart mainPart)
        {
        }

        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            paragraphs_.Clear();
            lists_.Clear();
            paragraph_ = null;
            bold_ = italic_ = underline_ = pre_ = heading_ = 0;
            foreach (Match match in token_.Matches(html ?? ""))
            {
                if (match.Groups[2].Success)
                {
                    OnTag(match.Groups[2].Value.ToLowerInvariant(), match.Groups[1].Value == "/");
                }
                else if (!match.Value.StartsWith("<!--"))
                {
                    OnText(WebUtility.HtmlDecode(match.Value));
                }
            }
            EndParagraph();
            return new List<OpenXmlCompositeElement>(paragraphs_);
        }

        private void OnTag(string tag, bool closing)
        {
            int delta = closing ? -1 : 1;
            switch (tag)
            {
                case "b":
                case "strong":
                    bold_ = Math.Max(0, bold_ + delta);
                    return;
                case "i":
                case "em":
                    italic_ = Math.Max(0, italic_ + delta);
                    return;
                case "u":
                    underline_ = Math.Max(0, underline_ + delta);
                    return;
                case "br":
                    EndParagraph();
                    paragraph_ = new Paragraph();
                    return;
            }
            if (!blocks_.Contains(tag))
            {
                return;
            }
            EndParagraph();
            if (tag == "pre")
            {
                pre_ = Math.Max(0, pre_ + delta);
            }
            else if (tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1]))
            {
                // Headings get direct bold and size here, not the Heading styles the library
                // applies; h1 gives 52 - 4 * 1 = 48 half-points, which is 24 pt.
                heading_ = closing ? 0 : tag[1] - '0';
            }
            else if (tag == "ul" || tag == "ol")
            {
                if (closing && lists_.Count > 0)
                {
                    lists_.Pop();
                }
                else if (!closing)
                {
                    lists_.Push(tag == "ol" ? 1 : 0);
                }
            }
            else if (tag == "li" && !closing)
            {
                string marker = "\u2022 ";
                if (lists_.Count > 0 && lists_.Peek() > 0)
                {
                    int number = lists_.Pop();
                    lists_.Push(number + 1);
                    marker = $"{number}. ";
                }
                // Markers are literal text indented by four spaces per nesting level, where the
                // library uses Word numbering definitions; a second-level item starts with four
                // spaces.
                AddRun(new string(' ', 4 * Math.Max(0, lists_.Count - 1)) + marker);
            }
        }

        private void OnText(string text)
        {
            if (pre_ > 0)
            {
                string[] lines = text.Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        EndParagraph();
                        paragraph_ = new Paragraph();
                    }
                    AddRun(lines[i]);
                }
                return;
            }
            text = space_.Replace(text, " ");
            string before = paragraph_?.Descendants<Text>().LastOrDefault()?.Text ?? " ";
            if (before.EndsWith(' '))
            {
                text = text.TrimStart(' ');
            }
            AddRun(text);
        }

        private void AddRun(string text)
        {
            if (text.Length == 0)
            {
                return;
            }
            paragraph_ ??= new Paragraph();
            var properties = new RunProperties(); // children in the schema's order: b, i, sz, u
            if (bold_ > 0 || heading_ > 0)
            {
                properties.Append(new Bold());
            }
            if (italic_ > 0)
            {
                properties.Append(new Italic());
            }
            if (heading_ > 0)
            {
                properties.Append(new FontSize { Val = (52 - 4 * heading_).ToString() });
            }
            if (underline_ > 0)
            {
                properties.Append(new Underline { Val = UnderlineValues.Single });
            }
            var run = new Run();
            if (properties.HasChildren)
            {
                run.Append(properties);
            }
            run.Append(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
            paragraph_.Append(run);
        }

        private void EndParagraph()
        {
            if (paragraph_ != null && paragraph_.HasChildren)
            {
                paragraphs_.Add(paragraph_);
            }
            paragraph_ = null;
        }
    }
}
