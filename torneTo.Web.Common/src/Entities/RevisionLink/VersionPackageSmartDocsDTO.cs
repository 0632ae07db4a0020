/*
 * Data contract with an empty namespace that pairs a parent and a context SmartDocsSection with a
 * link comment, a paging identifier string and a collection of display columns.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [DataContract(Name = "versionPackageSmartDocsDTO", Namespace = "")]
    public class VersionPackageSmartDocsDTO
    {
        [DataMember(Name = "parentSmartDocsSection")]
        public SmartDocsSection ParentSmartDocsSection { get; set; }

        [DataMember(Name = "contextSmartDocsSection")]
        public SmartDocsSection ContextSmartDocsSection { get; set; }

        [DataMember(Name = "linkComment")]
        public string LinkComment { get; set; }

        [DataMember(Name = "pagingUniqueId")]
        public string PagingUniqueId { get; set; }

        [DataMember(Name = "columns")]
        public SmartDocDisplayPropsCollection Columns { get; set; }
    }
}
