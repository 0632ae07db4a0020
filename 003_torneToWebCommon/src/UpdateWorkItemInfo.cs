namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>A work item's fields to show or write back: id, type, revision, field values and extra columns (UniqueId: the document section it belongs to).</summary>
    [DataContract(Name = "updateWorkItemInfo", Namespace = "")]
    [Serializable]
    public class UpdateWorkItemInfo
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "uniqueId")]
        public string UniqueId { get; set; }
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }
        [DataMember(Name = "workItemRev")]
        public int WorkItemRev { get; set; }
        [DataMember(Name = "workItemProperty")]
        public WorkItemPropertiesCollection WorkItemProperty { get; set; }
        [DataMember(Name = "columns")]
        public WorkItemPropertiesCollection Columns { get; set; }
        [DataMember(Name = "workItemIds")]
        public List<int> WorkItemIds { get; set; }
    }

    [CollectionDataContract(Name = "updateWorkItemCollection", Namespace = "")]
    [Serializable]
    public class UpdateWorkItemCollection : List<UpdateWorkItemInfo>
    {
    }
}
