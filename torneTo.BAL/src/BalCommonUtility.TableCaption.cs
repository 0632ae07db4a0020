using Aspose.Words;

namespace torneTo.BAL
{
    public static partial class BalCommonUtility
    {
        /// <summary>The name of the work item type field: the reference name, and the display name older servers give.</summary>
        public static class WorkItemReferenceNames
        {
            public const string WorkItemType = "System.WorkItemType";
            public const string WorkItemTypeOld = "Work Item Type";
        }

        /// <summary>
        /// The caption paragraph of a table: the paragraph before it, else the one after it, when
        /// IsCaptoinParagraph takes it for a caption. isNextSibling tells the caption follows the
        /// table; isContainsCaptionInAttributesOfBothSibling that both neighbours are captions.
        /// </summary>
        internal static Paragraph FindTableCaptionParagraph(Aspose.Words.Tables.Table table, out bool isNextSibling, out bool isContainsCaptionInAttributesOfBothSibling)
        {
            Paragraph previous = table.PreviousSibling as Paragraph;
            Paragraph next = table.NextSibling as Paragraph;
            bool isPreviousCaption = previous != null && IsCaptoinParagraph(previous, false);
            bool isNextCaption = next != null && IsCaptoinParagraph(next, true);
            isContainsCaptionInAttributesOfBothSibling = isPreviousCaption && isNextCaption;
            isNextSibling = !isPreviousCaption && isNextCaption;
            return isPreviousCaption ? previous : (isNextCaption ? next : null);
        }
    }
}
