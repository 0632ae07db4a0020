using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To hold the result of the comparison on a WorkItem between multiple version
    /// Comparison is done between the workitems based on the work item id
    /// Carries the end result of the comparison. It also carries the LinkComparison and 
    /// FieldComparison Results properties
    /// </summary>
    internal class WorkItemComparisonResult : IWorkItemComparisonResult
    {
        /// <summary>
        /// Gets or sets the work item info1.
        /// </summary>
        /// <value>The work item info1.</value>
        public IWorkItemInfo FirstWorkItem { get; set; }
        /// <summary>
        /// Gets or sets the work item info2.
        /// </summary>
        /// <value>The work item info2.</value>
        public IWorkItemInfo SecondWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the first wi latest revision number.
        /// 
        /// This Property donot have any use for the TFS and is here just to maintain consistency with the persistence DLL
        /// </summary>
        /// <value>The first wi latest rev number.</value>
        public Int32 FirstWILatestRevisionNumber { get; set; }
        
        /// <summary>
        /// Gets or sets the field comparison result list.
        /// </summary>
        /// <value>The field comparison result list.</value>
        public IFieldComparisonResultCollection FieldComparisonResultList { get; set; }
        
        /// <summary>
        /// Gets or sets the attachment comparison result list.
        /// </summary>
        /// <value>The attachment comparison result list.</value>
        public IAttachmentComparisonResultCollection AttachmentComparisonResultList { get; set; }
        
        /// <summary>
        /// Gets or sets the link comparison result list.
        /// </summary>
        /// <value>The link comparison result list.</value>
        public ILinkComparisonResultCollection LinkComparisonResultList { get; set; }

        /// <summary>
        /// Gets or sets the work item comparison status.
        /// </summary>
        /// <value>The work item comparison status.</value>
        public WorkItemComparisonResultEnum WorkItemComparisonStatus { get; set; }
        /// <summary>
        /// Gets or sets the work item basics comparison result prop.
        /// </summary>
        /// <value>The work item basics comparison result prop.</value>
        public IWorkItemBasicsComparisonResult WorkItemBasicsComparisonResultProp { get; set; }       
    }
}
