using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// Defines the <see cref="RefreshPackageModelDTO" />.
    /// </summary>
    [DataContract(Name = "refreshPackageModelDTO", Namespace = "")]
    [Serializable]
    public class RefreshPackageModelDTO
    {
        /// <summary>
        /// Gets or sets the ContextSmartDocsSections.
        /// </summary>
        [DataMember(Name = "contextSmartDocsSections")]
        public SmartDocsSectionCollection ContextSmartDocsSections { get; set; }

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
