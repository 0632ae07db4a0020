using MessagePack;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>
    /// Defines the <see cref="CreateVariantInfo" />.
    /// </summary>
    [MessagePackObject(keyAsPropertyName: true)]
    [Serializable]
    [DataContract(Name = "CreateVariantInfo", Namespace = "")]
    public class CreateVariantInfo
    {
        /// <summary>
        /// MessagePack is told to build instances through this parameterless constructor, so
        /// deserialization assigns each property by its name afterwards. The keyAsPropertyName
        /// option makes the property names the wire keys, so renaming a property changes the
        /// MessagePack format, while the DataMember names govern only the JSON contract. The same
        /// type is also marked Serializable for binary formatting, so a change to a property can
        /// affect all three formats.
        /// </summary>
        [SerializationConstructor]
        public CreateVariantInfo() { }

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
        /// Gets or sets the WorkItemAsOfDate.
        /// </summary>
        [DataMember(Name = "workItemAsOfDate")]
        public string WorkItemAsOfDate { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemType.
        /// </summary>
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }

        /// <summary>
        /// Gets or sets the LinkComment.
        /// </summary>
        [DataMember(Name = "linkComment")]
        public string LinkComment { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemTitle.
        /// </summary>
        [DataMember(Name = "workItemTitle")]
        public string WorkItemTitle { get; set; }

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
        /// Gets or sets the SourceVersionPackageName.
        /// </summary>
        [DataMember(Name = "sourceVersionPackageName")]
        public string SourceVersionPackageName { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemLinksInfo.
        /// </summary>
        [DataMember(Name = "WorkItemLinksInfo")]
        public WorkItemInfoWithLinks WorkItemLinksInfo { get; set; }
    }
}
