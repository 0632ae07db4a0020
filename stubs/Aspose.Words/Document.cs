// Stand-in for Aspose.Words (paid licence, not to be used here): Document (load .docx or HTML, save .docx,
// plain HTML, text and a text-only PDF), License, document properties, fields, shapes, load and save options,
// and the page-layout classes as plain stand-ins (no layout engine is rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Aspose.Words.Loading;
using Aspose.Words.Properties;
using Aspose.Words.Saving;

namespace Aspose.Words
{
    public enum SaveFormat { Unknown, Docx, Html, Pdf, Text }
    public enum LoadFormat { Auto, Docx, Html }
    public enum ImportFormatMode { UseDestinationStyles, KeepSourceFormatting }
    public enum BreakType { ParagraphBreak, PageBreak, LineBreak, SectionBreakContinuous, SectionBreakNewPage }

    public abstract class DocumentBase : CompositeNode
    {
        protected DocumentBase() : base(null) { }
        public StyleCollection Styles { get; } = new StyleCollection();
        public ListCollection Lists { get; } = new ListCollection();
        /// <summary>The styles part of the .docx this document was loaded from, written back on save.</summary>
        internal string SourceStyles;

        public Node ImportNode(Node srcNode, bool isImportChildren) => ImportNode(srcNode, isImportChildren, ImportFormatMode.UseDestinationStyles);
        /// <summary>
        /// The import mode is ignored here. Each paragraph style that is missing from this document
        /// is added by name only, with no formatting. Aspose.Words instead copies the source style
        /// definitions or keeps the source formatting, as the mode asks.
        /// </summary>
        public Node ImportNode(Node srcNode, bool isImportChildren, ImportFormatMode importFormatMode)
        {
            var n = srcNode.CloneTo((Document)this, isImportChildren);
            var nodes = n is CompositeNode c ? c.Descendants(true).Prepend(n) : new[] { n };
            foreach (var p in nodes.OfType<Paragraph>())
            {
                Lists.Take(p.ListFormat.List);
                var name = p.ParagraphFormat.EffectiveStyleName;
                if (Styles[name] == null) Styles.Add(StyleType.Paragraph, name);
            }
            return n;
        }
    }

    public class Document : DocumentBase
    {
        public Document() { EnsureMinimum(); }
        public Document(string fileName) : this(fileName, null) { }
        public Document(string fileName, LoadOptions loadOptions) { using (var s = File.OpenRead(fileName)) Load(s, loadOptions, fileName); }
        public Document(Stream stream) : this(stream, null) { }
        public Document(Stream stream, LoadOptions loadOptions) { Load(stream, loadOptions, null); }

        void Load(Stream stream, LoadOptions options, string fileName)
        {
            var ms = new MemoryStream(); stream.CopyTo(ms); ms.Position = 0;
            // Any content that does not start with the zip signature is read as HTML, so .doc,
            // .rtf or plain-text input goes through the HTML reader. Aspose.Words detects those
            // formats and loads each one as itself.
            bool zip = ms.Length > 1 && ms.GetBuffer()[0] == 'P' && ms.GetBuffer()[1] == 'K';
            if (zip && options?.LoadFormat != LoadFormat.Html) DocxReader.Read(this, ms);
            else
            {
                EnsureMinimum();
                new DocumentBuilder(this).InsertHtml(HtmlReader.Decode(ms.ToArray(), (options as HtmlLoadOptions)?.Encoding));
            }
            EnsureMinimum();
        }

        internal void EnsureMinimum()
        {
            if (FirstSection == null) AppendChild(new Section(this));
            foreach (var s in Sections) { if (s.Body == null) s.AppendChild(new Body(this)); s.Body.EnsureMinimum(); }
        }

        public override NodeType NodeType => NodeType.Document;
        public SectionCollection Sections => new SectionCollection(this);
        public Section FirstSection => Children.OfType<Section>().FirstOrDefault();
        internal Section LastSection => Children.OfType<Section>().LastOrDefault();
        public BuiltInDocumentProperties BuiltInDocumentProperties { get; } = new BuiltInDocumentProperties();
        public CustomDocumentProperties CustomDocumentProperties { get; } = new CustomDocumentProperties();

        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            foreach (var s in srcDoc.Sections) AppendChild(ImportNode(s, true, importFormatMode));
        }

        /// <summary>Updates DOCPROPERTY results from the document properties and numbers SEQ fields;
        /// fields that need page layout (PAGE, NUMPAGES, TOC) keep their stored results.</summary>
        public void UpdateFields()
        {
            var seq = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in All<FieldStart>().Select(s => s.Field))
            {
                var args = System.Text.RegularExpressions.Regex.Matches(f.Code, "\"[^\"]*\"|\\S+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value.Trim('"')).ToList();
                if (args.Count < 2) continue;
                if (f.Type == FieldType.FieldDocProperty && (BuiltInDocumentProperties[args[1]] ?? CustomDocumentProperties[args[1]]) is DocumentProperty p) f.Result = p.ToString();
                else if (f.Type == FieldType.FieldSequence) { seq.TryGetValue(args[1], out var n); f.Result = (seq[args[1]] = n + 1).ToString(); }
            }
        }
        /// <summary>Stand-in: there is no page layout engine.</summary>
        public void UpdatePageLayout() { }

        public void Save(string fileName) => Save(fileName, FormatOf(fileName));
        public void Save(string fileName, SaveFormat saveFormat) { using (var f = File.Create(fileName)) Save(f, saveFormat); }
        public void Save(string fileName, SaveOptions saveOptions) { using (var f = File.Create(fileName)) Save(f, saveOptions); }
        /// <summary>
        /// Only the format is taken from the options, so settings such as ExportImagesAsBase64 or
        /// OpenHyperlinksInNewWindow have no effect here, unlike Aspose.Words, which applies them.
        /// </summary>
        public void Save(Stream stream, SaveOptions saveOptions) => Save(stream, saveOptions.SaveFormat);
        public void Save(Stream stream, SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.Html: Write(stream, HtmlWriter.Write(this)); break;
                case SaveFormat.Text: Write(stream, ToString(SaveFormat.Text)); break;
                // The PDF holds only the plain text, 50 lines to a Letter-size page in 10-point
                // Helvetica, with every character from code 127 up shown as '?'. Aspose.Words
                // renders the laid-out pages with their formatting and images.
                case SaveFormat.Pdf: PdfWriter.Write(this, stream); break;
                default: DocxWriter.Write(this, stream); break;
            }
        }

        static void Write(Stream s, string text) { var b = Encoding.UTF8.GetBytes(text); s.Write(b, 0, b.Length); }

        /// <summary>
        /// Only .pdf, .htm, .html and .txt are recognised, and any other extension, .doc and .rtf
        /// included, gives a .docx package. Aspose.Words saves such extensions in their own
        /// formats.
        /// </summary>
        static SaveFormat FormatOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".pdf": return SaveFormat.Pdf;
                case ".htm": case ".html": return SaveFormat.Html;
                case ".txt": return SaveFormat.Text;
                default: return SaveFormat.Docx;
            }
        }
    }

    /// <summary>Stand-in for the licence: SetLicense is accepted as called and sets nothing.</summary>
    public class License
    {
        /// <summary>
        /// No licence is read or checked, so a missing or invalid licence raises no error here.
        /// Aspose.Words throws in that case.
        /// </summary>
        public void SetLicense(string licenseName) { }
        public void SetLicense(Stream stream) { }
    }

    /// <summary>Plain stand-in for the PDF renderer: writes the document's text, one line per paragraph.</summary>
    static class PdfWriter
    {
        internal static void Write(Document doc, Stream stream)
        {
            var lines = doc.ToString(SaveFormat.Text).Replace("\r\n", "\n").Replace('\v', '\n').Replace('\a', ' ').Split('\n');
            var pages = lines.Select((l, i) => new { l, i }).GroupBy(x => x.i / 50, x => x.l).ToList();
            var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<int>();
            foreach (var page in pages)
            {
                var sb = new StringBuilder("BT /F1 10 Tf 50 760 Td 14 TL");
                foreach (var l in page) sb.Append(" (").Append(new string(l.Select(c => c < 127 ? c : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
                sb.Append(" ET");
                objs.Add("<< /Length " + sb.Length + " >>\nstream\n" + sb + "\nendstream");
                objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objs.Count + " 0 R >>");
                kids.Add(objs.Count);
            }
            objs[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] /Count " + kids.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Count; i++) { offsets.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF");
            var b = Encoding.ASCII.GetBytes(pdf.ToString());
            stream.Write(b, 0, b.Length);
        }
    }
}

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public LoadFormat LoadFormat { get; set; }
        public Encoding Encoding { get; set; }
    }
    public class HtmlLoadOptions : LoadOptions { public HtmlLoadOptions() { LoadFormat = LoadFormat.Html; } }
}

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions { public abstract SaveFormat SaveFormat { get; set; } }

    public class PdfSaveOptions : SaveOptions
    {
        public override SaveFormat SaveFormat { get => SaveFormat.Pdf; set { } }
        public bool OpenHyperlinksInNewWindow { get; set; }
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions() { }
        /// <summary>
        /// The argument is ignored and SaveFormat stays Html even when Mhtml or Epub is passed,
        /// unlike Aspose.Words, which saves in the format given here.
        /// </summary>
        public HtmlSaveOptions(SaveFormat saveFormat) { }
        public override SaveFormat SaveFormat { get => SaveFormat.Html; set { } }
        public bool ExportImagesAsBase64 { get; set; }
        public bool PrettyFormat { get; set; }
        public bool ExportOriginalUrlForLinkedImages { get; set; }
        public bool ExportRoundtripInformation { get; set; }
    }
}

namespace Aspose.Words.Properties
{
    public enum PropertyType { Boolean, DateTime, Double, Number, String }

    public class DocumentProperty
    {
        object value;
        internal DocumentProperty(string name, object value) { Name = name; this.value = value; }
        public string Name { get; }
        public object Value { get => value; set => this.value = value; }
        public PropertyType Type => value is bool ? PropertyType.Boolean : value is DateTime ? PropertyType.DateTime : value is double ? PropertyType.Double : value is int ? PropertyType.Number : PropertyType.String;
        public override string ToString() => value is DateTime d ? d.ToString("s") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public abstract class DocumentPropertyCollection : IEnumerable<DocumentProperty>
    {
        internal readonly List<DocumentProperty> items = new List<DocumentProperty>();
        public int Count => items.Count;
        public virtual DocumentProperty this[string name] => items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        public DocumentProperty this[int index] => items[index];
        public bool Contains(string name) => this[name] != null;
        public void Remove(string name) => items.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        public void Clear() => items.Clear();
        public IEnumerator<DocumentProperty> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal DocumentProperty Set(string name, object value)
        {
            var p = this[name];
            if (p == null) items.Add(p = new DocumentProperty(name, value)); else p.Value = value;
            return p;
        }
    }

    public class BuiltInDocumentProperties : DocumentPropertyCollection
    {
        internal static readonly string[] Names = { "Title", "Subject", "Author", "Keywords", "Comments", "Category", "Company", "Manager" };
        internal BuiltInDocumentProperties() { foreach (var n in Names) Set(n, string.Empty); }
        string Get(string n) => (string)this[n].Value;
        public string Title { get => Get("Title"); set => Set("Title", value); }
        public string Author { get => Get("Author"); set => Set("Author", value); }
    }

    public class CustomDocumentProperties : DocumentPropertyCollection
    {
        internal CustomDocumentProperties() { }
        public DocumentProperty Add(string name, string value) => Set(name, value);
        public DocumentProperty Add(string name, int value) => Set(name, value);
        public DocumentProperty Add(string name, double value) => Set(name, value);
        public DocumentProperty Add(string name, bool value) => Set(name, value);
        public DocumentProperty Add(string name, DateTime value) => Set(name, value);
    }
}

namespace Aspose.Words.Fields
{
    public enum FieldType { FieldNone, FieldHyperlink, FieldSequence, FieldDocProperty, FieldPage, FieldNumPages, FieldTOC, FieldRef, FieldOther }

    /// <summary>A field, kept as one node in the paragraph holding its code and last result.</summary>
    public class FieldStart : Node
    {
        internal FieldStart(DocumentBase doc, Field field) : base(doc) { Field = field; field.Start = this; }
        public override NodeType NodeType => NodeType.FieldStart;
        public Field Field { get; private set; }
        internal Font Font = new Font();
        internal override string GetText() => Field.Result;
        internal override Node CloneTo(Document target, bool deep)
        {
            var f = (FieldStart)base.CloneTo(target, deep);
            var copy = Field.Copy();
            copy.Start = f; f.Field = copy; f.Font = Font.Copy();
            return f;
        }
    }

    public class Field
    {
        internal Field(string code, string result) { Code = code.Trim(); Result = result ?? string.Empty; }
        internal static Field Create(string code, string result)
        {
            var c = code.Trim();
            return c.StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase) ? new FieldHyperlink(c, result) : new Field(c, result);
        }
        public FieldStart Start { get; internal set; }
        internal Field Copy() => (Field)MemberwiseClone();
        internal string Code;
        internal string Result { get; set; }
        public string DisplayResult => Result;
        public FieldType Type
        {
            get
            {
                var w = Code.Split(' ')[0].ToUpperInvariant();
                return w == "HYPERLINK" ? FieldType.FieldHyperlink : w == "SEQ" ? FieldType.FieldSequence : w == "DOCPROPERTY" ? FieldType.FieldDocProperty : w == "PAGE" ? FieldType.FieldPage : w == "NUMPAGES" ? FieldType.FieldNumPages : w == "TOC" ? FieldType.FieldTOC : w == "REF" ? FieldType.FieldRef : FieldType.FieldOther;
            }
        }
        public void Remove() => Start?.Remove();
    }

    public class FieldHyperlink : Field
    {
        internal FieldHyperlink(string code, string result) : base(code, result)
        {
            var m = System.Text.RegularExpressions.Regex.Matches(code, "(\\\\l\\s+)?\"([^\"]*)\"");
            foreach (System.Text.RegularExpressions.Match x in m) { if (x.Groups[1].Success) SubAddress = x.Groups[2].Value; else Address = x.Groups[2].Value; }
        }
        public string Address { get; set; }
        public string SubAddress { get; set; }
    }

    public class FieldCollection : IEnumerable<Field>
    {
        readonly List<Field> items;
        internal FieldCollection(IEnumerable<Field> fields) { items = fields.ToList(); }
        public int Count => items.Count;
        public Field this[int index] => items[index];
        public void Clear() { foreach (var f in items) f.Remove(); items.Clear(); }
        public void Remove(Field field) { field.Remove(); items.Remove(field); }
        public IEnumerator<Field> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Words.Drawing
{
    public enum WrapType { None, Inline, TopBottom, Square, Tight, Through }
    public enum HorizontalAlignment { None, Left, Center, Right }

    /// <summary>An inline picture.</summary>
    public class Shape : CompositeNode
    {
        internal Shape(DocumentBase doc, byte[] image) : base(doc) { ImageBytes = image; }
        public override NodeType NodeType => NodeType.Shape;
        internal byte[] ImageBytes;
        public double Width { get; set; }
        public double Height { get; set; }
        public string AlternativeText { get; set; } = string.Empty;
        public WrapType WrapType { get; set; } = WrapType.Inline;
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }
}

namespace Aspose.Words.Layout
{
    public enum LayoutEntityType { None, Page, Column, Row, Cell, Line, Span }

    /// <summary>Plain stand-in: no layout engine; the entity of a node is the node itself.</summary>
    public class LayoutCollector
    {
        public LayoutCollector(Document doc) { Document = doc; }
        public Document Document { get; }
        public object GetEntity(Node node) => node;
    }

    /// <summary>Plain stand-in: a row's rectangle is the sum of its cells' widths at the left margin.</summary>
    public class LayoutEnumerator
    {
        public LayoutEnumerator(Document doc) { Document = doc; }
        public Document Document { get; }
        public object Current { get; set; }
        public bool MoveParent(LayoutEntityType types)
        {
            var n = Current as Node;
            // Only LayoutEntityType.Row is handled, and any other type gives false. Aspose.Words
            // moves to the nearest parent entity of the given types.
            var row = types == LayoutEntityType.Row && n != null ? (n as Tables.Row ?? n.GetAncestor(NodeType.Row)) : null;
            if (row == null) return false;
            Current = row;
            return true;
        }
        public RectangleF Rectangle
        {
            get
            {
                var row = Current as Tables.Row;
                return row == null ? RectangleF.Empty : new RectangleF(0, 0, (float)row.Cells.Sum(c => c.CellFormat.Width), (float)row.RowFormat.Height);
            }
        }
    }
}

namespace Aspose.Words.Replacing { /// <summary>Holds the namespace the callers import.</summary>
    class FindReplaceOptions { } }
namespace Aspose.Words.BuildingBlocks { /// <summary>Holds the namespace the callers import.</summary>
    class BuildingBlock { } }
namespace Aspose.Words.Fonts { /// <summary>Holds the namespace the callers import.</summary>
    class FontSettings { } }
namespace Aspose.Words.Reporting { /// <summary>Holds the namespace the callers import.</summary>
    class ReportingEngine { } }
namespace Aspose.Words.Drawing.Charts { /// <summary>Holds the namespace the callers import.</summary>
    class Chart { } }
