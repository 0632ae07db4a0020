using MessagePack;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>
    /// Defines the <see cref="CreateReplaceVariantInfo" />.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: true)]
    [Serializable]
    [DataContract(Name = "CreateReplaceVariantInfo", Namespace = "")]
    public class CreateReplaceVariantInfo
    {
        /// <summary>
        /// MessagePack builds instances through this constructor and then fills the properties by
        /// name, because keyAsPropertyName makes the C# property names the wire keys. Renaming a
        /// property therefore breaks MessagePack payloads that were already written, even though
        /// the DataMember JSON names stay the same. The nested section, link and column types must
        /// themselves be MessagePack-serializable, or serializing this object fails.
        /// </summary>
        [SerializationConstructor]
        public CreateReplaceVariantInfo() { }

        /// <summary>
        /// Gets or sets the WorkItemId.
        /// </summary>
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemRev.
        /// </summary>
        [DataMember(Name = "workItemRev")]
        public int WorkItemRev { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemUpdateId.
        /// </summary>
        [DataMember(Name = "workItemUpdateId")]
        public int WorkItemUpdateId { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemType.
        /// </summary>
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemURL.
        /// </summary>
        [DataMember(Name = "workItemURL")]
        public string WorkItemURL { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether includeAsOfDateLinks.
        /// </summary>
        [DataMember(Name = "includeAsOfDateLinks")]
        public bool includeAsOfDateLinks { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemLinksInfo.
        /// </summary>
        [DataMember(Name = "WorkItemLinksInfo")]
        public WorkItemInfoWithLinks WorkItemLinksInfo { get; set; }

        /// <summary>
        /// Gets or sets the ParentSmartDocsSection.
        /// </summary>
        [DataMember(Name = "parentSmartDocsSection")]
        public SmartDocsSection ParentSmartDocsSection { get; set; }

        /// <summary>
        /// Gets or sets the ContextSmartDocsSection.
        /// </summary>
        [DataMember(Name = "contextSmartDocsSection")]
        public SmartDocsSection ContextSmartDocsSection { get; set; }

        /// <summary>
        /// Gets or sets the PagingUniqueId.
        /// </summary>
        [DataMember(Name = "pagingUniqueId")]
        public string PagingUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the Columns.
        /// </summary>
        [DataMember(Name = "columns")]
        public SmartDocDisplayPropsCollection Columns { get; set; }
    }
}
