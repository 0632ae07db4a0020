// Stand-in for Aspose.Words (paid licence, not to be used here): tables, rows and cells with their
// formats, merged cells, borders and shading; auto-fit only records the choice (no layout engine).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Aspose.Words.Tables
{
    public enum CellMerge { None, First, Previous }
    public enum AutoFitBehavior { AutoFitToContents, AutoFitToWindow, FixedColumnWidths }
    /// <summary>
    /// PreferredWidthType is internal in this stub, where Aspose.Words makes it public along with
    /// PreferredWidth.Type, so callers of the stub cannot read what kind of width a PreferredWidth
    /// holds.
    /// </summary>
    enum PreferredWidthType { Auto, Percent, Points }

    public sealed class PreferredWidth
    {
        PreferredWidth(PreferredWidthType type, double value) { Type = type; Value = value; }
        public static readonly PreferredWidth Auto = new PreferredWidth(PreferredWidthType.Auto, 0);
        internal PreferredWidthType Type { get; }
        public double Value { get; }
        public static PreferredWidth FromPercent(double percent) => new PreferredWidth(PreferredWidthType.Percent, percent);
        public static PreferredWidth FromPoints(double points) => new PreferredWidth(PreferredWidthType.Points, points);
    }

    public class TableCollection : NodeCollection<Table> { internal TableCollection(CompositeNode p) : base(p) { } }
    public class RowCollection : NodeCollection<Row> { internal RowCollection(CompositeNode p) : base(p) { } }
    public class CellCollection : NodeCollection<Cell> { internal CellCollection(CompositeNode p) : base(p) { } }

    public class Table : CompositeNode
    {
        public Table(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Table;
        public RowCollection Rows => new RowCollection(this);
        public bool AllowAutoFit { get; set; } = true;
        public PreferredWidth PreferredWidth { get; set; } = PreferredWidth.Auto;
        public double LeftIndent { get; set; }
        public double LeftPadding { get; set; } = 5.4;
        public double RightPadding { get; set; } = 5.4;
        internal AutoFitBehavior? Fit;
        internal BorderCollection Borders = new BorderCollection();

        /// <summary>
        /// Only the chosen behaviour, the auto-fit flag and, for a fit to the window, a 100 percent
        /// preferred width are set. Aspose.Words also updates the table layout, and for a fit to
        /// contents it removes the preferred widths of the table and of all its cells. This stub
        /// leaves those widths as they are.
        /// </summary>
        public void AutoFit(AutoFitBehavior behavior)
        {
            Fit = behavior;
            AllowAutoFit = behavior != AutoFitBehavior.FixedColumnWidths;
            if (behavior == AutoFitBehavior.AutoFitToWindow) PreferredWidth = PreferredWidth.FromPercent(100);
        }

        public void ClearBorders()
        {
            Borders.ClearFormatting();
            foreach (var c in All<Cell>().Where(c => c.GetAncestor(NodeType.Table) == this)) c.CellFormat.Borders.ClearFormatting();
        }

        public void SetBorders(LineStyle lineStyle, double lineWidth, Color color)
        {
            foreach (var b in Borders) { b.LineStyle = lineStyle; b.LineWidth = lineWidth; b.Color = color; }
        }

        internal override Node CloneTo(Document target, bool deep)
        {
            var t = (Table)base.CloneTo(target, deep);
            t.Borders = Borders.Copy();
            return t;
        }
    }

    public class Row : CompositeNode
    {
        public Row(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Row;
        public CellCollection Cells => new CellCollection(this);
        public RowFormat RowFormat { get; internal set; } = new RowFormat();
        internal override Node CloneTo(Document target, bool deep)
        {
            var r = (Row)base.CloneTo(target, deep);
            r.RowFormat = (RowFormat)RowFormat.MemberwiseCopy();
            return r;
        }
    }

    public class Cell : Story
    {
        public Cell(DocumentBase doc) : base(doc) { }
        public override NodeType NodeType => NodeType.Cell;
        public CellFormat CellFormat { get; internal set; } = new CellFormat();
        internal override string GetText() => base.GetText().TrimEnd('\r', '\a') + "\a";
        internal override Node CloneTo(Document target, bool deep)
        {
            var c = (Cell)base.CloneTo(target, deep);
            c.CellFormat = CellFormat.Copy();
            return c;
        }
    }

    public class RowFormat : Format
    {
        public double Height { get; set; }
        public HeightRule HeightRule { get; set; } = HeightRule.Auto;
        public bool AllowBreakAcrossPages { get; set; } = true;
        public bool HeadingFormat { get; set; }
        public void ClearFormatting() { Height = 0; HeightRule = HeightRule.Auto; AllowBreakAcrossPages = true; HeadingFormat = false; }
    }

    public class CellFormat : Format
    {
        public double Width { get; set; }
        public PreferredWidth PreferredWidth { get; set; } = PreferredWidth.Auto;
        public CellMerge HorizontalMerge { get; set; }
        /// <summary>
        /// VerticalMerge, TopPadding and BottomPadding are internal in this stub but public in
        /// Aspose.Words.
        /// </summary>
        internal CellMerge VerticalMerge { get; set; }
        public double LeftPadding { get; set; } = 5.4;
        public double RightPadding { get; set; } = 5.4;
        internal double TopPadding { get; set; }
        internal double BottomPadding { get; set; }
        public Shading Shading { get; private set; } = new Shading();
        public BorderCollection Borders { get; private set; } = new BorderCollection();
        public void SetPaddings(double left, double top, double right, double bottom) { LeftPadding = left; TopPadding = top; RightPadding = right; BottomPadding = bottom; }
        public void ClearFormatting() { var c = new CellFormat(); Width = 0; PreferredWidth = c.PreferredWidth; HorizontalMerge = VerticalMerge = CellMerge.None; LeftPadding = RightPadding = 5.4; TopPadding = BottomPadding = 0; Shading.ClearFormatting(); Borders.ClearFormatting(); }
        internal CellFormat Copy()
        {
            var c = (CellFormat)MemberwiseClone();
            c.Shading = (Shading)Shading.MemberwiseCopy();
            c.Borders = Borders.Copy();
            return c;
        }
    }
}
