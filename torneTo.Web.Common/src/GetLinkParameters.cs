using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the get work item parameters.
    /// </summary>
    [DataContract(Name = "GetLinkParameters", Namespace = "")]
    [Serializable]
    public class GetLinkParameters
    {
        /// <summary>
        /// Gets or sets the work item id.
        /// </summary>
        [DataMember(Name = "workItemId")]
        public string? WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the revision id of the work item.
        /// </summary>
        [DataMember(Name = "revisionId")]
        public string? RevisionId { get; set; }

        /// <summary>
        /// Gets or sets the state of the work item.
        /// </summary>
        [DataMember(Name = "state")]
        public string? State { get; set; }

        /// <summary>
        /// Gets or sets the work item type of the work item.
        /// </summary>
        [DataMember(Name = "workItemType")]
        public string? WorkItemType { get; set; }

        /// <summary>
        /// Gets or sets the title property of the work item.
        /// </summary>
        [DataMember(Name = "title")]
        public string? Title { get; set; }

        /// <summary>
        /// Gets or sets the priority property of the work item.
        /// </summary>
        [DataMember(Name = "priority")]
        public string? Priority { get; set; }

        /// <summary>
        /// Gets or sets the description property of the work item.
        /// </summary>
        [DataMember(Name = "description")]
        public string? Description { get; set; }

        /// <summary>
        /// Extra work item fields as name and value pairs; a null list and an empty list both mean
        /// there are no extra fields.
        /// </summary>
        [DataMember(Name = "properties")]
        public List<PropertyPair>? Properties { get; set; }

        /// <summary>
        /// Nested links reuse the same shape, so each link can carry its own Properties and Links
        /// in turn.
        /// </summary>
        [DataMember(Name = "links")]
        public ReportLinkParametersCollection? Links { get; set; }
    }
}
