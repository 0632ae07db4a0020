/*
 * Serializable records of stakeholder responses: FeedbackResponse holds one response's ids,
 * people, state, rating, comments and edit link, and FeedbackResponseCollection carries a list of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// One stakeholder's response to a feedback request work item.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeedbackResponse
    {
        [DataMember]
        public string ResponseId { get; set; }
        [DataMember]
        public string RequestId { get; set; }
        [DataMember]
        public string RequestTitle { get; set; }
        [DataMember]
        public string AssignedTo { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public string State { get; set; }
        /// <summary>
        /// Ratings is text while RatingValue is a short; nothing here ties the two together, so
        /// whoever fills one must set the other.
        /// </summary>
        [DataMember]
        public string Ratings { get; set; }
        [DataMember]
        public short RatingValue { get; set; }
        [DataMember]
        public string StakeholderComments { get; set; }
        /// <summary>
        /// CreateDate is a string and CreatedDateTime a DateTime; both are serialized and this
        /// class does not keep them in step.
        /// </summary>
        [DataMember]
        public string CreateDate { get; set; }
        [DataMember]
        public DateTime CreatedDateTime { get; set; }
        [DataMember]
        public string ResponseWIEditUrl { get; set; }
    }

    /// <summary>
    /// CollectionDataContract makes the list serialize as a sequence of FeedbackResponse entries
    /// rather than as an object with members.
    /// </summary>
    [CollectionDataContract]
    [Serializable]
    public class FeedbackResponseCollection : List<FeedbackResponse>
    {
    }
}
