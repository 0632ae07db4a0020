using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// A read-only snapshot of one work item at a single revision. RevisedDate is held as a string,
    /// not a DateTime, so it must be parsed before it is compared or sorted. The same applies to
    /// Estimation, which is also a string. Treat these as display values rather than as data for
    /// date or number arithmetic.
    /// </summary>
    public interface IWorkItemInfo
    {
        /// <summary>
        /// Id of the work item
        /// </summary>
        int WorkItemId { get; }

        /// <summary>
        /// Revision number of work item
        /// Version property in RevisedWorkItem
        /// </summary>
        int RevisionNumber { get; }

        /// <summary>
        /// Title of the work item
        /// </summary>
        string WorkItemTitle { get; }

        /// <summary>
        /// Work item type
        /// </summary>
        string WorkItemType { get; }

        /// <summary>
        /// State of work item
        /// </summary>
        string State { get; }

        /// <summary>
        /// Date and time of the work item is revised
        /// </summary>
        string RevisedDate { get; }

        /// <summary>
        /// Area path of the work item
        /// </summary>
        string AreaPath { get; }

        /// <summary>
        /// Get iteration of the work item
        /// </summary>
        string Iteration { get; }

        /// <summary>
        /// Attachments of the work item
        /// </summary>
        List<string> Attachments { get; }

        /// <summary>
        /// Tags/Keywords of the work item
        /// </summary>
        string Tags { get; }

        /// <summary>
        /// Estimation of the work item
        /// </summary>
        string Estimation { get; }
    }
}
