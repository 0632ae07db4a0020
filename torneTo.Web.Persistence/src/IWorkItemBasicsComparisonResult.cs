namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Details of work item changes
    /// </summary>
    public interface IWorkItemBasicsComparisonResult
    {
        /// <summary>
        /// Gets the first work item id.
        /// </summary>
        int FirstWorkItemId { get; }

        /// <summary>
        /// Gets the second work item id.
        /// </summary>
        int SecondWorkItemId { get; }

        /// <summary>
        /// Gets the first work item's revision number
        /// </summary>
        int FirstWorkItemRevisionNumber { get; }

        /// <summary>
        /// Gets the second work item's revision number
        /// </summary>
        int SecondWorkItemRevisionNumber { get; }

        /// <summary>
        /// Gets the created by of first work item
        /// </summary>
        string FirstWorkItemCreatedBy { get; }

        /// <summary>
        /// Gets the created by of second work item
        /// </summary>
        string SecondWorkItemCreatedBy { get; }

        /// <summary>
        /// Gets the created date of first work item
        /// </summary>
        string FirstWorkItemCreatedDate { get; }

        /// <summary>
        /// Gets the created date of second work item
        /// </summary>
        string SecondWorkItemCreatedDate { get; }

        /// <summary>
        /// Gets the changed by of first work item
        /// </summary>
        string FirstWorkItemChangedBy { get; }

        /// <summary>
        /// Gets the changed date of first work item
        /// </summary>
        string FirstWorkItemChangedDate { get; }

        /// <summary>
        /// Gets the changed by of second work item
        /// </summary>
        string SecondWorkItemChangedBy { get; }

        /// <summary>
        /// Gets the changed date of second work item
        /// </summary>
        string SecondWorkItemChangedDate { get; }

        /// <summary>
        /// Gets the first work item's work item type
        /// </summary>
        string FirstWorkItemType { get; }

        /// <summary>
        /// Gets the second work item's work item type
        /// </summary>
        string SecondWorkItemType { get; }

        /// <summary>
        /// Gets the latest revison number irrespective of first/second WI 
        /// </summary>
        int LatestRevisonNumber { get; }

        /// <summary>
        /// Gets the Field comparison result of title field 
        /// </summary>
        IFieldComparisonResult TitleFieldComparisonResult { get; }

        /// <summary>
        /// Gets the Field comparison result of description field 
        /// </summary>
        IFieldComparisonResult DescriptionFieldComparisonResult { get; }

        /// <summary>
        /// Gets the Field comparison result of test case steps field 
        /// </summary>
        IFieldComparisonResult TestCaseStepsFieldComparisonResult { get; }
    }
}
