using torneTo.Web.Common;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the review response information
    /// </summary>
    [Serializable]
    [DataContract(Name = "reviewResponseListItem ", Namespace = "")]
    public class ReviewResponseListItem : ReviewResponseItem
    {
        /// <summary>
        /// Holds the responder image url
        /// </summary>
        [DataMember(Name = "responderImageUrl")]
        public string ResponderImageUrl { get; set; }

        /// <summary>
        /// Holds the responder tooltip.
        /// </summary>
        [DataMember(Name = "responderTootip")]
        public string ResponderTootip { get; set; }

        /// <summary>
        /// Holds the time phrase tooltip
        /// </summary>
        [DataMember(Name = "timePhraseTootip")]
        public string TimePhraseTootip { get; set; }

        /// <summary>
        /// Holds the value indicating if it is responded by current user.
        /// </summary>
        [DataMember(Name = "currentUserResponded")]
        public bool CurrentUserResponded { get; set; }

        /// <summary>
        /// Holds the review url
        /// </summary>
        [DataMember(Name = "reviewUrl")]
        public string ReviewUrl { get; set; }

        /// <summary>
        /// Holds the workitem type
        /// </summary>
        [DataMember(Name = "workItemType")]
        public string WorkItemType { get; set; }

        /// <summary>
        /// Holds the work item color code
        /// </summary>
        [DataMember(Name = "workItemColorCode")]
        public string WorkItemColorCode { get; set; }

        /// <summary>
        /// Holds the actual time phrase text (space removed)
        /// </summary>
        [DataMember(Name = "actualResponseTime")]
        public string ActualResponseTime { get; set; }
    }
}
