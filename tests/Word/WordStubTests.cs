using System.IO;
using System.Linq;
using System.Xml;
using Aspose.Words;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml.Packaging;
using GemBox.Document;
using Xunit;
using CP = DocumentFormat.OpenXml.CustomProperties;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace torneTo.Tests.Word
{
    public class WordStubTests
    {
        [Fact]
        public void AsposeDocumentSavesHeadingsMergedCellsAndPropertiesAsDocx()
        {
            var doc = new Aspose.Words.Document();
            var builder = new DocumentBuilder(doc);
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Heading1;
            builder.Writeln("Review report");
            builder.ParagraphFormat.StyleIdentifier = StyleIdentifier.Normal;
            builder.StartTable();
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.First;
            builder.Write("Approvals");
            builder.InsertCell();
            builder.CellFormat.HorizontalMerge = CellMerge.Previous;
            builder.EndRow();
            builder.CellFormat.HorizontalMerge = CellMerge.None;
            builder.InsertCell();
            builder.Write("Ann");
            builder.InsertCell();
            builder.Write("Approved");
            builder.EndRow();
            builder.EndTable();
            doc.BuiltInDocumentProperties.Title = "Audit";
            doc.CustomDocumentProperties.Add("Reviewer", "Ann");
            var ms = new MemoryStream();
            doc.Save(ms, Aspose.Words.SaveFormat.Docx);

            using (var pkg = WordprocessingDocument.Open(new MemoryStream(ms.ToArray()), false))
            {
                var body = pkg.MainDocumentPart.Document.Body;
                var heading = body.Elements<W.Paragraph>().First();
                Assert.Equal("Heading1", heading.ParagraphProperties.ParagraphStyleId.Val.Value);
                Assert.Equal("Review report", heading.InnerText);
                var rows = body.Elements<W.Table>().Single().Elements<W.TableRow>().ToList();
                var merged = rows[0].Elements<W.TableCell>().ToList();
                Assert.Equal(new[] { W.MergedCellValues.Restart, W.MergedCellValues.Continue }, merged.Select(c => c.TableCellProperties.HorizontalMerge.Val.Value));
                Assert.Equal("Approvals", merged[0].InnerText);
                Assert.Equal(new[] { "Ann", "Approved" }, rows[1].Elements<W.TableCell>().Select(c => c.InnerText));
                Assert.Equal("Audit", pkg.PackageProperties.Title);
                var prop = pkg.CustomFilePropertiesPart.Properties.Elements<CP.CustomDocumentProperty>().Single();
                Assert.Equal("Reviewer", prop.Name.Value);
                Assert.Equal("Ann", prop.InnerText);
            }
        }

        [Fact]
        public void TemplateDocPropertyFieldsTakeTheUpdatedPropertyValue()
        {
            var doc = new Aspose.Words.Document();
            doc.CustomDocumentProperties.Add("Reviewer", "Ann");
            new DocumentBuilder(doc).InsertField("DOCPROPERTY Reviewer \\* MERGEFORMAT", "Ann");
            var ms = new MemoryStream();
            doc.Save(ms, Aspose.Words.SaveFormat.Docx);
            ms.Position = 0;

            var template = new Aspose.Words.Document(ms);
            template.CustomDocumentProperties["Reviewer"].Value = "Bob";
            template.UpdateFields();
            Assert.Equal("Bob", template.Range.Fields[0].DisplayResult);
        }

        [Fact]
        public void InsertHtmlBuildsHeadingsRunsAndMergedTableCells()
        {
            var doc = new Aspose.Words.Document();
            new DocumentBuilder(doc).InsertHtml("<h2>Scope</h2><p>plain <b>bold</b></p><table><tr><td colspan='2'>wide</td></tr><tr><td>a</td><td>b</td></tr></table>");

            var paragraphs = doc.FirstSection.Body.Paragraphs;
            Assert.Equal(StyleIdentifier.Heading2, paragraphs[0].ParagraphFormat.StyleIdentifier);
            Assert.Equal("Scope", paragraphs[0].ToString(Aspose.Words.SaveFormat.Text).Trim());
            Assert.Equal(new[] { false, true }, paragraphs[1].Runs.Select(r => r.Font.Bold));
            var table = (Table)doc.GetChildNodes(NodeType.Table, true)[0];
            Assert.Equal(new[] { CellMerge.First, CellMerge.Previous }, table.Rows[0].Cells.Select(c => c.CellFormat.HorizontalMerge).ToArray());
            Assert.Equal("b", table.Rows[1].Cells[1].ToString(Aspose.Words.SaveFormat.Text).Trim());
        }

        [Fact]
        public void GemBoxLoadsDocxHeadingsParagraphsAndTableInOrder()
        {
            var ms = new MemoryStream();
            using (var pkg = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = pkg.AddMainDocumentPart();
                main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles(
                    new W.Style(new W.StyleName { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = "Normal" },
                    new W.Style(new W.StyleName { Val = "heading 1" }, new W.BasedOn { Val = "Normal" }) { Type = W.StyleValues.Paragraph, StyleId = "Heading1" });
                W.Paragraph Para(string style, string text) => new W.Paragraph(new W.ParagraphProperties(new W.ParagraphStyleId { Val = style }), new W.Run(new W.Text(text)));
                W.TableCell Cell(string text) => new W.TableCell(new W.Paragraph(new W.Run(new W.Text(text))));
                main.Document = new W.Document(new W.Body(Para("Heading1", "Intro"), Para("Normal", "Body text"),
                    new W.Table(new W.TableRow(Cell("r1c1"), Cell("r1c2")), new W.TableRow(Cell("r2c1"), Cell("r2c2")))));
            }
            ms.Position = 0;

            var model = DocumentModel.Load(ms, GemBox.Document.LoadOptions.DocxDefault);
            var blocks = model.Sections[0].Blocks;
            Assert.Equal(3, blocks.Count);
            var heading = (GemBox.Document.Paragraph)blocks[0];
            Assert.Same(model.Styles.GetOrAdd(StyleTemplateType.Heading1), heading.ParagraphFormat.Style);
            Assert.Equal("Intro", heading.Content.ToString().Trim());
            Assert.Same(model.Styles.GetOrAdd(StyleTemplateType.Normal), ((GemBox.Document.Paragraph)blocks[1]).ParagraphFormat.Style);
            var table = (GemBox.Document.Tables.Table)blocks[2];
            Assert.Equal(new[] { "r1c1", "r1c2", "r2c1", "r2c2" }, table.Rows.SelectMany(r => r.Cells).Select(c => c.Content.ToString().Trim()));
        }

        [Fact]
        public void GemBoxHtmlWrapsBookmarkedContentInNamedAnchors()
        {
            var model = new DocumentModel();
            var para = new GemBox.Document.Paragraph(model, "Requirement one");
            para.Inlines.Insert(0, new GemBox.Document.BookmarkStart(model, "Paragraph-1"));
            para.Inlines.Insert(para.Inlines.Count, new GemBox.Document.BookmarkEnd(model, "Paragraph-1"));
            model.Sections.Add(new GemBox.Document.Section(model, para));
            var ms = new MemoryStream();
            model.Save(ms, new GemBox.Document.HtmlSaveOptions { EmbedImages = true });

            var xml = new XmlDocument();
            xml.LoadXml(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            Assert.Equal("Requirement one", xml.SelectSingleNode("//a[@name='Paragraph-1']").InnerText);
        }
    }
}
