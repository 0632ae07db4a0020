// Stand-in for Aspose.Words (paid licence, not to be used here): character, paragraph, border, shading,
// page and style formatting kept on the nodes and written out by the .docx writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Aspose.Words
{
    public enum ParagraphAlignment { Left, Center, Right, Justify }
    public enum Underline { None, Single }
    public enum LineStyle { None, Single, Double }
    enum BorderType { Bottom, Left, Right, Top, Horizontal, Vertical }
    enum StyleType { Paragraph, Character, Table, List }
    public enum StyleIdentifier { Normal = 0, Heading1 = 1, Heading2, Heading3, Heading4, Heading5, Heading6, Heading7, Heading8, Heading9, Title = 62, User = 4094 }
    public enum SectionStart { Continuous, NewColumn, NewPage, EvenPage, OddPage }
    public enum HeightRule { AtLeast, Exactly, Auto }
    public enum NumberStyle { Arabic = 0, None = 255, Bullet = 23 }

    public abstract class Format
    {
        internal object MemberwiseCopy() => MemberwiseClone();
    }

    public class Font : Format
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool StrikeThrough { get; set; }
        public double Size { get; set; } = 11;
        public string Name { get; set; } = "Calibri";
        public Color Color { get; set; } = Color.Empty;
        public Color HighlightColor { get; set; } = Color.Empty;
        public Underline Underline { get; set; }
        public Color UnderlineColor { get; set; } = Color.Empty;
        public Style Style { get; set; }
        internal Font Copy() => (Font)MemberwiseClone();
        public void ClearFormatting() { var f = new Font(); Bold = f.Bold; Italic = f.Italic; StrikeThrough = false; Size = f.Size; Name = f.Name; Color = HighlightColor = UnderlineColor = Color.Empty; Underline = Underline.None; Style = null; }
    }

    public class ParagraphFormat : Format
    {
        Style style;
        public StyleIdentifier StyleIdentifier { get => Style.IdOf(EffectiveStyleName); set { style = null; styleName = null; styleId = value; } }
        internal StyleIdentifier styleId = StyleIdentifier.Normal;
        public string StyleName { get => style?.Name ?? Style.NameOf(styleId); set { style = null; styleName = value; } }
        internal string styleName;
        public Style Style { get => style; set => style = value; }
        internal string EffectiveStyleName => style?.Name ?? styleName ?? Style.NameOf(styleId);
        public ParagraphAlignment Alignment { get; set; }
        public double FirstLineIndent { get; set; }
        public double LeftIndent { get; set; }
        public double SpaceBefore { get; set; }
        public double SpaceAfter { get; set; }
        public bool SpaceAfterAuto { get; set; }
        public bool IsHeading => EffectiveStyleName.StartsWith("Heading", StringComparison.Ordinal);
        public bool IsListItem { get; internal set; }
        internal ParagraphFormat Copy() => (ParagraphFormat)MemberwiseClone();
        public void ClearFormatting() { style = null; styleName = null; styleId = StyleIdentifier.Normal; Alignment = ParagraphAlignment.Left; FirstLineIndent = LeftIndent = SpaceBefore = SpaceAfter = 0; SpaceAfterAuto = false; }
    }

    public class Style
    {
        internal Style(string name, StyleType type) { Name = name; Type = type; }
        public string Name { get; set; }
        internal StyleType Type { get; }
        public StyleIdentifier StyleIdentifier => IdOf(Name);
        internal static StyleIdentifier IdOf(string name) => Enum.TryParse(name.Replace(" ", ""), out StyleIdentifier id) && Enum.IsDefined(typeof(StyleIdentifier), id) ? id : StyleIdentifier.User;
        public Font Font { get; } = new Font();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        internal static string NameOf(StyleIdentifier id) => id >= StyleIdentifier.Heading1 && id <= StyleIdentifier.Heading9 ? "Heading " + (int)id : id.ToString();
    }

    public class StyleCollection : IEnumerable<Style>
    {
        internal readonly List<Style> items = new List<Style>();
        /// <summary>
        /// A new collection holds only the Normal style in this stub, whereas a new Aspose.Words
        /// document also holds other built-in styles, such as Default Paragraph Font.
        /// </summary>
        internal StyleCollection() { Add(StyleType.Paragraph, "Normal"); }
        public int Count => items.Count;
        public Style this[string name] => items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public Style this[StyleIdentifier sti] => this[Style.NameOf(sti)] ?? Add(StyleType.Paragraph, Style.NameOf(sti));
        public Style this[int index] => items[index];
        internal Style Add(StyleType type, string name) { var s = new Style(name, type); items.Add(s); return s; }
        public IEnumerator<Style> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Border : Format
    {
        public LineStyle LineStyle { get; set; }
        public double LineWidth { get; set; } = 0.5;
        public Color Color { get; set; } = Color.Empty;
        public void ClearFormatting() { LineStyle = LineStyle.None; LineWidth = 0.5; Color = Color.Empty; }
    }

    public class BorderCollection : IEnumerable<Border>
    {
        internal Border[] items = Enumerable.Range(0, 6).Select(i => new Border()).ToArray();
        internal Border this[BorderType type] => items[(int)type];
        public Border Top => items[(int)BorderType.Top];
        public Border Bottom => items[(int)BorderType.Bottom];
        public Border Left => items[(int)BorderType.Left];
        public Border Right => items[(int)BorderType.Right];
        internal Border Horizontal => items[(int)BorderType.Horizontal];
        internal Border Vertical => items[(int)BorderType.Vertical];
        public LineStyle LineStyle { get => Top.LineStyle; set { foreach (var b in items) b.LineStyle = value; } }
        public double LineWidth { get => Top.LineWidth; set { foreach (var b in items) b.LineWidth = value; } }
        public Color Color { get => Top.Color; set { foreach (var b in items) b.Color = value; } }
        public void ClearFormatting() { foreach (var b in items) b.ClearFormatting(); }
        internal BorderCollection Copy() => new BorderCollection { items = items.Select(b => (Border)b.MemberwiseCopy()).ToArray() };
        public IEnumerator<Border> GetEnumerator() => ((IEnumerable<Border>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Shading : Format
    {
        public Color BackgroundPatternColor { get; set; } = Color.Empty;
        public void ClearFormatting() { BackgroundPatternColor = Color.Empty; }
    }

    public class PageSetup : Format
    {
        public double PageWidth { get; set; } = 612;
        public double PageHeight { get; set; } = 792;
        public double LeftMargin { get; set; } = 72;
        public double RightMargin { get; set; } = 72;
        public double TopMargin { get; set; } = 72;
        public double BottomMargin { get; set; } = 72;
        public double HeaderDistance { get; set; } = 36;
        public double FooterDistance { get; set; } = 36;
        public SectionStart SectionStart { get; set; } = SectionStart.NewPage;
    }
}
