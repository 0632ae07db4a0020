using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>
    /// Defines the <see cref="CreateReplaceVariantInfoCollection" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CreateReplaceVariantInfoCollection", Namespace = "")]
    public class CreateReplaceVariantInfoCollection
    {
        /// <summary>
        /// Gets or sets the TargetProjectGuid.
        /// </summary>
        [DataMember(Name = "targetProjectGuid")]
        public Guid TargetProjectGuid { get; set; }

        /// <summary>
        /// Gets or sets the TargetProjectName.
        /// </summary>
        [DataMember(Name = "targetProjectName")]
        public string TargetProjectName { get; set; }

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
        /// Gets or sets the VariantInfoCollection.
        /// </summary>
        [DataMember(Name = "variantInfoCollection")]
        public List<CreateReplaceVariantInfo> VariantInfoCollection { get; set; }
    }
}
