using torneTo.Web.Common.Entities.RevisionLink;

using Integration.Mongo.RevisionLink;

using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.Variant_Management
{
    /// <summary>
    /// Defines the <see cref="VariantManagementSourceControlFile" />.
    /// </summary>
    public class VariantManagementSourceControlFile
    {
        /// <summary>
        /// Gets or sets the RevVersionPackageInfo.
        /// </summary>
        public RevVersionPackage RevVersionPackageInfo { get; set; }

        /// <summary>
        /// Gets or sets the RevVersionPackageLinkInfoCollection.
        /// </summary>
        public List<RevPackageToPackageLink> RevVersionPackageLinkInfoCollection { get; set; }
    }
}
