namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>One work item's fields to show or update: its id (or ids), type, the revision they were read at,
    /// the fields, any extra columns, and what an edit changed.</summary>
    [DataContract(Name = "updateWorkItemInfo", Namespace = "")]
    [Serializable]
    public class UpdateWorkItemInfo
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "workItemIds")]
        public List<int> WorkItemIds { get; set; }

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

        [DataMember(Name = "updatedWorkItemProperties")]
        public WorkItemPropertiesCollection UpdatedWorkItemProperties { get; set; }

        [DataMember(Name = "anyWorkItemFieldValueUpdated")]
        public bool AnyWorkItemFieldValueUpdated { get; set; }
    }

    [CollectionDataContract(Name = "updateWorkItemCollection", Namespace = "")]
    [Serializable]
    public class UpdateWorkItemCollection : List<UpdateWorkItemInfo>
    {
    }
}
