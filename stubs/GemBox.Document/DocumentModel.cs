// Stand-in for GemBox.Document (paid licence, not to be used here): a document model of sections, blocks,
// paragraphs, inlines, tables, bookmarks and styles, loaded from .docx through DocumentFormat.OpenXml or from
// HTML through HtmlAgilityPack, and saved as .docx, XHTML or a text-only PDF (no renderer is rebuilt).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using GemBox.Document.Tables;

namespace GemBox.Document
{
    public enum ElementType { DocumentModel, Section, Paragraph, Run, SpecialCharacter, BookmarkStart, BookmarkEnd, Picture, Table, TableRow, TableCell, TableOfEntries }
    public enum SpecialCharacterType { LineBreak, PageBreak, Tab }
    public enum StyleTemplateType { Normal, Heading1, Heading2, Heading3, Heading4, Heading5, Heading6, Heading7, Heading8, Heading9, ListParagraph }
    public enum FreeLimitReachedAction { ThrowException, Stop, ContinueAsTrial }

    /// <summary>Stand-in for the licence: the key is accepted as called and nothing is limited.</summary>
    public static class ComponentInfo
    {
        /// <summary>
        /// Any key is accepted and nothing is stored. GemBox's free key limits the document size
        /// and raises FreeLimitReached, but this stub never raises that event, so handlers attached
        /// to it never run.
        /// </summary>
        public static void SetLicense(string serialKey) { }
        public static event EventHandler<FreeLimitEventArgs> FreeLimitReached;
    }

    public class FreeLimitEventArgs : EventArgs { public FreeLimitReachedAction FreeLimitReachedAction { get; set; } }

    public abstract class Element
    {
        protected Element(DocumentModel document) { Document = document; }
        public DocumentModel Document { get; internal set; }
        public Element Parent { get; internal set; }
        public abstract ElementType ElementType { get; }
        internal virtual IEnumerable<Element> Children => Enumerable.Empty<Element>();
        public ContentRange Content => new ContentRange(this);
        public IEnumerable<Element> GetChildElements(bool recursive, params ElementType[] filterElements)
        {
            foreach (var c in Children.ToList())
            {
                if (filterElements.Length == 0 || filterElements.Contains(c.ElementType)) yield return c;
                if (recursive) foreach (var d in c.GetChildElements(true, filterElements)) yield return d;
            }
        }
        internal virtual string Text_ => string.Concat(Children.Select(c => c.Text_));
    }

    public abstract class Block : Element { protected Block(DocumentModel d) : base(d) { } }
    public abstract class Inline : Element { protected Inline(DocumentModel d) : base(d) { } }

    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;
        internal ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { item.Parent = owner; base.InsertItem(index, item); }
        protected override void SetItem(int index, T item) { item.Parent = owner; base.SetItem(index, item); }
        public void AddRange(IEnumerable<T> items) { foreach (var i in items.ToList()) Add(i); }
    }

    public class BlockCollection : ElementCollection<Block> { internal BlockCollection(Element o) : base(o) { } }
    public class InlineCollection : ElementCollection<Inline> { internal InlineCollection(Element o) : base(o) { } }
    public class SectionCollection : ElementCollection<Section> { internal SectionCollection(Element o) : base(o) { } }

    public class Section : Element
    {
        public Section(DocumentModel document, params Block[] blocks) : base(document) { Blocks = new BlockCollection(this); Blocks.AddRange(blocks); }
        public override ElementType ElementType => ElementType.Section;
        public BlockCollection Blocks { get; }
        internal override IEnumerable<Element> Children => Blocks;
    }

    public class Style
    {
        internal Style(string name) { Name = name; }
        public string Name { get; set; }
        public Style BaseStyle { get; set; }
        internal static string NameOf(StyleTemplateType t) => t == StyleTemplateType.ListParagraph ? "List Paragraph" : t == StyleTemplateType.Normal ? "Normal" : "Heading " + (int)t;
    }

    public class StyleCollection : IEnumerable<Style>
    {
        readonly List<Style> items = new List<Style>();
        public int Count => items.Count;
        public Style this[string name] => items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public Style GetOrAdd(StyleTemplateType styleTemplateType) => GetOrAdd(Style.NameOf(styleTemplateType));
        internal Style GetOrAdd(string name)
        {
            var s = this[name];
            if (s == null) { items.Add(s = new Style(name)); if (name != "Normal") s.BaseStyle = GetOrAdd("Normal"); }
            return s;
        }
        public IEnumerator<Style> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParagraphFormat
    {
        readonly Paragraph owner;
        Style style;
        internal ParagraphFormat(Paragraph owner) { this.owner = owner; }
        public Style Style { get => style ?? owner.Document?.Styles.GetOrAdd(StyleTemplateType.Normal); set => style = value; }
    }

    public class ListFormat
    {
        public bool IsList { get; set; }
    }

    public class Paragraph : Block
    {
        public Paragraph(DocumentModel document) : base(document) { Inlines = new InlineCollection(this); ParagraphFormat = new ParagraphFormat(this); }
        public Paragraph(DocumentModel document, params Inline[] inlines) : this(document) { Inlines.AddRange(inlines); }
        public Paragraph(DocumentModel document, string text) : this(document) { Inlines.Add(new Run(document, text)); }
        public override ElementType ElementType => ElementType.Paragraph;
        public InlineCollection Inlines { get; }
        public ParagraphFormat ParagraphFormat { get; }
        public ListFormat ListFormat { get; } = new ListFormat();
        internal override IEnumerable<Element> Children => Inlines;
        internal override string Text_ => base.Text_ + Environment.NewLine;
    }

    class CharacterFormat
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        internal CharacterFormat Copy() => (CharacterFormat)MemberwiseClone();
    }

    public class Run : Inline
    {
        public Run(DocumentModel document, string text) : base(document) { Text = text ?? string.Empty; }
        public override ElementType ElementType => ElementType.Run;
        public string Text { get; set; }
        internal CharacterFormat CharacterFormat { get; set; } = new CharacterFormat();
        internal override string Text_ => Text;
    }

    public class SpecialCharacter : Inline
    {
        public SpecialCharacter(DocumentModel document, SpecialCharacterType characterType) : base(document) { CharacterType = characterType; }
        public override ElementType ElementType => ElementType.SpecialCharacter;
        internal SpecialCharacterType CharacterType { get; }
        internal override string Text_ => CharacterType == SpecialCharacterType.Tab ? "\t" : CharacterType == SpecialCharacterType.LineBreak ? "\v" : "\f";
    }

    public class BookmarkStart : Inline
    {
        public BookmarkStart(DocumentModel document, string name) : base(document) { Name = name; }
        public override ElementType ElementType => ElementType.BookmarkStart;
        public string Name { get; }
    }

    public class BookmarkEnd : Inline
    {
        public BookmarkEnd(DocumentModel document, string name) : base(document) { Name = name; }
        public override ElementType ElementType => ElementType.BookmarkEnd;
        public string Name { get; }
    }

    /// <summary>An inline picture read from a .docx (written to HTML as an embedded image).</summary>
    public class Picture : Inline
    {
        internal Picture(DocumentModel document, byte[] data, string contentType, double width, double height) : base(document) { Data = data; ContentType = contentType; Width = width; Height = height; }
        public override ElementType ElementType => ElementType.Picture;
        internal readonly byte[] Data;
        internal readonly string ContentType;
        internal readonly double Width, Height;
    }

    /// <summary>A table of contents; Update lists the heading paragraphs (page numbers need a renderer).</summary>
    public class TableOfEntries : Block
    {
        public TableOfEntries(DocumentModel document) : base(document) { Entries = new BlockCollection(this); }
        public override ElementType ElementType => ElementType.TableOfEntries;
        public BlockCollection Entries { get; }
        internal override IEnumerable<Element> Children => Entries;
        public void Update()
        {
            var headings = Document.GetChildElements(true, ElementType.Paragraph).OfType<Paragraph>()
                .Where(p => p.Parent != this && p.ParagraphFormat.Style.Name.StartsWith("Heading ", StringComparison.Ordinal)).ToList();
            Entries.Clear();
            foreach (var h in headings) Entries.Add(new Paragraph(Document, h.Content.ToString().TrimEnd('\r', '\n')));
        }
    }

    /// <summary>A part of the document: a whole element, or a piece of one run's text.</summary>
    public class ContentRange
    {
        readonly Element element;
        readonly Run run;
        readonly int start, length;
        internal ContentRange(Element element) { this.element = element; }
        ContentRange(Run run, int start, int length) { this.run = run; this.start = start; this.length = length; }

        public override string ToString() => run != null ? run.Text.Substring(start, length) : element.Text_;

        public IEnumerable<ContentRange> Find(string text)
        {
            var runs = (element as Run != null ? new[] { (Run)element } : element.GetChildElements(true, ElementType.Run).OfType<Run>()).ToList();
            var found = new List<ContentRange>();
            foreach (var r in runs)
                for (int i = r.Text.IndexOf(text, StringComparison.Ordinal); i >= 0; i = r.Text.IndexOf(text, i + text.Length, StringComparison.Ordinal))
                    found.Add(new ContentRange(r, i, text.Length));
            // Matches come back last first, unlike GemBox, which returns them in document order.
            // Replacing from the end keeps earlier matches in the same run valid, because Replace
            // cuts the run's text at start and moves what follows start + length into a new run.
            found.Reverse();
            return found;
        }

        /// <summary>Replaces this range with the elements of another range.</summary>
        public ContentRange Set(ContentRange content) => Replace(content.element is Inline i ? new[] { i } : content.element.GetChildElements(false).OfType<Inline>().ToArray(), content.element as Block);
        public ContentRange Set(string text) => Replace(new Inline[] { new Run((run ?? element).Document, text) }, null);

        public ContentRange LoadText(string content, LoadOptions loadOptions)
        {
            var doc = (run ?? element).Document;
            var blocks = loadOptions is HtmlLoadOptions ? HtmlReader.Read(doc, content) : content.Replace("\r\n", "\n").Split('\n').Select(l => (Block)new Paragraph(doc, l)).ToList();
            // Only a range over a whole paragraph that sits in a section or table cell is replaced
            // by the loaded blocks. For any other range, including a piece of a run, the text is
            // parsed and then dropped, where GemBox inserts it.
            if (element is Paragraph p && p.Parent is Element parent)
            {
                var coll = parent is Section s ? s.Blocks : parent is TableCell c ? c.Blocks : null;
                int at = coll.IndexOf(p);
                coll.RemoveAt(at);
                foreach (var b in blocks) coll.Insert(at++, b);
            }
            return this;
        }

        ContentRange Replace(Inline[] inlines, Block block)
        {
            // A range over a whole element is left unchanged and returned as it is, whereas GemBox
            // replaces the element's content. Only a range from Find, which is a piece of one run,
            // is replaced: the run keeps the text before the match, the new inlines follow it, and
            // the text after goes into a new run with a copy of the run's bold and italic.
            if (run == null) return this;
            var para = (Paragraph)run.Parent;
            int at = para.Inlines.IndexOf(run);
            var after = run.Text.Substring(start + length);
            run.Text = run.Text.Substring(0, start);
            foreach (var i in inlines) para.Inlines.Insert(++at, i);
            if (after.Length > 0) para.Inlines.Insert(++at, new Run(run.Document, after) { CharacterFormat = run.CharacterFormat.Copy() });
            return this;
        }
    }

    public class LoadOptions
    {
        public static DocxLoadOptions DocxDefault => new DocxLoadOptions();
        public static HtmlLoadOptions HtmlDefault => new HtmlLoadOptions();
    }
    public class DocxLoadOptions : LoadOptions { }
    public class HtmlLoadOptions : LoadOptions { public Encoding Encoding { get; set; } = Encoding.UTF8; }

    public abstract class SaveOptions { }
    public class DocxSaveOptions : SaveOptions { }
    public class HtmlSaveOptions : SaveOptions
    {
        public bool EmbedImages { get; set; }
        public bool UseSemanticElements { get; set; }
    }
    public class PdfSaveOptions : SaveOptions { }

    public sealed class DocumentModel : Element
    {
        public DocumentModel() : base(null) { Document = this; Sections = new SectionCollection(this); Styles.GetOrAdd(StyleTemplateType.Normal); }
        public override ElementType ElementType => ElementType.DocumentModel;
        public SectionCollection Sections { get; }
        public StyleCollection Styles { get; } = new StyleCollection();
        internal byte[] Source;
        internal override IEnumerable<Element> Children => Sections;

        public static DocumentModel Load(string path)
        {
            var bytes = File.ReadAllBytes(path);
            bool zip = bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K';
            return Load(new MemoryStream(bytes), zip ? LoadOptions.DocxDefault : LoadOptions.HtmlDefault);
        }
        public static DocumentModel Load(string path, LoadOptions options) { using (var s = File.OpenRead(path)) return Load(s, options); }
        public static DocumentModel Load(Stream stream, LoadOptions options)
        {
            var doc = new DocumentModel();
            if (options is HtmlLoadOptions h)
                using (var r = new StreamReader(stream, h.Encoding ?? Encoding.UTF8, true)) doc.Sections.Add(new Section(doc, HtmlReader.Read(doc, r.ReadToEnd()).ToArray()));
            else DocxReader.Read(doc, stream);
            if (doc.Sections.Count == 0) doc.Sections.Add(new Section(doc));
            return doc;
        }

        static bool IsHtml(string path) { var e = Path.GetExtension(path).ToLowerInvariant(); return e == ".html" || e == ".htm"; }

        public void Save(string path)
        {
            var e = Path.GetExtension(path).ToLowerInvariant();
            Save(path, IsHtml(path) ? new HtmlSaveOptions() : e == ".pdf" ? new PdfSaveOptions() : new DocxSaveOptions());
        }
        public void Save(string path, SaveOptions options) { using (var f = File.Create(path)) Save(f, options); }
        public void Save(Stream stream, SaveOptions options)
        {
            // HtmlSaveOptions settings such as EmbedImages and UseSemanticElements are not read
            // here. The same writer runs whatever they are set to, where GemBox honours them.
            if (options is HtmlSaveOptions) { var b = Encoding.UTF8.GetBytes(HtmlWriter.Write(this)); stream.Write(b, 0, b.Length); }
            else if (options is PdfSaveOptions) PdfWriter.Write(this, stream);
            else DocxWriter.Write(this, stream);
        }
    }
}

namespace GemBox.Document.Tables
{
    public class TableRowCollection : ElementCollection<TableRow> { internal TableRowCollection(Element o) : base(o) { } }
    public class TableCellCollection : ElementCollection<TableCell> { internal TableCellCollection(Element o) : base(o) { } }

    public class Table : Block
    {
        public Table(DocumentModel document) : base(document) { Rows = new TableRowCollection(this); }
        public override ElementType ElementType => ElementType.Table;
        public TableRowCollection Rows { get; }
        internal override IEnumerable<Element> Children => Rows;
    }

    public class TableRow : Element
    {
        public TableRow(DocumentModel document) : base(document) { Cells = new TableCellCollection(this); }
        public override ElementType ElementType => ElementType.TableRow;
        public TableCellCollection Cells { get; }
        internal override IEnumerable<Element> Children => Cells;
    }

    public class TableCell : Element
    {
        public TableCell(DocumentModel document) : base(document) { Blocks = new BlockCollection(this); }
        public override ElementType ElementType => ElementType.TableCell;
        public BlockCollection Blocks { get; }
        internal int ColumnSpan { get; set; } = 1;
        internal override IEnumerable<Element> Children => Blocks;
    }
}
