using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>
    /// Defines the <see cref="CreateExistingVariantInfo" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CreateExistingVariantInfo", Namespace = "")]
    public class CreateExistingVariantInfo
    {
        /// <summary>
        /// Gets or sets the SourceWorkItem.
        /// </summary>
        [DataMember(Name = "sourceWorkItem")]
        public CreateVariantInfo SourceWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the TargetWorkItems.
        /// </summary>
        [DataMember(Name = "targetWorkItems")]
        public List<CreateVariantInfo> TargetWorkItems { get; set; }

        /// <summary>
        /// Gets or sets the TargetProjectGuid.
        /// </summary>
        [DataMember(Name = "targetProjectGuid")]
        public Guid TargetProjectGuid { get; set; }

        /// <summary>
        /// Gets or sets the LinkComment.
        /// </summary>
        [DataMember(Name = "linkComment")]
        public string LinkComment { get; set; }
    }
}
