using torneTo.Web.Common;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// One response to a review item together with its responder, revision numbers and counts; the
    /// serialized type name keeps a trailing space.
    /// </summary>
    [Serializable]
    [DataContract(Name = "reviewRespondedItems ", Namespace = "")]
    public class ReviewRespondedItems
    {
        /// <summary>
        /// Display name of the responder.
        /// </summary>
        [DataMember(Name = "responderName")]
        public string ResponderName { get; set; }

        /// <summary>
        /// Image url of the responder.
        /// </summary>
        [DataMember(Name = "responderImageUrl")]
        public string ResponderImageUrl { get; set; }

        /// <summary>
        /// Time of the response as text for display; the full value goes in
        /// ResponderResponseTimeTooltip.
        /// </summary>
        [DataMember(Name = "responderResponseTime")]
        public string ResponderResponseTime { get; set; }

        [DataMember(Name = "responderResponseTimeTooltip")]
        public string ResponderResponseTimeTooltip { get; set; }

        /// <summary>
        /// Comment text the responder entered.
        /// </summary>
        [DataMember(Name = "responderComment")]
        public string ResponderComment { get; set; }

        /// <summary>
        /// State the responder chose, held as text.
        /// </summary>
        [DataMember(Name = "responderState")]
        public string ResponderState { get; set; }

        /// <summary>
        /// Id of the response item; it is paired with ReviewResponseRevisionNumber and
        /// ReviewResponseUpdateId.
        /// </summary>
        [DataMember(Name = "responseItemId")]
        public int ResponseItemId { get; set; }

        /// <summary>
        /// Holds the work item revision number
        /// </summary>
        [DataMember(Name = "reviewResponseRevisionNumber")]
        public int ReviewResponseRevisionNumber { get; set; }

        /// <summary>
        /// Update id of the response work item, paired with ReviewResponseRevisionNumber.
        /// </summary>
        [DataMember(Name = "reviewResponseUpdateId")]
        public int ReviewResponseUpdateId { get; set; }

        /// <summary>
        /// Holds the review request revision number
        /// </summary>
        [DataMember(Name = "reviewRequestRevisionNumber")]
        public int ReviewRequestRevisionNumber { get; set; }

        /// <summary>
        /// Holds the work item review update id
        /// </summary>
        [DataMember(Name = "reviewRequestUpdateId")]
        public int ReviewRequestUpdateId { get; set; }

        /// <summary>
        /// Holds the review progress summary
        /// </summary>
        [DataMember(Name = "workItemReviewersSummary")]
        public WorkItemReviewersSummary WorkItemReviewersSummary { get; set; }

        /// <summary>
        /// Id of the reviewed item the response belongs to.
        /// </summary>
        [DataMember(Name = "reviewItemId")]
        public int ReviewItemId { get; set; }

        /// <summary>
        /// Text to highlight when the item is shown.
        /// </summary>
        [DataMember(Name = "dataToHighlight")]
        public string DataToHighlight { get; set; }

        /// <summary>
        /// Holds the total discussion messages count
        /// </summary>
        [DataMember(Name = "discussionCount")]
        public int DiscussionCount { get; set; }

        /// <summary>
        /// Holds the total link count
        /// </summary>
        [DataMember(Name = "linkCount")]
        public int LinkCount { get; set; }
    }
}
