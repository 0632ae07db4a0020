using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Revision status information of a work item.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RevisionResponseStatusInfo
    {
        /// <summary>
        /// Gets or sets the Workitem id.
        /// </summary>
        [DataMember(Name = "workitemId")]
        public int WorkitemId { get; set; }

        /// <summary>
        /// Gets or sets the latest revision number of Workitem.
        /// </summary>
        [DataMember(Name = "latestRevisionNumber")]
        public int LatestRevisionNumber { get; set; }

        /// <summary>
        /// Gets or sets the last approved revision.
        /// </summary>
        [DataMember(Name = "lastApprovedRevision")]
        public int LastApprovedRevision { get; set; }

        /// <summary>
        /// Gets or sets the last reviewed revision.
        /// </summary>
        [DataMember(Name = "lastReviewedRevision")]
        public int LastReviewedRevision { get; set; }
    }
}
