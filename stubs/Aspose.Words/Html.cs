// Stand-in for Aspose.Words (paid licence, not to be used here): HTML import (InsertHtml and HTML loading)
// through HtmlAgilityPack into paragraphs, runs, lists, tables, hyperlinks and images; and a plain HTML writer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Aspose.Words.Tables;
using HtmlAgilityPack;

namespace Aspose.Words
{
    class HtmlReader
    {
        readonly DocumentBuilder b;
        readonly Stack<(string style, List list, int level)> blocks = new Stack<(string, List, int)>();
        bool pendingBreak;

        HtmlReader(DocumentBuilder b) { this.b = b; }

        internal static string Decode(byte[] bytes, Encoding encoding)
        {
            if (encoding == null)
            {
                if (bytes.Length > 3 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0) encoding = new UTF32Encoding(false, false);
                else if (bytes.Length > 1 && bytes[1] == 0) encoding = Encoding.Unicode;
                else encoding = Encoding.UTF8;
            }
            using (var r = new StreamReader(new MemoryStream(bytes), encoding, true)) return r.ReadToEnd();
        }

        internal static void Insert(DocumentBuilder builder, string html, bool useBuilderFormatting)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var keep = builder.Font;
            var reader = new HtmlReader(builder);
            reader.Children(doc.DocumentNode, useBuilderFormatting ? keep.Copy() : new Font());
            builder.SwapFont(keep);
        }

        void Flush()
        {
            if (pendingBreak && b.CurrentParagraph.HasChildNodes) b.InsertParagraph();
            pendingBreak = false;
            if (blocks.Count == 0 || b.CurrentParagraph.HasChildNodes) return;
            var ctx = blocks.Peek();
            b.ParagraphFormat.StyleName = ctx.style;
            b.ListFormat.List = ctx.list;
            b.ListFormat.ListLevelNumber = ctx.level;
        }

        void Children(HtmlNode n, Font f) { foreach (var c in n.ChildNodes) Node(c, f); }

        void Block(HtmlNode n, Font f, string style, List list = null, int level = 0)
        {
            pendingBreak = true;
            blocks.Push((style, list, level));
            Flush();
            Children(n, f);
            blocks.Pop();
            pendingBreak = true;
        }

        void Node(HtmlNode n, Font font)
        {
            if (n.NodeType == HtmlNodeType.Text)
            {
                var text = Regex.Replace(HtmlEntity.DeEntitize(n.InnerText), "[ \\t\\r\\n]+", " ");
                if (text.Trim().Length == 0 && !b.CurrentParagraph.HasChildNodes) return;
                Flush();
                b.SwapFont(font.Copy());
                b.Write(text);
                return;
            }
            if (n.NodeType != HtmlNodeType.Element && n.NodeType != HtmlNodeType.Document) return;
            var f = Style(n, font.Copy());
            var name = n.Name.ToLowerInvariant();
            switch (name)
            {
                // Style elements are skipped here, so only inline style attributes affect
                // formatting; Aspose.Words also applies CSS rules from style sheets in the HTML.
                case "head": case "script": case "style": case "title": case "meta": return;
                case "b": case "strong": f.Bold = true; break;
                case "i": case "em": f.Italic = true; break;
                case "u": case "ins": f.Underline = Underline.Single; break;
                case "s": case "strike": case "del": f.StrikeThrough = true; break;
                case "br": Flush(); b.SwapFont(f); b.InsertBreak(BreakType.LineBreak); return;
                case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": Block(n, f, "Heading " + name[1]); return;
                case "p": case "div": case "pre": case "blockquote": case "center":
                    Block(n, f, blocks.Count > 0 ? blocks.Peek().style : "Normal", blocks.Count > 0 ? blocks.Peek().list : null, blocks.Count > 0 ? blocks.Peek().level : 0); return;
                case "ul": case "ol":
                    var list = b.Document.Lists.Add(name == "ol" ? ListTemplate.NumberDefault : ListTemplate.BulletDefault);
                    int level = blocks.Count(x => x.list != null);
                    foreach (var li in n.ChildNodes) if (li.Name == "li") Block(li, f, "List Paragraph", list, Math.Min(level, 8)); else Node(li, f);
                    return;
                case "li": Block(n, f, "List Paragraph"); return;
                case "table": Table(n, f); return;
                case "img": Image(n); return;
                case "a":
                    var href = n.GetAttributeValue("href", null);
                    var anchor = n.GetAttributeValue("name", null);
                    Flush();
                    if (anchor != null) b.StartBookmark(anchor);
                    if (href != null) { b.SwapFont(f); b.InsertHyperlink(HtmlEntity.DeEntitize(n.InnerText), href.StartsWith("#") ? href.Substring(1) : href, href.StartsWith("#")); }
                    else Children(n, f);
                    if (anchor != null) b.EndBookmark(anchor);
                    return;
            }
            Children(n, f);
        }

        void Table(HtmlNode n, Font f)
        {
            pendingBreak = true; Flush(); pendingBreak = false;
            var rows = n.Descendants("tr").Where(r => r.Ancestors("table").FirstOrDefault() == n).ToList();
            if (rows.Count == 0) return;
            var table = b.StartTable();
            foreach (var tr in rows)
            {
                foreach (var td in tr.ChildNodes.Where(c => c.Name == "td" || c.Name == "th"))
                {
                    int span = Math.Max(1, td.GetAttributeValue("colspan", 1));
                    b.InsertCell();
                    b.CellFormat.ClearFormatting();
                    var bg = Css(td, "background-color") ?? td.GetAttributeValue("bgcolor", null);
                    b.CellFormat.Shading.BackgroundPatternColor = ColorOf(bg);
                    b.CellFormat.HorizontalMerge = span > 1 ? CellMerge.First : CellMerge.None;
                    b.ParagraphFormat.ClearFormatting();
                    blocks.Push(("Normal", null, 0));
                    var cf = f.Copy(); if (td.Name == "th") cf.Bold = true;
                    Children(td, Style(td, cf));
                    blocks.Pop();
                    pendingBreak = false;
                    for (int i = 1; i < span; i++) { b.InsertCell(); b.CellFormat.HorizontalMerge = CellMerge.Previous; }
                }
                b.EndRow();
            }
            b.CellFormat.ClearFormatting();
            if (n.GetAttributeValue("border", "0") == "0" && !(Css(n, "border") ?? "").Contains("solid")) table.ClearBorders();
            b.EndTable();
        }

        void Image(HtmlNode n)
        {
            var src = n.GetAttributeValue("src", string.Empty);
            byte[] bytes = null;
            try
            {
                // Only base64 data URIs and existing local file paths give image bytes in this
                // stub, and any other source, such as a web address, is silently skipped;
                // Aspose.Words also loads images by URL.
                var m = Regex.Match(src, "^data:[^;,]*;base64,(.*)$", RegexOptions.Singleline);
                if (m.Success) bytes = Convert.FromBase64String(m.Groups[1].Value);
                else if (File.Exists(src)) bytes = File.ReadAllBytes(src);
            }
            catch (FormatException) { }
            if (bytes == null) return;
            Flush();
            var shape = b.InsertImage(bytes);
            shape.AlternativeText = n.GetAttributeValue("alt", string.Empty);
            double w = n.GetAttributeValue("width", 0), h = n.GetAttributeValue("height", 0);
            if (w > 0) shape.Width = w * 0.75;
            if (h > 0) shape.Height = h * 0.75;
        }

        static string Css(HtmlNode n, string prop)
        {
            var m = Regex.Match(n.GetAttributeValue("style", string.Empty), "(?:^|;)\\s*" + prop + "\\s*:\\s*([^;]+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        static Color ColorOf(string css)
        {
            if (string.IsNullOrEmpty(css)) return Color.Empty;
            var m = Regex.Match(css, "rgb\\(\\s*(\\d+)\\s*,\\s*(\\d+)\\s*,\\s*(\\d+)");
            if (m.Success) return Color.FromArgb(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
            try { return ColorTranslator.FromHtml(css); } catch (Exception) { return Color.Empty; }
        }

        static Font Style(HtmlNode n, Font f)
        {
            var color = Css(n, "color") ?? (n.Name == "font" ? n.GetAttributeValue("color", null) : null);
            if (color != null) f.Color = ColorOf(color);
            var bg = Css(n, "background-color");
            if (bg != null && n.Name != "td" && n.Name != "th") f.HighlightColor = ColorOf(bg);
            var weight = Css(n, "font-weight");
            if (weight != null) f.Bold = weight == "bold" || weight == "bolder" || (int.TryParse(weight, out var w) && w >= 600);
            if (Css(n, "font-style") == "italic") f.Italic = true;
            var deco = Css(n, "text-decoration") ?? string.Empty;
            if (deco.Contains("underline")) f.Underline = Underline.Single;
            if (deco.Contains("line-through")) f.StrikeThrough = true;
            var family = Css(n, "font-family");
            if (family != null) f.Name = family.Split(',')[0].Trim('\'', '"', ' ');
            var size = Regex.Match(Css(n, "font-size") ?? string.Empty, "^([\\d.]+)(pt|px)");
            if (size.Success) f.Size = double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) * (size.Groups[2].Value == "px" ? 0.75 : 1);
            return f;
        }
    }

    /// <summary>Plain HTML writer (no renderer): headings, paragraphs, runs, tables, links and images.</summary>
    static class HtmlWriter
    {
        internal static string Write(Document doc)
        {
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\" /></head><body>");
            // Only section bodies are written here; Aspose.Words by default also writes the
            // headers and footers of each section.
            foreach (var s in doc.Sections) Story(s.Body, sb);
            return sb.Append("</body></html>").ToString();
        }

        static void Story(CompositeNode story, StringBuilder sb)
        {
            foreach (var n in story.Children)
            {
                if (n is Paragraph p)
                {
                    var id = p.ParagraphFormat.StyleIdentifier;
                    // List paragraphs become plain p elements with no bullets or numbers here,
                    // while Aspose.Words writes list labels for them.
                    var tag = id >= StyleIdentifier.Heading1 && id <= StyleIdentifier.Heading6 ? "h" + (int)id : "p";
                    sb.Append('<').Append(tag).Append('>');
                    foreach (var i in p.Children) Inline(i, sb);
                    sb.Append("</").Append(tag).Append('>');
                }
                else if (n is Table t)
                {
                    sb.Append("<table border=\"1\">");
                    foreach (var r in t.Rows)
                    {
                        sb.Append("<tr>");
                        foreach (var c in r.Cells.Where(c => c.CellFormat.HorizontalMerge != CellMerge.Previous))
                        {
                            int span = 1 + r.Cells.Skip(r.Cells.ToList().IndexOf(c) + 1).TakeWhile(x => x.CellFormat.HorizontalMerge == CellMerge.Previous).Count();
                            sb.Append(span > 1 ? "<td colspan=\"" + span + "\">" : "<td>");
                            Story(c, sb);
                            sb.Append("</td>");
                        }
                        sb.Append("</tr>");
                    }
                    sb.Append("</table>");
                }
            }
        }

        static void Inline(Node n, StringBuilder sb)
        {
            var text = new string(WebUtility.HtmlEncode(n.GetText()).Replace("\v", "<br />").Where(c => c >= ' ').ToArray());
            // Runs keep only bold and italic in this writer; Aspose.Words also writes other
            // character formatting, such as font name, size, color and underline, as CSS.
            if (n is Run r)
                sb.Append(r.Font.Bold ? "<b>" : "").Append(r.Font.Italic ? "<i>" : "").Append(text).Append(r.Font.Italic ? "</i>" : "").Append(r.Font.Bold ? "</b>" : "");
            else if (n is FieldStart fs && fs.Field is FieldHyperlink h)
                sb.Append("<a href=\"").Append(WebUtility.HtmlEncode(h.Address ?? "#" + h.SubAddress)).Append("\">").Append(text).Append("</a>");
            else if (n is FieldStart) sb.Append(text);
            else if (n is BookmarkStart bs) sb.Append("<a name=\"").Append(WebUtility.HtmlEncode(bs.Name)).Append("\"></a>");
            else if (n is Shape s && s.ImageBytes != null)
                sb.Append("<img src=\"data:image/png;base64,").Append(Convert.ToBase64String(s.ImageBytes)).Append("\" width=\"").Append((int)(s.Width / 0.75)).Append("\" height=\"").Append((int)(s.Height / 0.75)).Append("\" alt=\"").Append(WebUtility.HtmlEncode(s.AlternativeText)).Append("\" />");
        }
    }
}
