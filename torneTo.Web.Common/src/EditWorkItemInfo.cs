namespace torneTo.Web.Common
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>A batch edit: the same field values written to every listed work item.</summary>
    [DataContract(Name = "editWorkItemInfo", Namespace = "")]
    public class EditWorkItemInfo
    {
        [DataMember(Name = "workItemInfo")]
        public List<EditWorkItem> WorkItemInfo { get; set; }

        [DataMember(Name = "workItemPropertiesForEditing")]
        public WorkItemPropertiesCollection WorkItemPropertiesForEditing { get; set; }
    }

    /// <summary>One work item of a batch edit, with what the edit wrote to it.</summary>
    [DataContract(Name = "editWorkItem", Namespace = "")]
    public class EditWorkItem
    {
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "workItemRev")]
        public int WorkItemRev { get; set; }

        [DataMember(Name = "isWorkItemUpdated")]
        public bool IsWorkItemUpdated { get; set; }

        [DataMember(Name = "anyWorkItemFieldValueUpdated")]
        public bool AnyWorkItemFieldValueUpdated { get; set; }

        [DataMember(Name = "updatedWorkItemProperties")]
        public WorkItemPropertiesCollection UpdatedWorkItemProperties { get; set; }
    }
}
