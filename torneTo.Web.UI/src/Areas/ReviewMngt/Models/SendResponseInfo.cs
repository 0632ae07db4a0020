/*
 * Bundles a review response with the item ids it concerns, item info, approver actions, a
 * history-saving flag and the authentication type. The empty contract namespace and the DataMember
 * names fix the serialized keys to the camel-case names shown.
 */
using torneTo.Web.UI.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    [DataContract(Name = "sendResponseInfo ", Namespace = "")]
    [Serializable]
    public class SendResponseInfo
    {
        [DataMember(Name = "reqReviewItemId")]
        public string ReqReviewItemId { get; set; }

        [DataMember(Name = "reviewItemId")]
        public string ReviewItemId { get; set; }

        /// <summary>
        /// Nothing here initializes this list, so it stays null when the key is absent from the
        /// input and readers must check before iterating.
        /// </summary>
        [DataMember(Name = "reviewItemIds")]
        public List<string> ReviewItemIds { get; set; }

        [DataMember(Name = "responseItem")]
        public ReviewResponseListItem ResponseItem { get; set; }

        [DataMember(Name = "reviewItemInfoCollection")]
        public WorkItemInfoCollection ReviewItemInfoCollection { get; set; }

        [DataMember(Name = "approverActionOnItems")]
        public ApproverActionOnItems ApproverActionOnItems { get; set; }

        [DataMember(Name = "saveHistoryInJob")]
        public bool SaveHistoryInJob { get; set; }

        [DataMember(Name = "authenticationType")]
        public AuthenticationType AuthenticationType { get; set; }
    }
}
