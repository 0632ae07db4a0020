// Stand-in for Aspose.Words (paid licence, not to be used here): reads and writes the node tree as .docx
// through DocumentFormat.OpenXml (sections, headers/footers, paragraphs, runs, tables with merged cells,
// borders, shading, fields, hyperlinks, bookmarks, images, styles, lists and document properties).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using CP = DocumentFormat.OpenXml.CustomProperties;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using VT = DocumentFormat.OpenXml.VariantTypes;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    class DocxWriter
    {
        MainDocumentPart main;
        OpenXmlPart part;
        readonly Dictionary<string, int> bookmarks = new Dictionary<string, int>();
        readonly List<List> lists = new List<List>();
        uint drawingId;

        static string Twips(double points) => ((int)Math.Round(points * 20)).ToString(CultureInfo.InvariantCulture);
        static string Hex(Color c) => c.IsEmpty ? "auto" : (c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"));
        readonly Dictionary<string, string> styleIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string StyleId(string name) => styleIds.TryGetValue(name, out var id) ? id : name.Replace(" ", string.Empty);

        internal static void Write(Document doc, Stream stream)
        {
            var ms = new MemoryStream();
            using (var pkg = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
                new DocxWriter().Write(doc, pkg);
            ms.WriteTo(stream);
        }

        void Write(Document doc, WordprocessingDocument pkg)
        {
            main = pkg.AddMainDocumentPart();
            part = main;
            if (doc.SourceStyles != null)
                foreach (var st in new W.Styles(doc.SourceStyles).Elements<W.Style>().Where(x => x.StyleName?.Val != null && x.StyleId != null))
                    styleIds[DocxReader.NameOf(st.StyleName.Val.Value)] = st.StyleId.Value;
            var body = new W.Body();
            var sections = doc.Sections.ToList();
            for (int i = 0; i < sections.Count; i++)
            {
                part = main;
                foreach (var n in sections[i].Body.Children) body.Append(Block(n));
                var sectPr = SectPr(sections[i]);
                if (i == sections.Count - 1) body.Append(sectPr);
                else body.Append(new W.Paragraph(new W.ParagraphProperties(sectPr)));
            }
            main.Document = new W.Document(body);
            var names = doc.Styles.Select(s => s.Name).Concat(doc.All<Paragraph>().Select(p => p.ParagraphFormat.EffectiveStyleName)).Distinct(StringComparer.OrdinalIgnoreCase);
            var styles = doc.SourceStyles != null ? new W.Styles(doc.SourceStyles) : new W.Styles();
            foreach (var n in names.Where(n => !styleIds.ContainsKey(n))) styles.Append(Style(n));
            main.AddNewPart<StyleDefinitionsPart>().Styles = styles;
            if (lists.Count > 0) main.AddNewPart<NumberingDefinitionsPart>().Numbering = Numbering();
            Properties(doc, pkg);
        }

        /// <summary>
        /// Each style name not found in the loaded styles part gets a generated paragraph style,
        /// even when it is a character or table style. Heading N and Title are bold with KeepNext:
        /// Heading 2 gets 36 − 4 = 32 half-points (16 pt) and Title 56 (28 pt). Other styles only
        /// inherit Normal. Aspose.Words writes each style's own type and formatting.
        /// </summary>
        W.Style Style(string name)
        {
            var id = StyleId(name);
            var s = new W.Style(new W.StyleName { Val = name }) { Type = W.StyleValues.Paragraph, StyleId = id, Default = id == "Normal" ? OnOffValue.FromBoolean(true) : null };
            if (id == "Normal") return s;
            s.Append(new W.BasedOn { Val = "Normal" }, new W.NextParagraphStyle { Val = "Normal" });
            var level = id.StartsWith("Heading") && int.TryParse(id.Substring(7), out var l) ? l : 0;
            if (level > 0 || id == "Title")
            {
                s.Append(new W.StyleParagraphProperties(new W.KeepNext(), new W.SpacingBetweenLines { Before = "240", After = "60" }, new W.OutlineLevel { Val = Math.Max(level - 1, 0) }));
                s.Append(new W.StyleRunProperties(new W.Bold(), new W.FontSize { Val = (level == 0 ? 56 : Math.Max(22, 36 - 2 * level)).ToString() }));
            }
            return s;
        }

        W.Numbering Numbering()
        {
            var numbering = new W.Numbering();
            // Every level starts at 1, and any number style other than bullet or none is written
            // as decimal. Aspose.Words keeps each level's start value and styles such as roman
            // numerals or letters.
            foreach (var l in lists)
                numbering.Append(new W.AbstractNum(l.ListLevels.Select((lv, i) => new W.Level(
                    new W.StartNumberingValue { Val = 1 },
                    new W.NumberingFormat { Val = lv.NumberStyle == NumberStyle.Bullet ? W.NumberFormatValues.Bullet : lv.NumberStyle == NumberStyle.None ? W.NumberFormatValues.None : W.NumberFormatValues.Decimal },
                    new W.LevelSuffix { Val = lv.TrailingCharacter == ListTrailingCharacter.Space ? W.LevelSuffixValues.Space : lv.TrailingCharacter == ListTrailingCharacter.Nothing ? W.LevelSuffixValues.Nothing : W.LevelSuffixValues.Tab },
                    new W.LevelText { Val = lv.NumberStyle == NumberStyle.None ? string.Empty : string.Concat(lv.NumberFormat.Select(c => c < 9 ? "%" + (c + 1) : c.ToString())) },
                    new W.LevelJustification { Val = lv.Alignment == ListLevelAlignment.Center ? W.LevelJustificationValues.Center : lv.Alignment == ListLevelAlignment.Right ? W.LevelJustificationValues.Right : W.LevelJustificationValues.Left },
                    new W.PreviousParagraphProperties(new W.Indentation { Left = Twips(lv.TextPosition), Hanging = Twips(Math.Max(0, lv.TextPosition - lv.NumberPosition)) }),
                    RunProps(lv.Font)) { LevelIndex = i })) { AbstractNumberId = lists.IndexOf(l) + 1 });
            foreach (var l in lists) numbering.Append(new W.NumberingInstance(new W.AbstractNumId { Val = lists.IndexOf(l) + 1 }) { NumberID = lists.IndexOf(l) + 1 });
            return numbering;
        }

        static void Properties(Document doc, WordprocessingDocument pkg)
        {
            var b = doc.BuiltInDocumentProperties;
            var pp = pkg.PackageProperties;
            string V(string n) => (string)b[n].Value;
            // Company and Manager are held but neither written nor read, and no other built-in
            // property, such as created time, is kept. Aspose.Words saves them.
            pp.Title = V("Title"); pp.Subject = V("Subject"); pp.Creator = V("Author"); pp.Keywords = V("Keywords"); pp.Description = V("Comments"); pp.Category = V("Category");
            if (doc.CustomDocumentProperties.Count == 0) return;
            var props = new CP.Properties();
            int pid = 2;
            foreach (var p in doc.CustomDocumentProperties)
            {
                OpenXmlElement v = p.Value is bool bo ? new VT.VTBool(bo ? "true" : "false") : p.Value is int n ? new VT.VTInt32(n.ToString(CultureInfo.InvariantCulture))
                    : p.Value is double d ? new VT.VTDouble(d.ToString(CultureInfo.InvariantCulture)) : p.Value is DateTime dt ? new VT.VTFileTime(dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    : new VT.VTLPWSTR(p.ToString());
                props.Append(new CP.CustomDocumentProperty(v) { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = pid++, Name = p.Name });
            }
            pkg.AddCustomFilePropertiesPart().Properties = props;
        }

        W.SectionProperties SectPr(Section s)
        {
            var sp = new W.SectionProperties();
            foreach (var hf in s.HeadersFooters)
            {
                var type = hf.HeaderFooterType == HeaderFooterType.HeaderFirst || hf.HeaderFooterType == HeaderFooterType.FooterFirst ? W.HeaderFooterValues.First
                    : hf.HeaderFooterType == HeaderFooterType.HeaderEven || hf.HeaderFooterType == HeaderFooterType.FooterEven ? W.HeaderFooterValues.Even : W.HeaderFooterValues.Default;
                if (hf.IsHeader)
                {
                    var hp = main.AddNewPart<HeaderPart>(); part = hp;
                    hp.Header = new W.Header(Blocks(hf));
                    sp.Append(new W.HeaderReference { Type = type, Id = main.GetIdOfPart(hp) });
                }
                else
                {
                    var fp = main.AddNewPart<FooterPart>(); part = fp;
                    fp.Footer = new W.Footer(Blocks(hf));
                    sp.Append(new W.FooterReference { Type = type, Id = main.GetIdOfPart(fp) });
                }
            }
            part = main;
            var ps = s.PageSetup;
            // Only the section start, page size, margins and header and footer distances are
            // written; orientation, columns and the rest of the page setup are not, unlike
            // Aspose.Words.
            sp.Append(new W.SectionType { Val = ps.SectionStart == SectionStart.Continuous ? W.SectionMarkValues.Continuous : W.SectionMarkValues.NextPage });
            sp.Append(new W.PageSize { Width = (uint)Math.Round(ps.PageWidth * 20), Height = (uint)Math.Round(ps.PageHeight * 20) });
            sp.Append(new W.PageMargin { Left = (uint)Math.Round(ps.LeftMargin * 20), Right = (uint)Math.Round(ps.RightMargin * 20), Top = (int)Math.Round(ps.TopMargin * 20), Bottom = (int)Math.Round(ps.BottomMargin * 20), Header = (uint)Math.Round(ps.HeaderDistance * 20), Footer = (uint)Math.Round(ps.FooterDistance * 20) });
            return sp;
        }

        List<OpenXmlElement> Blocks(CompositeNode story)
        {
            var r = story.Children.Select(Block).ToList();
            if (!(r.LastOrDefault() is W.Paragraph)) r.Add(new W.Paragraph());
            return r;
        }

        OpenXmlElement Block(Node n) => n is Table t ? Table(t) : n is Paragraph p ? Paragraph(p) : new W.Paragraph();

        W.Paragraph Paragraph(Paragraph p)
        {
            var f = p.ParagraphFormat;
            var pPr = new W.ParagraphProperties { ParagraphStyleId = new W.ParagraphStyleId { Val = StyleId(f.EffectiveStyleName) } };
            if (p.ListFormat.List != null)
            {
                if (!lists.Contains(p.ListFormat.List)) lists.Add(p.ListFormat.List);
                pPr.NumberingProperties = new W.NumberingProperties(new W.NumberingLevelReference { Val = p.ListFormat.ListLevelNumber }, new W.NumberingId { Val = lists.IndexOf(p.ListFormat.List) + 1 });
            }
            if (f.SpaceBefore != 0 || f.SpaceAfter != 0 || f.SpaceAfterAuto) pPr.SpacingBetweenLines = new W.SpacingBetweenLines { Before = Twips(f.SpaceBefore), After = Twips(f.SpaceAfter), AfterAutoSpacing = f.SpaceAfterAuto ? OnOffValue.FromBoolean(true) : null };
            if (f.LeftIndent != 0 || f.FirstLineIndent != 0) pPr.Indentation = new W.Indentation { Left = Twips(f.LeftIndent), FirstLine = f.FirstLineIndent > 0 ? Twips(f.FirstLineIndent) : null, Hanging = f.FirstLineIndent < 0 ? Twips(-f.FirstLineIndent) : null };
            if (f.Alignment != ParagraphAlignment.Left) pPr.Justification = new W.Justification { Val = f.Alignment == ParagraphAlignment.Center ? W.JustificationValues.Center : f.Alignment == ParagraphAlignment.Right ? W.JustificationValues.Right : W.JustificationValues.Both };
            if (p.StyleSeparator) pPr.ParagraphMarkRunProperties = new W.ParagraphMarkRunProperties(new W.SpecVanish());
            var para = new W.Paragraph(pPr);
            foreach (var n in p.Children) para.Append(Inline(n));
            return para;
        }

        static W.RunProperties RunProps(Font f)
        {
            var rp = new W.RunProperties();
            if (f.Name != "Calibri") rp.RunFonts = new W.RunFonts { Ascii = f.Name, HighAnsi = f.Name, ComplexScript = f.Name };
            if (f.Bold) rp.Bold = new W.Bold();
            if (f.Italic) rp.Italic = new W.Italic();
            if (f.StrikeThrough) rp.Strike = new W.Strike();
            if (!f.Color.IsEmpty) rp.Color = new W.Color { Val = Hex(f.Color) };
            if (f.Size != 11) rp.FontSize = new W.FontSize { Val = ((int)Math.Round(f.Size * 2)).ToString(CultureInfo.InvariantCulture) };
            if (f.Underline != Underline.None) rp.Underline = new W.Underline { Val = W.UnderlineValues.Single, Color = f.UnderlineColor.IsEmpty ? null : Hex(f.UnderlineColor) };
            if (!f.HighlightColor.IsEmpty) rp.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(f.HighlightColor) };
            return rp;
        }

        static W.Run Run(string text, Font f)
        {
            var run = new W.Run(RunProps(f));
            var parts = text.Split('\v', '\f', '\t', '\a');
            int pos = 0;
            foreach (var s in parts)
            {
                if (s.Length > 0) run.Append(new W.Text(new string(s.Where(ch => ch >= ' ').ToArray())) { Space = SpaceProcessingModeValues.Preserve });
                pos += s.Length;
                if (pos < text.Length)
                {
                    var c = text[pos++];
                    run.Append(c == '\t' ? new W.TabChar() : c == '\f' ? new W.Break { Type = W.BreakValues.Page } : new W.Break());
                }
            }
            return run;
        }

        IEnumerable<OpenXmlElement> Inline(Node n)
        {
            switch (n)
            {
                case Run r: yield return Run(r.Text, r.Font); break;
                case BookmarkStart bs:
                    if (!bookmarks.ContainsKey(bs.Name)) bookmarks[bs.Name] = bookmarks.Count + 1;
                    yield return new W.BookmarkStart { Name = bs.Name, Id = bookmarks[bs.Name].ToString() }; break;
                case BookmarkEnd be:
                    if (bookmarks.TryGetValue(be.Name, out var id)) yield return new W.BookmarkEnd { Id = id.ToString() }; break;
                case FieldStart fs:
                    var result = Run(fs.Field.Result, fs.Font);
                    if (fs.Field is FieldHyperlink h)
                    {
                        if (!string.IsNullOrEmpty(h.SubAddress)) { yield return new W.Hyperlink(result) { Anchor = h.SubAddress }; break; }
                        if (Uri.TryCreate(h.Address ?? string.Empty, UriKind.RelativeOrAbsolute, out var uri))
                        { yield return new W.Hyperlink(result) { Id = part.AddHyperlinkRelationship(uri, uri.IsAbsoluteUri).Id }; break; }
                    }
                    yield return new W.SimpleField(result) { Instruction = " " + fs.Field.Code + " " }; break;
                case Shape s when s.ImageBytes != null: yield return Image(s); break;
            }
        }

        /// <summary>
        /// Every picture is written as an inline drawing, so WrapType and HorizontalAlignment are
        /// lost. Aspose.Words writes floating shapes with their wrapping and position.
        /// </summary>
        W.Run Image(Shape s)
        {
            var png = s.ImageBytes.Length > 3 && s.ImageBytes[1] == 'P' && s.ImageBytes[2] == 'N';
            ImagePart ip = part is HeaderPart hp ? hp.AddImagePart(png ? ImagePartType.Png : ImagePartType.Jpeg) : part is FooterPart fp ? fp.AddImagePart(png ? ImagePartType.Png : ImagePartType.Jpeg) : main.AddImagePart(png ? ImagePartType.Png : ImagePartType.Jpeg);
            ip.FeedData(new MemoryStream(s.ImageBytes));
            long cx = (long)(s.Width * 12700), cy = (long)(s.Height * 12700);
            var id = ++drawingId;
            return new W.Run(new W.Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = id, Name = "Picture " + id, Description = s.AlternativeText },
                new A.Graphic(new A.GraphicData(new PIC.Picture(
                    new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = "Picture " + id }, new PIC.NonVisualPictureDrawingProperties()),
                    new PIC.BlipFill(new A.Blip { Embed = part.GetIdOfPart(ip) }, new A.Stretch(new A.FillRectangle())),
                    new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }), new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0 }));
        }

        static T Border<T>(Border b) where T : W.BorderType, new() => new T
        {
            Val = b.LineStyle == LineStyle.None ? W.BorderValues.Nil : b.LineStyle == LineStyle.Double ? W.BorderValues.Double : W.BorderValues.Single,
            Size = (uint)Math.Max(2, Math.Round(b.LineWidth * 8)),
            Color = Hex(b.Color)
        };

        W.Table Table(Table t)
        {
            var rows = t.Rows.ToList();
            int cols = rows.Count == 0 ? 1 : rows.Max(r => Math.Max(1, r.Cells.Count));
            var tPr = new W.TableProperties();
            var pw = t.PreferredWidth;
            tPr.TableWidth = pw.Type == PreferredWidthType.Percent ? new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = ((int)(pw.Value * 50)).ToString() }
                : pw.Type == PreferredWidthType.Points ? new W.TableWidth { Type = W.TableWidthUnitValues.Dxa, Width = Twips(pw.Value) } : new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" };
            if (t.LeftIndent != 0) tPr.TableIndentation = new W.TableIndentation { Width = (int)Math.Round(t.LeftIndent * 20), Type = W.TableWidthUnitValues.Dxa };
            var bd = t.Borders;
            tPr.TableBorders = new W.TableBorders(Border<W.TopBorder>(bd.Top), Border<W.LeftBorder>(bd.Left), Border<W.BottomBorder>(bd.Bottom), Border<W.RightBorder>(bd.Right), Border<W.InsideHorizontalBorder>(bd.Horizontal), Border<W.InsideVerticalBorder>(bd.Vertical));
            if (!t.AllowAutoFit) tPr.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Fixed };
            tPr.TableCellMarginDefault = new W.TableCellMarginDefault(new W.TableCellLeftMargin { Width = (short)Math.Round(t.LeftPadding * 20), Type = W.TableWidthValues.Dxa }, new W.TableCellRightMargin { Width = (short)Math.Round(t.RightPadding * 20), Type = W.TableWidthValues.Dxa });
            var first = rows.FirstOrDefault()?.Cells.ToList();
            var grid = new W.TableGrid(Enumerable.Range(0, cols).Select(i => new W.GridColumn { Width = Twips(first != null && i < first.Count && first[i].CellFormat.Width > 0 ? first[i].CellFormat.Width : 72) }));
            var table = new W.Table(tPr, grid);
            foreach (var r in rows)
            {
                var trPr = new W.TableRowProperties();
                if (!r.RowFormat.AllowBreakAcrossPages) trPr.Append(new W.CantSplit());
                if (r.RowFormat.Height > 0) trPr.Append(new W.TableRowHeight { Val = (uint)Math.Round(r.RowFormat.Height * 20), HeightType = r.RowFormat.HeightRule == HeightRule.Exactly ? W.HeightRuleValues.Exact : W.HeightRuleValues.AtLeast });
                if (r.RowFormat.HeadingFormat) trPr.Append(new W.TableHeader());
                var tr = new W.TableRow(trPr);
                foreach (var c in r.Cells)
                {
                    var cf = c.CellFormat;
                    var tcPr = new W.TableCellProperties { TableCellWidth = new W.TableCellWidth { Type = cf.Width > 0 ? W.TableWidthUnitValues.Dxa : W.TableWidthUnitValues.Auto, Width = Twips(cf.Width) } };
                    if (cf.HorizontalMerge != CellMerge.None) tcPr.HorizontalMerge = new W.HorizontalMerge { Val = cf.HorizontalMerge == CellMerge.First ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
                    if (cf.VerticalMerge != CellMerge.None) tcPr.VerticalMerge = new W.VerticalMerge { Val = cf.VerticalMerge == CellMerge.First ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
                    var b = cf.Borders;
                    if (b.Any(x => x.LineStyle != LineStyle.None)) tcPr.TableCellBorders = new W.TableCellBorders(Border<W.TopBorder>(b.Top), Border<W.LeftBorder>(b.Left), Border<W.BottomBorder>(b.Bottom), Border<W.RightBorder>(b.Right));
                    if (!cf.Shading.BackgroundPatternColor.IsEmpty) tcPr.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = Hex(cf.Shading.BackgroundPatternColor) };
                    var tc = new W.TableCell(tcPr);
                    tc.Append(Blocks(c));
                    tr.Append(tc);
                }
                table.Append(tr);
            }
            return table;
        }
    }

    class DocxReader
    {
        readonly Document doc;
        MainDocumentPart main;
        OpenXmlPart part;
        readonly Dictionary<string, string> styleNames = new Dictionary<string, string>();
        readonly Dictionary<int, List> lists = new Dictionary<int, List>();
        (Field field, System.Text.StringBuilder code, System.Text.StringBuilder result, bool inResult, Paragraph at)? complex;

        DocxReader(Document doc) { this.doc = doc; }

        internal static string NameOf(string styleName) => styleName.Length > 8 && styleName.StartsWith("heading ") ? "Heading " + styleName.Substring(8) : styleName;
        static double Pt(string twips) => double.TryParse(twips, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v / 20 : 0;
        static Color ColorOf(string hex) { try { return hex == null || hex == "auto" ? Color.Empty : ColorTranslator.FromHtml("#" + hex); } catch (Exception) { return Color.Empty; } }

        internal static void Read(Document doc, Stream stream)
        {
            using (var pkg = WordprocessingDocument.Open(stream, false)) new DocxReader(doc).Read(pkg);
        }

        void Read(WordprocessingDocument pkg)
        {
            main = pkg.MainDocumentPart; part = main;
            doc.SourceStyles = main.StyleDefinitionsPart?.Styles?.OuterXml;
            foreach (var s in main.StyleDefinitionsPart?.Styles?.Elements<W.Style>() ?? Enumerable.Empty<W.Style>())
            {
                var name = s.StyleName?.Val?.Value ?? s.StyleId?.Value;
                if (name == null) continue;
                name = NameOf(name);
                styleNames[s.StyleId?.Value ?? name] = name;
                if (doc.Styles[name] == null) doc.Styles.Add(s.Type?.Value == W.StyleValues.Character ? StyleType.Character : s.Type?.Value == W.StyleValues.Table ? StyleType.Table : StyleType.Paragraph, name);
            }
            var numbering = main.NumberingDefinitionsPart?.Numbering;
            foreach (var num in numbering?.Elements<W.NumberingInstance>() ?? Enumerable.Empty<W.NumberingInstance>())
            {
                var abs = numbering.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == num.AbstractNumId?.Val?.Value);
                var bullet = abs?.Elements<W.Level>().FirstOrDefault()?.NumberingFormat?.Val?.Value == W.NumberFormatValues.Bullet;
                var list = doc.Lists.Add(bullet ? ListTemplate.BulletDefault : ListTemplate.NumberDefault);
                foreach (var lv in abs?.Elements<W.Level>() ?? Enumerable.Empty<W.Level>())
                {
                    int i = lv.LevelIndex?.Value ?? 0;
                    if (i > 8) continue;
                    var ll = list.ListLevels[i];
                    ll.NumberFormat = System.Text.RegularExpressions.Regex.Replace(lv.LevelText?.Val?.Value ?? string.Empty, "%([1-9])", m => ((char)(m.Groups[1].Value[0] - '1')).ToString());
                    var fmt = lv.NumberingFormat?.Val?.Value;
                    // Every number format other than bullet or none is read as Arabic, so roman or
                    // letter numbering comes back as 1, 2, 3. Start values, indents and level
                    // fonts are not read either, unlike Aspose.Words.
                    ll.NumberStyle = fmt == W.NumberFormatValues.Bullet ? NumberStyle.Bullet : fmt == W.NumberFormatValues.None ? NumberStyle.None : NumberStyle.Arabic;
                }
                lists[num.NumberID?.Value ?? 0] = list;
            }
            var section = (Section)doc.AppendChild(new Section(doc));
            var body = (Body)section.AppendChild(new Body(doc));
            foreach (var e in Unwrap(main.Document.Body.ChildElements))
            {
                var sp = e as W.SectionProperties ?? (e as W.Paragraph)?.ParagraphProperties?.SectionProperties;
                if (!(e is W.SectionProperties)) AddBlock(body, e);
                if (sp == null) continue;
                SectPr(section, sp);
                if (e is W.SectionProperties) continue;
                section = (Section)doc.AppendChild(new Section(doc));
                body = (Body)section.AppendChild(new Body(doc));
            }
            if (!body.HasChildNodes && doc.Sections.Count > 1) section.Remove();
            var pp = pkg.PackageProperties;
            var b = doc.BuiltInDocumentProperties;
            b["Title"].Value = pp.Title ?? ""; b["Subject"].Value = pp.Subject ?? ""; b["Author"].Value = pp.Creator ?? ""; b["Keywords"].Value = pp.Keywords ?? ""; b["Comments"].Value = pp.Description ?? ""; b["Category"].Value = pp.Category ?? "";
            foreach (var p in pkg.CustomFilePropertiesPart?.Properties?.Elements<CP.CustomDocumentProperty>() ?? Enumerable.Empty<CP.CustomDocumentProperty>())
            {
                var v = p.FirstChild;
                var c = doc.CustomDocumentProperties;
                if (v is VT.VTBool vb) c.Add(p.Name, vb.Text == "true" || vb.Text == "1");
                else if (v is VT.VTInt32 vi && int.TryParse(vi.Text, out var iv)) c.Add(p.Name, iv);
                else if (v is VT.VTDouble vd && double.TryParse(vd.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out var dv)) c.Add(p.Name, dv);
                else if (v is VT.VTFileTime vf && DateTime.TryParse(vf.Text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var tv)) c.Add(p.Name, tv);
                else c.Add(p.Name, v?.InnerText ?? string.Empty);
            }
        }

        static IEnumerable<OpenXmlElement> Unwrap(IEnumerable<OpenXmlElement> elements)
        {
            foreach (var e in elements)
            {
                // Content controls, custom XML and tracked insertions are unwrapped to their
                // content, while tracked deletions fall through as unknown elements and are
                // skipped. Changes therefore come back accepted and the controls are gone.
                // Aspose.Words keeps StructuredDocumentTag nodes and revisions.
                if (e is W.SdtBlock || e is W.SdtRun || e is W.SdtCell || e is W.SdtRow || e is W.CustomXmlBlock || e is W.CustomXmlRun || e is W.InsertedRun)
                {
                    foreach (var c in Unwrap(e.Elements().Where(x => x is W.SdtContentBlock || x is W.SdtContentRun || x is W.SdtContentCell || x is W.SdtContentRow).SelectMany(x => x.ChildElements).Concat(e is W.SdtBlock || e is W.SdtRun || e is W.SdtCell || e is W.SdtRow ? Enumerable.Empty<OpenXmlElement>() : e.ChildElements)))
                        yield return c;
                }
                else yield return e;
            }
        }

        void SectPr(Section s, W.SectionProperties sp)
        {
            var ps = s.PageSetup;
            var size = sp.GetFirstChild<W.PageSize>();
            if (size != null) { ps.PageWidth = (size.Width?.Value ?? 12240) / 20.0; ps.PageHeight = (size.Height?.Value ?? 15840) / 20.0; }
            var m = sp.GetFirstChild<W.PageMargin>();
            if (m != null)
            {
                ps.LeftMargin = (m.Left?.Value ?? 1440) / 20.0; ps.RightMargin = (m.Right?.Value ?? 1440) / 20.0; ps.TopMargin = (m.Top?.Value ?? 1440) / 20.0;
                ps.BottomMargin = (m.Bottom?.Value ?? 1440) / 20.0; ps.HeaderDistance = (m.Header?.Value ?? 720) / 20.0; ps.FooterDistance = (m.Footer?.Value ?? 720) / 20.0;
            }
            if (sp.GetFirstChild<W.SectionType>()?.Val?.Value == W.SectionMarkValues.Continuous) ps.SectionStart = SectionStart.Continuous;
            foreach (var r in sp.Elements().OfType<W.HeaderFooterReferenceType>())
            {
                var t = r.Type?.Value;
                bool header = r is W.HeaderReference;
                var type = t == W.HeaderFooterValues.First ? (header ? HeaderFooterType.HeaderFirst : HeaderFooterType.FooterFirst) : t == W.HeaderFooterValues.Even ? (header ? HeaderFooterType.HeaderEven : HeaderFooterType.FooterEven) : (header ? HeaderFooterType.HeaderPrimary : HeaderFooterType.FooterPrimary);
                var hfPart = main.GetPartById(r.Id);
                var hf = (HeaderFooter)s.AppendChild(new HeaderFooter(doc, type));
                part = hfPart;
                foreach (var e in Unwrap(hfPart.RootElement.ChildElements)) AddBlock(hf, e);
                part = main;
            }
        }

        void AddBlock(CompositeNode story, OpenXmlElement e)
        {
            if (e is W.Paragraph p) story.AppendChild(Paragraph(p));
            else if (e is W.Table t) story.AppendChild(Table(t));
        }

        Table Table(W.Table t)
        {
            var table = new Table(doc);
            var tPr = t.GetFirstChild<W.TableProperties>();
            var tw = tPr?.TableWidth;
            if (tw?.Type?.Value == W.TableWidthUnitValues.Pct) table.PreferredWidth = PreferredWidth.FromPercent(double.Parse(tw.Width.Value.TrimEnd('%'), CultureInfo.InvariantCulture) / (tw.Width.Value.EndsWith("%") ? 1 : 50));
            else if (tw?.Type?.Value == W.TableWidthUnitValues.Dxa) table.PreferredWidth = PreferredWidth.FromPoints(Pt(tw.Width));
            if (tPr?.TableLayout?.Type?.Value == W.TableLayoutValues.Fixed) table.AllowAutoFit = false;
            foreach (var b in tPr?.TableBorders?.Elements<W.BorderType>() ?? Enumerable.Empty<W.BorderType>())
            {
                var i = b is W.TopBorder ? BorderType.Top : b is W.BottomBorder ? BorderType.Bottom : b is W.LeftBorder ? BorderType.Left : b is W.RightBorder ? BorderType.Right : b is W.InsideHorizontalBorder ? BorderType.Horizontal : BorderType.Vertical;
                var v = b.Val?.Value;
                table.Borders[i].LineStyle = v == null || v == W.BorderValues.Nil || v == W.BorderValues.None ? LineStyle.None : v == W.BorderValues.Double ? LineStyle.Double : LineStyle.Single;
                table.Borders[i].LineWidth = (b.Size?.Value ?? 4) / 8.0;
                table.Borders[i].Color = ColorOf(b.Color?.Value);
            }
            foreach (var tr in Unwrap(t.ChildElements).OfType<W.TableRow>())
            {
                var row = (Row)table.AppendChild(new Row(doc));
                var h = tr.TableRowProperties?.GetFirstChild<W.TableRowHeight>();
                if (h != null) { row.RowFormat.Height = (h.Val?.Value ?? 0) / 20.0; row.RowFormat.HeightRule = h.HeightType?.Value == W.HeightRuleValues.Exact ? HeightRule.Exactly : HeightRule.AtLeast; }
                row.RowFormat.HeadingFormat = tr.TableRowProperties?.GetFirstChild<W.TableHeader>() != null;
                row.RowFormat.AllowBreakAcrossPages = tr.TableRowProperties?.GetFirstChild<W.CantSplit>() == null;
                foreach (var tc in Unwrap(tr.ChildElements).OfType<W.TableCell>())
                {
                    // Cell borders, cell padding and the table indent are not read back even
                    // though the writer writes them, unlike Aspose.Words, which loads them.
                    var pr = tc.TableCellProperties;
                    int span = pr?.GridSpan?.Val?.Value ?? 1;
                    double width = Pt(pr?.TableCellWidth?.Width) / span;
                    var cell = (Cell)row.AppendChild(new Cell(doc));
                    var cf = cell.CellFormat;
                    cf.Width = width;
                    cf.HorizontalMerge = span > 1 ? CellMerge.First : CellMerge.None;
                    var vm = pr?.VerticalMerge;
                    if (vm != null) cf.VerticalMerge = vm.Val?.Value == W.MergedCellValues.Restart ? CellMerge.First : CellMerge.Previous;
                    cf.Shading.BackgroundPatternColor = ColorOf(pr?.Shading?.Fill?.Value);
                    foreach (var e in Unwrap(tc.ChildElements)) AddBlock(cell, e);
                    cell.EnsureMinimum();
                    // A cell spanning several grid columns is split into that many cells of equal
                    // width, the first marked First and the rest Previous. For example, gridSpan 3
                    // with a width of 4320 twips gives 216 pt, so three cells of 72 pt each.
                    // Aspose.Words keeps such a cell as one wide cell unless
                    // ConvertToHorizontallyMergedCells is called.
                    for (int i = 1; i < span; i++)
                    {
                        var m = (Cell)row.AppendChild(new Cell(doc));
                        m.CellFormat = cf.Copy(); m.CellFormat.HorizontalMerge = CellMerge.Previous;
                        m.EnsureMinimum();
                    }
                }
            }
            return table;
        }

        static Font Font(W.RunProperties rp)
        {
            var f = new Font();
            if (rp == null) return f;
            f.Bold = rp.Bold != null && (rp.Bold.Val == null || rp.Bold.Val.Value);
            f.Italic = rp.Italic != null && (rp.Italic.Val == null || rp.Italic.Val.Value);
            f.StrikeThrough = rp.Strike != null && (rp.Strike.Val == null || rp.Strike.Val.Value);
            if (rp.FontSize?.Val != null) f.Size = double.Parse(rp.FontSize.Val.Value, CultureInfo.InvariantCulture) / 2;
            if (rp.RunFonts?.Ascii != null) f.Name = rp.RunFonts.Ascii.Value;
            f.Color = ColorOf(rp.Color?.Val?.Value);
            // Any underline style is read as single, and highlight, shading and other run
            // properties are not read, unlike Aspose.Words, which keeps them.
            if (rp.Underline?.Val != null && rp.Underline.Val.Value != W.UnderlineValues.None) f.Underline = Underline.Single;
            return f;
        }

        Paragraph Paragraph(W.Paragraph wp)
        {
            var p = new Paragraph(doc);
            var pPr = wp.ParagraphProperties;
            // Only the style, alignment, list and style-separator mark are read; spacing, indents
            // and other paragraph properties in the file are dropped, unlike Aspose.Words.
            var sid = pPr?.ParagraphStyleId?.Val?.Value;
            if (sid != null) p.ParagraphFormat.StyleName = styleNames.TryGetValue(sid, out var n) ? n : sid;
            var jc = pPr?.Justification?.Val?.Value;
            p.ParagraphFormat.Alignment = jc == W.JustificationValues.Center ? ParagraphAlignment.Center : jc == W.JustificationValues.Right ? ParagraphAlignment.Right : jc == W.JustificationValues.Both ? ParagraphAlignment.Justify : ParagraphAlignment.Left;
            var numId = pPr?.NumberingProperties?.NumberingId?.Val?.Value;
            if (numId != null && lists.TryGetValue(numId.Value, out var list))
            {
                p.ListFormat.List = list;
                p.ListFormat.ListLevelNumber = pPr.NumberingProperties.NumberingLevelReference?.Val?.Value ?? 0;
            }
            p.StyleSeparator = pPr?.ParagraphMarkRunProperties?.GetFirstChild<W.SpecVanish>() != null;
            Inlines(p, wp.ChildElements);
            return p;
        }

        void Inlines(Paragraph p, IEnumerable<OpenXmlElement> elements)
        {
            foreach (var e in Unwrap(elements))
            {
                // Only runs, bookmarks, hyperlinks and simple fields become nodes; comment ranges,
                // math and other inline elements are skipped. Aspose.Words loads them.
                switch (e)
                {
                    case W.Run r: RunElements(p, r); break;
                    case W.BookmarkStart bs:
                        if (bs.Name?.Value == "_GoBack") break;
                        bookmarkNames[bs.Id?.Value ?? string.Empty] = bs.Name?.Value;
                        p.AppendChild(new BookmarkStart(doc, bs.Name?.Value)); break;
                    case W.BookmarkEnd be:
                        if (bookmarkNames.TryGetValue(be.Id?.Value ?? string.Empty, out var bn)) p.AppendChild(new BookmarkEnd(doc, bn));
                        break;
                    case W.Hyperlink h:
                        var rel = h.Id?.Value == null ? null : part.HyperlinkRelationships.FirstOrDefault(x => x.Id == h.Id.Value);
                        var code = "HYPERLINK " + (h.Anchor != null ? "\\l \"" + h.Anchor.Value + "\"" : "\"" + rel?.Uri.OriginalString + "\"");
                        ((FieldStart)p.AppendChild(new FieldStart(doc, Field.Create(code, string.Concat(h.Descendants<W.Text>().Select(x => x.Text)))))).Font = Font(h.Descendants<W.RunProperties>().FirstOrDefault());
                        break;
                    case W.SimpleField sf:
                        ((FieldStart)p.AppendChild(new FieldStart(doc, Field.Create(sf.Instruction?.Value ?? string.Empty, string.Concat(sf.Descendants<W.Text>().Select(x => x.Text)))))).Font = Font(sf.Descendants<W.RunProperties>().FirstOrDefault());
                        break;
                }
            }
        }

        readonly Dictionary<string, string> bookmarkNames = new Dictionary<string, string>();

        void RunElements(Paragraph p, W.Run r)
        {
            var font = Font(r.RunProperties);
            foreach (var c in r.ChildElements)
            {
                if (c is W.FieldChar fc)
                {
                    var t = fc.FieldCharType?.Value;
                    if (t == W.FieldCharValues.Begin) complex = (null, new System.Text.StringBuilder(), new System.Text.StringBuilder(), false, p);
                    else if (t == W.FieldCharValues.Separate && complex != null) complex = (complex.Value.field, complex.Value.code, complex.Value.result, true, complex.Value.at);
                    else if (t == W.FieldCharValues.End && complex != null)
                    {
                        // The whole field becomes one node carrying the font of the run that holds
                        // its end mark, and its result keeps only text, breaks and tabs.
                        // Aspose.Words keeps the field's code and result runs with their own
                        // formatting.
                        var cx = complex.Value; complex = null;
                        ((FieldStart)cx.at.AppendChild(new FieldStart(doc, Field.Create(cx.code.ToString(), cx.result.ToString())))).Font = font;
                    }
                }
                else if (c is W.FieldCode code && complex != null) complex.Value.code.Append(code.Text);
                else if (complex != null && complex.Value.inResult) complex.Value.result.Append(c is W.Text tx ? tx.Text : c is W.Break ? "\v" : c is W.TabChar ? "\t" : string.Empty);
                else if (complex != null) { }
                else if (c is W.Text text) Append(p, text.Text, font);
                else if (c is W.TabChar) Append(p, "\t", font);
                else if (c is W.Break br) Append(p, br.Type?.Value == W.BreakValues.Page ? ControlChar.PageBreak : ControlChar.LineBreak, font);
                else if (c is W.Drawing d) Drawing(p, d);
            }
        }

        void Append(Paragraph p, string text, Font font)
        {
            if (p.LastChild is Run last && last.Font.Bold == font.Bold && last.Font.Italic == font.Italic && last.Font.Size == font.Size && last.Font.Color == font.Color && last.Font.Name == font.Name && last.Font.Underline == font.Underline && last.Font.StrikeThrough == font.StrikeThrough)
                last.Text += text;
            else ((Run)p.AppendChild(new Run(doc, text))).SetFont(font.Copy());
        }

        void Drawing(Paragraph p, W.Drawing d)
        {
            // Only the first picture of a drawing is read, as an inline shape with its size and
            // description. Position and wrapping are dropped, and drawings without a picture, such
            // as charts, are skipped. Aspose.Words loads them as shapes.
            var blip = d.Descendants<A.Blip>().FirstOrDefault()?.Embed?.Value;
            if (blip == null) return;
            var ip = part.GetPartById(blip);
            var ms = new MemoryStream();
            using (var s = ip.GetStream()) s.CopyTo(ms);
            var ext = d.Descendants<DW.Extent>().FirstOrDefault();
            var shape = new Shape(doc, ms.ToArray()) { Width = (ext?.Cx?.Value ?? 0) / 12700.0, Height = (ext?.Cy?.Value ?? 0) / 12700.0, AlternativeText = d.Descendants<DW.DocProperties>().FirstOrDefault()?.Description?.Value ?? string.Empty };
            p.AppendChild(shape);
        }
    }
}
