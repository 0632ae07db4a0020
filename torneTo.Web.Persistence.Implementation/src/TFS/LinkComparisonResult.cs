using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To hold the result of comparison on a link belonging to a work item
    /// </summary>
    internal class LinkComparisonResult : ILinkComparisonResult
    {
        /// <summary>
        /// Gets or sets the name of the link type.
        /// </summary>
        /// <value>The name of the link type.</value>
        public String LinkTypeName {get;set;}

        /// <summary>
        /// Gets or sets the target link work item id.
        /// </summary>
        /// <value>The target link work item id.</value>
        public Int32 TargetLinkWorkItemId {get;set;}

        /// <summary>
        /// Gets or sets the target link work item info.
        /// </summary>
        /// <value>The target link work item info.</value>
        public IWorkItemInfo TargetLinkWorkItemInfo { get; set; }

        /// <summary>
        /// Gets or sets the link comparison status.
        /// </summary>
        /// <value>The link comparison status.</value>
        public LinkComparisonResultEnum LinkComparisonStatus { get; set; }


    }
}
