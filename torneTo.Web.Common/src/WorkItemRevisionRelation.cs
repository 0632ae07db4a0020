using System;
using System.Runtime.Serialization;
using MessagePack;

namespace torneTo.Web.Common
{
    /// <summary>
    ///  Represents the WorkItem and Revision relation. Use to retrieve related revision specific nodes from intellisense
    /// </summary>
    [DataContract(Name = "WorkItemRevisionRelation", Namespace = "")]
    [Serializable]
    [MessagePackObject(true)]
    public class WorkItemRevisionRelation
    {
        /// <summary>
        /// Gets or sets the workItem id
        /// </summary>
        [DataMember(Name = "workItemId")]
        public int WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the revision id which is updated once user fires the url.
        /// </summary>
        [DataMember(Name = "revisionId")]
        public int RevisionId { get; set; }

        /// <summary>
        /// The wire names are camel case, unlike the member names; a renamed property keeps its
        /// wire name only through the Name value.
        /// </summary>
        [DataMember(Name = "updateId")]
        public int UpdateId { get; set; }

        /// <summary>
        /// Plain int, so a missing value arrives as zero, not null.
        /// </summary>
        [DataMember(Name = "targetWorkItemId")]
        public int TargetWorkItemId { get; set; }
    }
}
