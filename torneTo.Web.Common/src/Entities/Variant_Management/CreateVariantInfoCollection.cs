using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Variant_Management
{

    /// <summary>
    /// Defines the <see cref="CreateVariantInfoCollection" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CreateVariantInfoCollection", Namespace = "")]
    public class CreateVariantInfoCollection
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
        /// Gets or sets the VariantInfoCollection.
        /// </summary>
        [DataMember(Name = "variantInfoCollection")]
        public List<CreateVariantInfo> VariantInfoCollection { get; set; }
    }
}
