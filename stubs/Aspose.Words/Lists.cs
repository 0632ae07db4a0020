// Stand-in for Aspose.Words (paid licence, not to be used here): bulleted and numbered lists, their levels
// and the list formatting of paragraphs, written out as .docx numbering.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words.Lists
{
    public enum ListTemplate { BulletDefault, BulletTick, NumberDefault }
    public enum ListTrailingCharacter { Tab, Space, Nothing }
    public enum ListLevelAlignment { Left, Center, Right }

    public class ListLevel
    {
        internal ListLevel(int level, bool bullet, string bulletChar)
        {
            NumberStyle = bullet ? NumberStyle.Bullet : NumberStyle.Arabic;
            NumberFormat = bullet ? bulletChar : (char)level + ".";
            TextPosition = 36 * (level + 1);
            NumberPosition = TextPosition - 18;
        }
        public NumberStyle NumberStyle { get; set; }
        /// <summary>The level text; characters 0 to 8 stand for the numbers of levels 1 to 9.</summary>
        public string NumberFormat { get; set; }
        public double NumberPosition { get; set; }
        public double TextPosition { get; set; }
        public ListTrailingCharacter TrailingCharacter { get; set; }
        public ListLevelAlignment Alignment { get; set; }
        public Font Font { get; } = new Font();
    }

    public class List
    {
        internal List(int id, ListTemplate template)
        {
            // Bulleted levels use a plain Unicode bullet or tick here with the default font,
            // whereas Aspose.Words uses a Symbol-font bullet for its default bullet list.
            var ch = template == ListTemplate.BulletTick ? "\u2713" : "\u2022";
            ListLevels = Enumerable.Range(0, 9).Select(i => new ListLevel(i, template != ListTemplate.NumberDefault, ch)).ToList();
        }
        internal IList<ListLevel> ListLevels { get; }
    }

    public class ListCollection : IEnumerable<List>
    {
        readonly List<List> items = new List<List>();
        public int Count => items.Count;
        public List this[int index] => items[index];
        public List Add(ListTemplate listTemplate) { var l = new List(items.Count + 1, listTemplate); items.Add(l); return l; }
        internal void Take(List list) { if (list != null && !items.Contains(list)) items.Add(list); }
        public IEnumerator<List> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ListFormat
    {
        readonly Paragraph owner;
        List list;
        internal ListFormat(Paragraph owner) { this.owner = owner; }
        public List List
        {
            get => list;
            set { list = value; owner.ParagraphFormat.IsListItem = value != null; owner.Document?.Lists.Take(value); }
        }
        public int ListLevelNumber { get; set; }
        public ListLevel ListLevel => list?.ListLevels[ListLevelNumber];
        public bool IsListItem => list != null;
        public void RemoveNumbers() { List = null; ListLevelNumber = 0; }
        public void ListIndent() { if (ListLevelNumber < 8) ListLevelNumber++; }
        public void ListOutdent() { if (ListLevelNumber > 0) ListLevelNumber--; }
    }
}
