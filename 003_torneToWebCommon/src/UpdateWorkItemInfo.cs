namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A work item's fields to read or write in one batch: its id (or ids), type, revision, the fields
    /// with their values, the extra grid columns, and what an edit changed.
    /// </summary>
    [DataContract(Namespace = "")]
    [Serializable]
    public class UpdateWorkItemInfo
    {
        [DataMember]
        public int WorkItemId { get; set; }
        [DataMember]
        public List<int> WorkItemIds { get; set; }
        [DataMember]
        public string UniqueId { get; set; }
        [DataMember]
        public string WorkItemType { get; set; }
        [DataMember]
        public int WorkItemRev { get; set; }
        [DataMember]
        public WorkItemPropertiesCollection WorkItemProperty { get; set; }
        [DataMember]
        public WorkItemPropertiesCollection Columns { get; set; }
        [DataMember]
        public WorkItemPropertiesCollection UpdatedWorkItemProperties { get; set; }
        [DataMember]
        public bool AnyWorkItemFieldValueUpdated { get; set; }
    }
}
