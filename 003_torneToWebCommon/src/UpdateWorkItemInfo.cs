namespace torneTo.Web.Common
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>One work item's fields to show or update: the fields, any extra columns, and the revision they were read at.</summary>
    [DataContract(Name = "updateWorkItemInfo", Namespace = "")]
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
    }

    [CollectionDataContract(Name = "updateWorkItemCollection", Namespace = "")]
    public class UpdateWorkItemCollection : List<UpdateWorkItemInfo>
    {
    }
}
