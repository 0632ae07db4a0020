using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// Defines the <see cref="RevSmartSectionTag" />.
    /// </summary>
    [DataContract(Name = "revSmartSectionTag ", Namespace = "")]
    [Serializable]
    public class RevSmartSectionTag
    {
        /// <summary>
        /// Gets or sets the PackageId.
        /// </summary>
        [DataMember(Name = "packageId")]
        public string PackageId { get; set; }

        /// <summary>
        /// Gets or sets the RevLinkId.
        /// </summary>
        [DataMember(Name = "revLinkId")]
        public string RevLinkId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsPackageRoot.
        /// </summary>
        [DataMember(Name = "isPackageRoot")]
        public bool IsPackageRoot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsRoot.
        /// </summary>
        [DataMember(Name = "isRoot")]
        public bool IsRoot { get; set; }

        /// <summary>
        /// Gets or sets the ChildCount.
        /// </summary>
        [DataMember(Name = "childCount")]
        public int ChildCount { get; set; }

        /// <summary>
        /// Gets or sets the WorkItemInfo.
        /// </summary>
        [DataMember(Name = "workItemInfo")]
        public RevWorkItemInfo WorkItemInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsLockedPackage.
        /// </summary>
        [DataMember(Name = "isLockedPackage")]
        public bool IsLockedPackage { get; set; }
    }
}
