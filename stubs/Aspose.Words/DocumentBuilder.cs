// Stand-in for Aspose.Words (paid licence, not to be used here): DocumentBuilder, a cursor in the node tree
// that writes runs, breaks, tables, fields, bookmarks, images and HTML with the current formatting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        Paragraph para;
        Node before;
        readonly Stack<(Table table, Row row, bool ended)> tables = new Stack<(Table, Row, bool)>();

        public DocumentBuilder() : this(new Document()) { }
        public DocumentBuilder(Document doc)
        {
            Document = doc;
            para = doc.FirstSection.Body.FirstParagraph;
            before = para.FirstChild;
        }

        Document document;
        public Document Document { get => document; set { document = value; document.EnsureMinimum(); MoveToDocumentEnd(); } }
        public Font Font { get; private set; } = new Font();
        public CellFormat CellFormat { get; private set; } = new CellFormat();
        public RowFormat RowFormat { get; private set; } = new RowFormat();
        public ParagraphFormat ParagraphFormat => para.ParagraphFormat;
        public ListFormat ListFormat => para.ListFormat;
        public Paragraph CurrentParagraph => para;
        public Section CurrentSection => (Section)para.GetAncestor(NodeType.Section);

        public void MoveToDocumentEnd() { para = Document.LastSection.Body.LastParagraph; before = null; tables.Clear(); }

        public bool MoveTo(Node node)
        {
            if (node is Paragraph p) { para = p; before = null; }
            else if (node.ParentNode is Paragraph pp) { para = pp; before = node; }
            else if (node is Story s) { s.EnsureMinimum(); para = s.LastParagraph; before = null; }
            else return false;
            return true;
        }

        internal T Insert<T>(T node) where T : Node { para.InsertBefore(node, before); return node; }

        public void Write(string text)
        {
            var parts = (text ?? string.Empty).Replace("\r\n", "\r").Replace('\n', '\r').Split('\r');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) InsertParagraph();
                if (parts[i].Length > 0) Insert(new Run(Document, parts[i])).SetFont(Font.Copy());
            }
        }

        public void Writeln(string text) { Write(text); InsertParagraph(); }
        public void Writeln() => InsertParagraph();

        public Paragraph InsertParagraph()
        {
            var next = (Paragraph)para.Clone(false);
            para.ParentNode.InsertAfter(next, para);
            if (before != null)
            {
                var moved = para.Children.Skip(para.Children.IndexOf(before)).ToList();
                foreach (var n in moved) next.AppendChild(n);
            }
            next.StyleSeparator = false;
            para = next;
            return next;
        }

        /// <summary>Ends the paragraph with a hidden paragraph mark so the next one runs on in the same line.</summary>
        public void InsertStyleSeparator() { para.StyleSeparator = true; InsertParagraph(); }

        public void InsertBreak(BreakType breakType)
        {
            switch (breakType)
            {
                case BreakType.LineBreak: Insert(new Run(Document, ControlChar.LineBreak)).SetFont(Font.Copy()); break;
                case BreakType.PageBreak: Insert(new Run(Document, ControlChar.PageBreak)); break;
                case BreakType.ParagraphBreak: InsertParagraph(); break;
                default:
                    var old = CurrentSection;
                    var sec = new Section(Document);
                    foreach (var p in typeof(PageSetup).GetProperties()) p.SetValue(sec.PageSetup, p.GetValue(old.PageSetup));
                    sec.PageSetup.SectionStart = breakType == BreakType.SectionBreakContinuous ? SectionStart.Continuous : SectionStart.NewPage;
                    Document.InsertAfter(sec, old);
                    var body = (Body)sec.AppendChild(new Body(Document));
                    if (para.ParentNode != old.Body) { MoveTo(body); break; }
                    InsertParagraph();
                    foreach (var n in old.Body.Children.Skip(old.Body.Children.IndexOf(para)).ToList()) body.AppendChild(n);
                    break;
            }
        }

        public Table StartTable()
        {
            if (before == null && para.HasChildNodes) InsertParagraph();
            CellFormat = CellFormat.Copy();
            var table = new Table(Document);
            table.SetBorders(LineStyle.Single, 0.5, System.Drawing.Color.Black);
            para.ParentNode.InsertBefore(table, para);
            tables.Push((table, null, true));
            return table;
        }

        public Cell InsertCell()
        {
            var (table, row, ended) = tables.Pop();
            if (ended) row = (Row)table.AppendChild(new Row(Document) { RowFormat = (RowFormat)RowFormat.MemberwiseCopy() });
            tables.Push((table, row, false));
            // The builder's cell format is the current cell's until the next cell, row end or nested table:
            // what is set after InsertCell applies to that cell and carries over to the cells after it.
            var cell = (Cell)row.AppendChild(new Cell(Document) { CellFormat = CellFormat = CellFormat.Copy() });
            var p = (Paragraph)para.Clone(false);
            p.ListFormat.RemoveNumbers();
            para = (Paragraph)cell.AppendChild(p);
            before = null;
            return cell;
        }

        public Row EndRow()
        {
            var (table, row, _) = tables.Pop();
            tables.Push((table, row, true));
            CellFormat = CellFormat.Copy();
            row.RowFormat = (RowFormat)RowFormat.MemberwiseCopy();
            return row;
        }

        public Table EndTable()
        {
            var (table, _, _) = tables.Pop();
            if (!(table.NextSibling is Paragraph)) table.ParentNode.InsertAfter(new Paragraph(Document), table);
            para = (Paragraph)table.NextSibling;
            before = null;
            return table;
        }

        /// <summary>
        /// No result is computed here, so the field shows an empty result until one is set.
        /// Aspose.Words updates a newly inserted field.
        /// </summary>
        public Field InsertField(string fieldCode) => InsertField(fieldCode, string.Empty);
        public Field InsertField(string fieldCode, string fieldValue)
        {
            var field = Field.Create(fieldCode, fieldValue);
            Insert(new FieldStart(Document, field)).Font = Font.Copy();
            return field;
        }

        public Field InsertHyperlink(string displayText, string urlOrBookmark, bool isBookmark) =>
            InsertField("HYPERLINK " + (isBookmark ? "\\l " : string.Empty) + "\"" + urlOrBookmark + "\"", displayText);

        public BookmarkStart StartBookmark(string bookmarkName) => Insert(new BookmarkStart(Document, bookmarkName));
        public BookmarkEnd EndBookmark(string bookmarkName) => Insert(new BookmarkEnd(Document, bookmarkName));

        public Shape InsertImage(string fileName) => InsertImage(File.ReadAllBytes(fileName));
        public Shape InsertImage(Stream stream) { var ms = new MemoryStream(); stream.CopyTo(ms); return InsertImage(ms.ToArray()); }
        public Shape InsertImage(byte[] imageBytes)
        {
            var shape = new Shape(Document, imageBytes) { Width = 100, Height = 100 };
            try
            {
                using (var img = System.Drawing.Image.FromStream(new MemoryStream(imageBytes)))
                { shape.Width = img.Width * 72.0 / img.HorizontalResolution; shape.Height = img.Height * 72.0 / img.VerticalResolution; }
            }
            catch (Exception) { }
            return Insert(shape);
        }

        public void InsertHtml(string html) => InsertHtml(html, false);
        public void InsertHtml(string html, bool useBuilderFormatting) => HtmlReader.Insert(this, html ?? string.Empty, useBuilderFormatting);

        internal void SwapFont(Font f) => Font = f;
    }
}
