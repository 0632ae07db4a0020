/*
 * Describes a query-driven matrix entry by the query's id and label, its extra fields, and the
 * work item ids and link types it covers. CustomRows holds more entries of this same type, so
 * entries form a tree whose depth only the data sets.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "HorizontalMatrixQueryBasedTypeField ", Namespace = "")]
    public class HorizontalMatrixQueryBasedTypeField
    {
        [DataMember(Name = "QueryGuid")]
        public Guid QueryGuid { get; set; }

        [DataMember(Name = "QueryLabel")]
        public string QueryLabel { get; set; }

        [DataMember(Name = "CustomFields")]
        public List<string> CustomFields { get; set; }

        /// <summary>
        /// Self-referencing list; a null or empty list ends the nesting.
        /// </summary>
        [DataMember(Name = "CustomRows")]
        public List<HorizontalMatrixQueryBasedTypeField> CustomRows { get; set; }

        [DataMember(Name = "WorkItemIds")]
        public List<int> WorkItemIds { get; set; }

        [DataMember(Name = "LinkTypes")]
        public List<string> LinkTypes { get; set; }
    }
}
