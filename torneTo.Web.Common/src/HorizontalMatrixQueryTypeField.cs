/*
 * Describes one query entry of a matrix by query id, label and type, with its rows as
 * HorizontalMatrixCustomField settings and flags for test data, links and sub-packages. Its rows
 * are a different type from itself, so unlike the query-based field it nests only one level.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "HorizontalMatrixQueryTypeField ", Namespace = "")]
    public class HorizontalMatrixQueryTypeField
    {
        [DataMember(Name = "QueryGuid")]
        public Guid QueryGuid { get; set; }

        [DataMember(Name = "QueryLabel")]
        public string QueryLabel { get; set; }

        [DataMember(Name = "QueryType")]
        public string QueryType { get; set; }


        /// <summary>
        /// Each row carries its own work item type, link and filter settings.
        /// </summary>
        [DataMember(Name = "CustomRows")]
        public List<HorizontalMatrixCustomField> CustomRows { get; set; }

        [DataMember(Name = "IsTestApiAllowed")]
        public bool IsTestApiAllowed { get; set; }

        [DataMember(Name = "ApplyToAllLinks")]
        public bool ApplyToAllLinks { get; set; }

        [DataMember(Name = "IncludeSubPackages")]
        public bool IncludeSubPackages { get; set; }

        [DataMember(Name = "Tag")]
        public string Tag { get; set; }
    }
}
