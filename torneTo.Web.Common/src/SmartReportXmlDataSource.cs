/*
 * Report data as a tree. Each SmartReportData holds a work item id, revision and update ids, its
 * type and a list of PropertyPair values. Its Links is another SmartReportDataSource of child
 * items. SmartReportDataSource is the list form and also carries a QuickParts collection.
 */
using torneTo.Web.Common.Entities;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartReportData", Namespace = "")]
    [System.Serializable]
    public class SmartReportData
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "revisionId")]
        public int RevisionId { get; set; }

        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }

        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }

        [DataMember(Name = "properties")]
        public List<PropertyPair> Properties { get; set; }

        [DataMember(Name = "links")]
        public SmartReportDataSource Links { get; set; }
    }

    [CollectionDataContract(Name = "SmartReportDataSource", Namespace = "")]
    [System.Serializable]
    public class SmartReportDataSource : List<SmartReportData>
    {
        /// <summary>
        /// QuickParts belongs to the list object itself, so each nested Links list has its own
        /// separate value.
        /// </summary>
        [DataMember(Name = "quickParts")]
        public DocumentPropertyModelCollection QuickParts { get; set; }

    }
}
