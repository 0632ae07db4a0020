// Stand-in for Aspose.Words (paid licence, not to be used here): the document node tree
// (Document, Section, Body, HeaderFooter, Paragraph, Run, tables, shapes, bookmarks, fields) kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public enum NodeType { Document, Section, Body, HeaderFooter, Paragraph, Run, Table, Row, Cell, Shape, FieldStart, BookmarkStart, BookmarkEnd }

    public abstract class Node
    {
        internal Document doc;
        protected Node(DocumentBase doc) { this.doc = doc as Document; }
        public abstract NodeType NodeType { get; }
        public CompositeNode ParentNode { get; internal set; }
        public Document Document => doc ?? this as Document;
        public Node PreviousSibling => Sibling(-1);
        public Node NextSibling => Sibling(1);
        public Range Range => new Range(this);
        Node Sibling(int d)
        {
            if (ParentNode == null) return null;
            int i = ParentNode.Children.IndexOf(this) + d;
            return i >= 0 && i < ParentNode.Children.Count ? ParentNode.Children[i] : null;
        }
        public CompositeNode GetAncestor(NodeType type)
        {
            for (var p = ParentNode; p != null; p = p.ParentNode) if (p.NodeType == type) return p;
            return null;
        }
        public void Remove() { ParentNode?.RemoveChild(this); }
        internal virtual string GetText() => string.Empty;
        public string ToString(SaveFormat format) => format == SaveFormat.Text ? GetText().Replace("\a", "\r").Replace("\r", "\r\n").Replace("\f", "") : GetText();
        public Node Clone(bool isCloneChildren) => CloneTo(doc, isCloneChildren);
        internal virtual Node CloneTo(Document target, bool deep)
        {
            var n = (Node)MemberwiseClone();
            n.doc = target; n.ParentNode = null;
            return n;
        }
    }

    public abstract class CompositeNode : Node, IEnumerable<Node>
    {
        internal List<Node> Children = new List<Node>();
        protected CompositeNode(DocumentBase doc) : base(doc) { }
        public NodeCollection ChildNodes => new NodeCollection(Children);
        internal Node FirstChild => Children.FirstOrDefault();
        internal Node LastChild => Children.LastOrDefault();
        public bool HasChildNodes => Children.Count > 0;
        internal override string GetText() => string.Concat(Children.Select(c => c.GetText()));
        public Node AppendChild(Node n) { Detach(n); return Insert(n, Children.Count); }
        internal Node InsertAfter(Node n, Node refNode) { Detach(n); return Insert(n, refNode == null ? 0 : Children.IndexOf(refNode) + 1); }
        internal Node InsertBefore(Node n, Node refNode) { Detach(n); return Insert(n, refNode == null ? Children.Count : Children.IndexOf(refNode)); }
        internal Node RemoveChild(Node n) { Children.Remove(n); n.ParentNode = null; return n; }
        public Node ReplaceChild(Node newChild, Node oldChild) { InsertBefore(newChild, oldChild); return RemoveChild(oldChild); }
        static void Detach(Node n) => n.ParentNode?.RemoveChild(n);
        Node Insert(Node n, int i)
        {
            // Any node type is accepted under any parent, and a node from another document is
            // silently moved to this one; Aspose.Words throws for a child type that is not allowed
            // at that place and for a node from a different document that has not been imported.
            Children.Insert(i, n); n.ParentNode = this; n.doc = Document ?? n.doc;
            return n;
        }
        public NodeCollection GetChildNodes(NodeType type, bool isDeep) => new NodeCollection(Descendants(isDeep).Where(n => n.NodeType == type));
        internal IEnumerable<Node> Descendants(bool deep)
        {
            foreach (var c in Children.ToList())
            {
                yield return c;
                if (deep && c is CompositeNode cn) foreach (var d in cn.Descendants(true)) yield return d;
            }
        }
        internal IEnumerable<T> All<T>() where T : Node => Descendants(true).OfType<T>();
        internal override Node CloneTo(Document target, bool deep)
        {
            var n = (CompositeNode)base.CloneTo(target, deep);
            n.Children = new List<Node>();
            if (deep) foreach (var c in Children) n.AppendChild(c.CloneTo(target, true));
            return n;
        }
        public IEnumerator<Node> GetEnumerator() => Children.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NodeCollection : IEnumerable<Node>
    {
        readonly List<Node> items;
        /// <summary>
        /// The nodes are copied into a list when the collection is built, so later inserts and
        /// removals in the tree are not seen through it; Aspose.Words node collections are live.
        /// </summary>
        internal NodeCollection(IEnumerable<Node> nodes) { items = nodes.ToList(); }
        public int Count => items.Count;
        public Node this[int index] => items[index < 0 ? items.Count + index : index];
        public IEnumerator<Node> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NodeCollection<T> : IEnumerable<T> where T : Node
    {
        readonly CompositeNode parent;
        readonly List<T> items;
        internal NodeCollection(CompositeNode parent) { this.parent = parent; items = parent.Children.OfType<T>().ToList(); }
        public int Count => items.Count;
        public T this[int index] => items[index < 0 ? items.Count + index : index];
        public void Add(T node) => parent.AppendChild(node);
        public void Insert(int index, T node) => parent.InsertBefore(node, index < Count ? items[index] : null);
        public void Remove(T node) => parent.RemoveChild(node);
        public void Clear() { foreach (var n in items) parent.RemoveChild(n); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SectionCollection : NodeCollection<Section> { internal SectionCollection(CompositeNode p) : base(p) { } }
    public class ParagraphCollection : NodeCollection<Paragraph> { internal ParagraphCollection(CompositeNode p) : base(p) { } }
    public class RunCollection : NodeCollection<Run> { internal RunCollection(CompositeNode p) : base(p) { } }

    public class Section : CompositeNode
    {
        public Section(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Section;
        public PageSetup PageSetup { get; private set; } = new PageSetup();
        public Body Body => Children.OfType<Body>().FirstOrDefault();
        internal HeaderFooterCollection HeadersFooters => new HeaderFooterCollection(this);
        public HeaderFooterCollection Headers => HeadersFooters;
        internal override Node CloneTo(Document target, bool deep)
        {
            var s = (Section)base.CloneTo(target, deep);
            s.PageSetup = (PageSetup)PageSetup.MemberwiseCopy();
            return s;
        }
    }

    public abstract class Story : CompositeNode
    {
        protected Story(DocumentBase doc) : base(doc) { }
        public ParagraphCollection Paragraphs => new ParagraphCollection(this);
        public TableCollection Tables => new TableCollection(this);
        public Paragraph FirstParagraph => Children.OfType<Paragraph>().FirstOrDefault();
        internal Paragraph LastParagraph => Children.OfType<Paragraph>().LastOrDefault();
        internal void EnsureMinimum() { if (LastParagraph == null) AppendChild(new Paragraph(doc)); }
    }

    public class Body : Story
    {
        public Body(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Body;
    }

    public enum HeaderFooterType { HeaderEven, HeaderPrimary, FooterEven, FooterPrimary, HeaderFirst, FooterFirst }

    public class HeaderFooter : Story
    {
        public HeaderFooter(DocumentBase doc, HeaderFooterType type) : base(doc) { HeaderFooterType = type; }
        public override NodeType NodeType => NodeType.HeaderFooter;
        public HeaderFooterType HeaderFooterType { get; }
        internal bool IsHeader => HeaderFooterType == HeaderFooterType.HeaderPrimary || HeaderFooterType == HeaderFooterType.HeaderFirst || HeaderFooterType == HeaderFooterType.HeaderEven;
    }

    public class HeaderFooterCollection : NodeCollection<HeaderFooter>
    {
        internal HeaderFooterCollection(CompositeNode p) : base(p) { }
        public HeaderFooter this[HeaderFooterType type] => this.FirstOrDefault(h => h.HeaderFooterType == type);
    }

    public class Paragraph : CompositeNode
    {
        public Paragraph(DocumentBase doc) : base(doc) { ListFormat = new ListFormat(this); }
        public override NodeType NodeType => NodeType.Paragraph;
        public ParagraphFormat ParagraphFormat { get; private set; } = new ParagraphFormat();
        public ListFormat ListFormat { get; private set; }
        internal Font ParagraphBreakFont = new Font();
        internal bool StyleSeparator;
        public RunCollection Runs => new RunCollection(this);
        public bool IsListItem => ListFormat.IsListItem;
        public Story ParentStory => (Story)(GetAncestor(NodeType.Body) ?? GetAncestor(NodeType.HeaderFooter));
        internal override string GetText() => base.GetText() + (ParentNode is Cell && NextSibling == null ? "\a" : "\r");
        internal override Node CloneTo(Document target, bool deep)
        {
            var p = (Paragraph)base.CloneTo(target, deep);
            p.ParagraphFormat = ParagraphFormat.Copy();
            p.ParagraphBreakFont = ParagraphBreakFont.Copy();
            p.ListFormat = new ListFormat(p) { List = ListFormat.List, ListLevelNumber = ListFormat.ListLevelNumber };
            return p;
        }
    }

    public class Run : Node
    {
        public Run(DocumentBase doc) : base(doc) { }
        public Run(DocumentBase doc, string text) : base(doc) { Text = text; }
        public override NodeType NodeType => NodeType.Run;
        public string Text { get; set; } = string.Empty;
        public Font Font { get; private set; } = new Font();
        internal Font SetFont(Font f) => Font = f;
        internal override string GetText() => Text;
        internal override Node CloneTo(Document target, bool deep)
        {
            var r = (Run)base.CloneTo(target, deep);
            r.Font = Font.Copy();
            return r;
        }
    }

    public class BookmarkStart : Node
    {
        public BookmarkStart(DocumentBase doc, string name) : base(doc) { Name = name; }
        public override NodeType NodeType => NodeType.BookmarkStart;
        public string Name { get; set; }
    }

    public class BookmarkEnd : Node
    {
        public BookmarkEnd(DocumentBase doc, string name) : base(doc) { Name = name; }
        public override NodeType NodeType => NodeType.BookmarkEnd;
        public string Name { get; set; }
    }

    /// <summary>Text and fields of a node.</summary>
    public class Range
    {
        readonly Node node;
        internal Range(Node node) { this.node = node; }
                public FieldCollection Fields => new FieldCollection(node is CompositeNode c ? c.All<FieldStart>().Select(f => f.Field) : node is FieldStart fs ? new[] { fs.Field } : new Field[0]);
    }

    public class ControlChar
    {
        public const string LineBreak = "\v";
        public const string PageBreak = "\f";
        public const string ParagraphBreak = "\r";
        public const string Cell = "\a";
    }
}
