using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// Defines the <see cref="AddExistingWorkItemDTO" />.
    /// </summary>
    [DataContract(Name = "addExistingWorkItemDTO", Namespace = "")]
    [Serializable]
    public class AddExistingWorkItemDTO
    {
        /// <summary>
        /// Gets or sets the ContextSmartDocsSection.
        /// </summary>
        [DataMember(Name = "contextSmartDocsSection")]
        public SmartDocsSection ContextSmartDocsSection { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemsToAdd.
        /// </summary>
        [DataMember(Name = "workItemsToAdd")]
        public RevWorkItemInfo[] WorkItemsToAdd { get; set; }

        /// <summary>
        /// Gets or sets the PagingUniqueId.
        /// </summary>
        [DataMember(Name = "pagingUniqueId")]
        public string PagingUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the Comment.
        /// </summary>
        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the Columns.
        /// </summary>
        [DataMember(Name = "columns")]
        public SmartDocDisplayPropsCollection Columns { get; set; }
    }

    /// <summary>
    /// Defines the <see cref="RevPagingInfo" />.
    /// </summary>
    public class RevPagingInfo
    {
        /// <summary>
        /// Gets or sets the UniqueId.
        /// </summary>
        public string UniqueId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the StartIndex.
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets the NumberOfItems.
        /// </summary>
        public int NumberOfItems { get; set; }
    }
}
