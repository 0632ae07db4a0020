using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// A feedback request to send: one request work item per item, mailed to the stakeholders.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeedbackRequestParam
    {
        [DataMember]
        public List<FeedbackRequest> FeedbackItems { get; set; }
        [DataMember]
        public List<string> StakeholderEmailIds { get; set; }
        [DataMember]
        public string CCEmailId { get; set; }
        [DataMember]
        public string EmailSubject { get; set; }
        [DataMember]
        public string EmailContent { get; set; }
        [DataMember]
        public string ApplicationLink { get; set; }
    }

    /// <summary>
    /// One item asked about: its title and description, under the page work item it belongs to.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeedbackRequest
    {
        [DataMember]
        public string PageWorkItemId { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
