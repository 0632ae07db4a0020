/*
 * Describes a rollback request. It holds the work items to roll back as id and revision pairs,
 * along with the rollback type, the reason and a batch flag, all under lower-case contract names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace torneTo.Web.Common
{
    [DataContract(Name = "rollbackworkitem ", Namespace = "")]
    public class RollbackWorkItem
    {
        [DataMember(Name = "workitemcollection")]
        public List<RollbackWorkItemInfo> WorkItemCollection { get; set; }

        [DataMember(Name = "typeofrollback")]
        public String TypeOfRollback { get; set; }

        [DataMember(Name = "reasonforrollback")]
        public String ReasonForRollback { get; set; }

        [DataMember(Name = "batchrollback")]
        public Boolean BatchRollback { get; set; }
    }

    /// <summary>
    /// This class has no DataContract attribute, so DataContractSerializer ignores its DataMember
    /// attributes and serializes public members by their property names.
    /// </summary>
    public class RollbackWorkItemInfo
    {
        [DataMember(Name = "WorkItemId")]
        public int WorkItemId { get; set; }

        [DataMember(Name = "RevisionNumber")]
        public int RevisionNumber { get; set; }
    }
}
