// Stand-in for GemBox.Document (paid licence, not to be used here): .docx reading and writing through
// DocumentFormat.OpenXml, HTML reading through HtmlAgilityPack, XHTML writing and a text-only PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GemBox.Document.Tables;
using HtmlAgilityPack;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GemBox.Document
{
    static class DocxReader
    {
        internal static void Read(DocumentModel doc, Stream stream)
        {
            var ms = new MemoryStream(); stream.CopyTo(ms); ms.Position = 0;
            doc.Source = ms.ToArray();
            using (var pkg = WordprocessingDocument.Open(ms, false))
            {
                var ids = new Dictionary<string, Style>();
                var wstyles = pkg.MainDocumentPart.StyleDefinitionsPart?.Styles?.Elements<W.Style>().ToList() ?? new List<W.Style>();
                foreach (var s in wstyles)
                {
                    var name = s.StyleName?.Val?.Value ?? s.StyleId?.Value ?? string.Empty;
                    if (Regex.IsMatch(name, "^heading [1-9]$") || name == "List Paragraph" || name == "normal") name = char.ToUpperInvariant(name[0]) + name.Substring(1);
                    ids[s.StyleId?.Value ?? name] = doc.Styles.GetOrAdd(name);
                }
                foreach (var s in wstyles)
                    if (ids.TryGetValue(s.StyleId?.Value ?? string.Empty, out var st)) st.BaseStyle = s.BasedOn?.Val?.Value != null && ids.TryGetValue(s.BasedOn.Val.Value, out var b) ? b : null;
                var section = new Section(doc);
                doc.Sections.Add(section);
                foreach (var e in Unwrap(pkg.MainDocumentPart.Document.Body.ChildElements))
                {
                    var block = Block(doc, e, ids, pkg.MainDocumentPart);
                    if (block != null) section.Blocks.Add(block);
                    // Section page setup is not read here: a paragraph that carries section
                    // properties only starts a new, empty Section, whereas GemBox reads each
                    // section's own page setup into the model.
                    if (e is W.Paragraph p && p.ParagraphProperties?.SectionProperties != null) doc.Sections.Add(section = new Section(doc));
                }
                if (section.Blocks.Count == 0 && doc.Sections.Count > 1) doc.Sections.Remove(section);
            }
        }

        static IEnumerable<OpenXmlElement> Unwrap(IEnumerable<OpenXmlElement> elements)
        {
            foreach (var e in elements)
            {
                if (IsToc(e)) yield return e;
                else if (e is W.SdtBlock || e is W.SdtRun || e is W.SdtCell || e is W.SdtRow)
                    foreach (var c in Unwrap(e.Elements().Where(x => x is W.SdtContentBlock || x is W.SdtContentRun || x is W.SdtContentCell || x is W.SdtContentRow).SelectMany(x => x.ChildElements))) yield return c;
                else if (e is W.Hyperlink || e is W.SimpleField || e is W.InsertedRun || e is W.CustomXmlRun || e is W.CustomXmlBlock)
                    foreach (var c in Unwrap(e.ChildElements)) yield return c;
                else yield return e;
            }
        }

        static bool IsToc(OpenXmlElement e) => e is W.SdtBlock sdt && sdt.SdtProperties?.GetFirstChild<W.SdtContentDocPartObject>()?.GetFirstChild<W.DocPartGallery>()?.Val?.Value == "Table of Contents";

        static Block Block(DocumentModel doc, OpenXmlElement e, Dictionary<string, Style> ids, MainDocumentPart main)
        {
            if (IsToc(e))
            {
                var toc = new TableOfEntries(doc);
                foreach (var c in Unwrap(e.GetFirstChild<W.SdtContentBlock>()?.ChildElements ?? Enumerable.Empty<OpenXmlElement>())) { var b = Block(doc, c, ids, main); if (b != null) toc.Entries.Add(b); }
                return toc;
            }
            if (e is W.Table t)
            {
                var table = new Table(doc);
                foreach (var tr in Unwrap(t.ChildElements).OfType<W.TableRow>())
                {
                    var row = new TableRow(doc);
                    table.Rows.Add(row);
                    foreach (var tc in Unwrap(tr.ChildElements).OfType<W.TableCell>())
                    {
                        var cell = new TableCell(doc) { ColumnSpan = tc.TableCellProperties?.GridSpan?.Val?.Value ?? 1 };
                        row.Cells.Add(cell);
                        foreach (var c in Unwrap(tc.ChildElements)) { var b = Block(doc, c, ids, main); if (b != null) cell.Blocks.Add(b); }
                    }
                }
                return table;
            }
            if (!(e is W.Paragraph wp)) return null;
            var p = new Paragraph(doc);
            var sid = wp.ParagraphProperties?.ParagraphStyleId?.Val?.Value;
            if (sid != null && ids.TryGetValue(sid, out var style)) p.ParagraphFormat.Style = style;
            p.ListFormat.IsList = wp.ParagraphProperties?.NumberingProperties != null;
            var names = new Dictionary<string, string>();
            foreach (var c in Unwrap(wp.ChildElements))
            {
                foreach (var d in c is W.Run ? c.Descendants<W.Drawing>() : Enumerable.Empty<W.Drawing>())
                {
                    var blip = d.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
                    var ext = d.Descendants<DW.Extent>().FirstOrDefault();
                    if (blip == null || !(main.GetPartById(blip) is ImagePart ip)) continue;
                    var data = new MemoryStream();
                    using (var st = ip.GetStream()) st.CopyTo(data);
                    p.Inlines.Add(new Picture(doc, data.ToArray(), ip.ContentType, (ext?.Cx?.Value ?? 0) / 9525.0, (ext?.Cy?.Value ?? 0) / 9525.0));
                }
                if (c is W.BookmarkStart bs) { if (bs.Name?.Value == "_GoBack") continue; names[bs.Id?.Value ?? ""] = bs.Name?.Value; p.Inlines.Add(new BookmarkStart(doc, bs.Name?.Value)); }
                else if (c is W.BookmarkEnd be && names.TryGetValue(be.Id?.Value ?? "", out var n)) p.Inlines.Add(new BookmarkEnd(doc, n));
                else if (c is W.Run r)
                {
                    // Of a run's properties only bold and italic are read, and of its children
                    // only text, tabs and breaks (plus the drawings above). GemBox keeps the run's
                    // full character formatting.
                    var cf = new CharacterFormat { Bold = r.RunProperties?.Bold != null, Italic = r.RunProperties?.Italic != null };
                    foreach (var x in r.ChildElements)
                    {
                        if (x is W.Text tx) p.Inlines.Add(new Run(doc, tx.Text) { CharacterFormat = cf.Copy() });
                        else if (x is W.TabChar) p.Inlines.Add(new SpecialCharacter(doc, SpecialCharacterType.Tab));
                        else if (x is W.Break br) p.Inlines.Add(new SpecialCharacter(doc, br.Type?.Value == W.BreakValues.Page ? SpecialCharacterType.PageBreak : SpecialCharacterType.LineBreak));
                    }
                }
            }
            return p;
        }
    }

    static class DocxWriter
    {
        internal static void Write(DocumentModel doc, Stream stream)
        {
            // A document loaded from .docx is written into a copy of that package, so its headers,
            // footers, page setup and style definitions stay; the body is written from the model.
            var ms = new MemoryStream();
            if (doc.Source != null) ms.Write(doc.Source, 0, doc.Source.Length);
            using (var pkg = doc.Source != null ? WordprocessingDocument.Open(ms, true) : WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
            {
                var main = pkg.MainDocumentPart ?? pkg.AddMainDocumentPart();
                var sectPr = main.Document?.Body?.Elements<W.SectionProperties>().LastOrDefault()?.CloneNode(true) ?? new W.SectionProperties();
                int id = 0;
                // All sections are flattened into one body under the last section's properties, so
                // the model's section breaks are not written. GemBox writes each section with its
                // own settings.
                var body = new W.Body(doc.Sections.SelectMany(s => s.Blocks).Select(b => Block(b, ref id, main)));
                body.Append(sectPr);
                main.Document = new W.Document(body);
                var part = main.StyleDefinitionsPart ?? main.AddNewPart<StyleDefinitionsPart>();
                var styles = part.Styles ?? new W.Styles();
                var have = new HashSet<string>(styles.Elements<W.Style>().Select(x => x.StyleId?.Value ?? string.Empty));
                styles.Append(doc.Styles.Where(s => !have.Contains(s.Name.Replace(" ", ""))).Select(s =>
                {
                    var st = new W.Style(new W.StyleName { Val = s.Name }) { Type = W.StyleValues.Paragraph, StyleId = s.Name.Replace(" ", "") };
                    if (s.BaseStyle != null) st.Append(new W.BasedOn { Val = s.BaseStyle.Name.Replace(" ", "") });
                    var m = Regex.Match(s.Name, "^Heading ([1-9])$");
                    if (m.Success) st.Append(new W.StyleParagraphProperties(new W.OutlineLevel { Val = int.Parse(m.Groups[1].Value) - 1 }), new W.StyleRunProperties(new W.Bold()));
                    return st;
                }));
                if (part.Styles == null) part.Styles = styles;
            }
            ms.WriteTo(stream);
        }

        internal static string Clean(string text) => new string(text.Where(c => c >= ' ' || c == '\t').ToArray());

        static W.Run Image(MainDocumentPart main, Picture pic, int id)
        {
            var ip = main.AddImagePart(pic.ContentType.Contains("png") ? ImagePartType.Png : pic.ContentType.Contains("gif") ? ImagePartType.Gif : ImagePartType.Jpeg);
            ip.FeedData(new MemoryStream(pic.Data));
            long cx = (long)(pic.Width * 9525), cy = (long)(pic.Height * 9525);
            return new W.Run(new W.Drawing(new DW.Inline(new DW.Extent { Cx = cx, Cy = cy }, new DW.DocProperties { Id = (uint)id, Name = "Picture " + id },
                new A.Graphic(new A.GraphicData(new PIC.Picture(
                    new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = (uint)id, Name = "Picture " + id }, new PIC.NonVisualPictureDrawingProperties()),
                    new PIC.BlipFill(new A.Blip { Embed = main.GetIdOfPart(ip) }, new A.Stretch(new A.FillRectangle())),
                    new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }), new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))));
        }

        static OpenXmlElement Block(Block b, ref int id, MainDocumentPart main)
        {
            if (b is Table t)
            {
                int cols = t.Rows.Count == 0 ? 1 : t.Rows.Max(r => Math.Max(1, r.Cells.Sum(c => c.ColumnSpan)));
                // Every table gets fixed single borders and equal 1440-twip grid columns, whatever
                // the model holds. GemBox writes each table's own formatting.
                var table = new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" },
                    new W.TableBorders(new W.TopBorder { Val = W.BorderValues.Single }, new W.LeftBorder { Val = W.BorderValues.Single }, new W.BottomBorder { Val = W.BorderValues.Single }, new W.RightBorder { Val = W.BorderValues.Single }, new W.InsideHorizontalBorder { Val = W.BorderValues.Single }, new W.InsideVerticalBorder { Val = W.BorderValues.Single })),
                    new W.TableGrid(Enumerable.Range(0, cols).Select(i => new W.GridColumn { Width = "1440" })));
                foreach (var r in t.Rows)
                {
                    var tr = new W.TableRow();
                    foreach (var c in r.Cells)
                    {
                        var tc = new W.TableCell(new W.TableCellProperties(new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }) { GridSpan = c.ColumnSpan > 1 ? new W.GridSpan { Val = c.ColumnSpan } : null });
                        foreach (var cb in c.Blocks) tc.Append(Block(cb, ref id, main));
                        if (!(tc.LastChild is W.Paragraph)) tc.Append(new W.Paragraph());
                        tr.Append(tc);
                    }
                    table.Append(tr);
                }
                return table;
            }
            if (b is TableOfEntries toc)
            {
                var content = new W.SdtContentBlock();
                foreach (var e in toc.Entries) content.Append(Block(e, ref id, main));
                return new W.SdtBlock(new W.SdtProperties(new W.SdtContentDocPartObject(new W.DocPartGallery { Val = "Table of Contents" }, new W.DocPartUnique())), content);
            }
            var p = (Paragraph)b;
            var wp = new W.Paragraph(new W.ParagraphProperties { ParagraphStyleId = new W.ParagraphStyleId { Val = p.ParagraphFormat.Style.Name.Replace(" ", "") } });
            var open = new Dictionary<string, int>();
            foreach (var i in p.Inlines)
            {
                if (i is Run r)
                {
                    var rp = new W.RunProperties { Bold = r.CharacterFormat.Bold ? new W.Bold() : null, Italic = r.CharacterFormat.Italic ? new W.Italic() : null };
                    wp.Append(new W.Run(rp, new W.Text(Clean(r.Text)) { Space = SpaceProcessingModeValues.Preserve }));
                }
                else if (i is SpecialCharacter sc) wp.Append(new W.Run(sc.CharacterType == SpecialCharacterType.Tab ? new W.TabChar() : sc.CharacterType == SpecialCharacterType.PageBreak ? new W.Break { Type = W.BreakValues.Page } : new W.Break()));
                else if (i is Picture pic) wp.Append(Image(main, pic, ++id));
                else if (i is BookmarkStart bs) { open[bs.Name] = ++id; wp.Append(new W.BookmarkStart { Name = bs.Name, Id = id.ToString() }); }
                else if (i is BookmarkEnd be && open.TryGetValue(be.Name, out var bid)) wp.Append(new W.BookmarkEnd { Id = bid.ToString() });
            }
            return wp;
        }
    }

    /// <summary>HTML into paragraphs, runs, line breaks, anchors and tables; headings take the Heading styles.</summary>
    static class HtmlReader
    {
        internal static List<Block> Read(DocumentModel doc, string html)
        {
            var h = new HtmlDocument();
            h.LoadHtml(html);
            var blocks = new List<Block>();
            Blocks(doc, h.DocumentNode, blocks, new CharacterFormat());
            return blocks;
        }

        static Paragraph Current(DocumentModel doc, List<Block> blocks, ref Paragraph p)
        {
            if (p == null) blocks.Add(p = new Paragraph(doc));
            return p;
        }

        static void Blocks(DocumentModel doc, HtmlNode node, List<Block> blocks, CharacterFormat cf)
        {
            Paragraph p = null;
            Walk(doc, node, blocks, cf, ref p);
        }

        static void Walk(DocumentModel doc, HtmlNode node, List<Block> blocks, CharacterFormat cf, ref Paragraph p)
        {
            foreach (var n in node.ChildNodes)
            {
                var name = n.Name.ToLowerInvariant();
                if (n.NodeType == HtmlNodeType.Text)
                {
                    var text = Regex.Replace(HtmlEntity.DeEntitize(n.InnerText), "[ \\t\\r\\n]+", " ");
                    if (text.Trim().Length > 0 || p != null) Current(doc, blocks, ref p).Inlines.Add(new Run(doc, text) { CharacterFormat = cf.Copy() });
                }
                else if (n.NodeType != HtmlNodeType.Element || name == "head" || name == "script" || name == "style") continue;
                else if (name == "br") Current(doc, blocks, ref p).Inlines.Add(new SpecialCharacter(doc, SpecialCharacterType.LineBreak));
                else if (name == "img")
                {
                    var m = Regex.Match(n.GetAttributeValue("src", string.Empty), "^data:([^;,]*);base64,(.*)$", RegexOptions.Singleline);
                    if (!m.Success) continue;
                    try { Current(doc, blocks, ref p).Inlines.Add(new Picture(doc, Convert.FromBase64String(m.Groups[2].Value), m.Groups[1].Value, n.GetAttributeValue("width", 100), n.GetAttributeValue("height", 100))); }
                    catch (FormatException) { }
                }
                else if (name == "table")
                {
                    var table = new Table(doc);
                    foreach (var tr in n.Descendants("tr").Where(r => r.Ancestors("table").First() == n))
                    {
                        var row = new TableRow(doc);
                        table.Rows.Add(row);
                        foreach (var td in tr.Descendants().Where(c => (c.Name == "td" || c.Name == "th") && c.Ancestors("tr").First() == tr))
                        {
                            var cell = new TableCell(doc) { ColumnSpan = Math.Max(1, td.GetAttributeValue("colspan", 1)) };
                            var inner = new List<Block>();
                            Blocks(doc, td, inner, new CharacterFormat { Bold = td.Name == "th" });
                            cell.Blocks.AddRange(inner.Count == 0 ? new List<Block> { new Paragraph(doc) } : inner);
                            row.Cells.Add(cell);
                        }
                    }
                    blocks.Add(table); p = null;
                    // What a loose page leaves in the table outside its rows (as the parser keeps it) follows the table.
                    var stray = HtmlNode.CreateNode("<div></div>");
                    foreach (var c in n.ChildNodes.Where(x => x.NodeType == HtmlNodeType.Element && !Regex.IsMatch(x.Name, "^(tr|tbody|thead|tfoot|caption|colgroup|col)$"))) stray.AppendChild(c.Clone());
                    Walk(doc, stray, blocks, cf, ref p);
                    p = null;
                }
                else if (Regex.IsMatch(name, "^(p|div|h[1-6]|li|pre|blockquote|ul|ol)$"))
                {
                    p = null;
                    int before = blocks.Count;
                    Walk(doc, n, blocks, cf, ref p);
                    foreach (var np in blocks.Skip(before).OfType<Paragraph>())
                    {
                        if (name[0] == 'h') np.ParagraphFormat.Style = doc.Styles.GetOrAdd("Heading " + name[1]);
                        if (name == "li") { np.ParagraphFormat.Style = doc.Styles.GetOrAdd(StyleTemplateType.ListParagraph); np.ListFormat.IsList = true; }
                    }
                    p = null;
                }
                else
                {
                    // Only b, strong, i and em change the character format here. Style attributes
                    // and CSS, which GemBox applies when it loads HTML, are ignored.
                    var f = cf.Copy();
                    if (name == "b" || name == "strong") f.Bold = true;
                    if (name == "i" || name == "em") f.Italic = true;
                    var anchor = name == "a" ? n.GetAttributeValue("name", null) ?? n.GetAttributeValue("id", null) : null;
                    if (anchor != null) Current(doc, blocks, ref p).Inlines.Add(new BookmarkStart(doc, anchor));
                    Walk(doc, n, blocks, f, ref p);
                    if (anchor != null) Current(doc, blocks, ref p).Inlines.Add(new BookmarkEnd(doc, anchor));
                }
            }
        }
    }

    /// <summary>Well-formed XHTML: headings as h1-h6, bookmarks as named anchors around their content.</summary>
    static class HtmlWriter
    {
        internal static string Write(DocumentModel doc)
        {
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\" /></head><body>");
            foreach (var s in doc.Sections) foreach (var b in s.Blocks) Block(b, sb);
            return sb.Append("</body></html>").ToString();
        }

        static void Block(Block b, StringBuilder sb)
        {
            if (b is Table t)
            {
                sb.Append("<table>");
                foreach (var r in t.Rows)
                {
                    sb.Append("<tr>");
                    foreach (var c in r.Cells)
                    {
                        sb.Append(c.ColumnSpan > 1 ? "<td colspan=\"" + c.ColumnSpan + "\">" : "<td>");
                        foreach (var cb in c.Blocks) Block(cb, sb);
                        sb.Append("</td>");
                    }
                    sb.Append("</tr>");
                }
                sb.Append("</table>");
                return;
            }
            if (b is TableOfEntries toc) { foreach (var e in toc.Entries) Block(e, sb); return; }
            var p = (Paragraph)b;
            var m = Regex.Match(p.ParagraphFormat.Style.Name, "^Heading ([1-6])$");
            var tag = m.Success ? "h" + m.Groups[1].Value : "p";
            sb.Append('<').Append(tag).Append('>');
            var open = new List<string>();
            var inlines = p.Inlines.ToList();
            for (int i = 0; i < inlines.Count; i++)
            {
                var x = inlines[i];
                // Character formatting is written only as b and i tags. GemBox's HTML output also
                // carries the formatting as CSS.
                if (x is Run r) sb.Append(r.CharacterFormat.Bold ? "<b>" : "").Append(r.CharacterFormat.Italic ? "<i>" : "").Append(SecurityElement.Escape(DocxWriter.Clean(r.Text))).Append(r.CharacterFormat.Italic ? "</i>" : "").Append(r.CharacterFormat.Bold ? "</b>" : "");
                else if (x is SpecialCharacter sc) sb.Append(sc.CharacterType == SpecialCharacterType.Tab ? "\t" : "<br />");
                else if (x is Picture pic) sb.Append("<img src=\"data:").Append(pic.ContentType).Append(";base64,").Append(Convert.ToBase64String(pic.Data)).Append("\" width=\"").Append((int)pic.Width).Append("\" height=\"").Append((int)pic.Height).Append("\" />");
                else if (x is BookmarkStart bs)
                {
                    bool closes = inlines.Skip(i + 1).OfType<BookmarkEnd>().Any(e => e.Name == bs.Name);
                    sb.Append("<a name=\"").Append(SecurityElement.Escape(bs.Name)).Append(closes ? "\">" : "\"></a>");
                    if (closes) open.Add(bs.Name);
                }
                else if (x is BookmarkEnd be && open.Contains(be.Name))
                    while (open.Count > 0) { var last = open[open.Count - 1]; open.RemoveAt(open.Count - 1); sb.Append("</a>"); if (last == be.Name) break; }
            }
            foreach (var o in open) sb.Append("</a>");
            sb.Append("</").Append(tag).Append('>');
        }
    }

    /// <summary>Plain stand-in for the PDF renderer: writes the document's text, one line per paragraph.</summary>
    static class PdfWriter
    {
        internal static void Write(DocumentModel doc, Stream stream)
        {
            // Only the first 50 lines of plain text are written, on a single Letter-size page in
            // Helvetica, and every character from code 127 up becomes '?'. GemBox lays out the
            // whole document, with its formatting, images and pages.
            var lines = doc.Content.ToString().Replace("\r\n", "\n").Replace('\v', '\n').Split('\n');
            var text = new StringBuilder("BT /F1 10 Tf 50 760 Td 14 TL");
            foreach (var l in lines.Take(50)) text.Append(" (").Append(new string(l.Select(c => c < 127 ? c : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
            text.Append(" ET");
            var objs = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>", "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++) { offsets.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 6\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF");
            var bytes = Encoding.ASCII.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
