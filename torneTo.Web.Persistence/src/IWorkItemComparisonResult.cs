namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Details of work item changes
    /// </summary>
    public interface IWorkItemComparisonResult
    {
        /// <summary>
        /// First work item inforamtion
        /// </summary>
        IWorkItemInfo FirstWorkItem { get; }

        /// <summary>
        /// Second work item information.
        /// </summary>
        IWorkItemInfo SecondWorkItem { get; }

        /// <summary>
        /// Latest revison number irrespective of first/second WI 
        /// </summary>
        int FirstWILatestRevisionNumber { get; }

        /// <summary>
        /// Comparison result of work item fields
        /// </summary>
        IFieldComparisonResultCollection FieldComparisonResultList { get; }

        /// <summary>
        /// Gets the comparison result of work item attachments
        /// </summary>
        IAttachmentComparisonResultCollection AttachmentComparisonResultList { get; }

        /// <summary>
        /// Gets the comparison result of work item links
        /// </summary>
        ILinkComparisonResultCollection LinkComparisonResultList { get; }

        /// <summary>
        /// Represents the comparison of work item
        /// </summary>
        WorkItemComparisonResultEnum WorkItemComparisonStatus { get; }

        /// <summary>
        /// Represent the basic field comparison result
        /// </summary>
        IWorkItemBasicsComparisonResult WorkItemBasicsComparisonResultProp { get; }
    }
}
