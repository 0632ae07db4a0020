/*
 * Serializable shape of one response on a review. It holds who responded, the content, its state,
 * whether the responder is an approver, and the revision and update numbers of both the response
 * and the review request it answers. Responses nest: ResponseComments holds further items of this
 * same type. DiscussionCount and LinkCount are plain stored values, not computed from that list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{

    [DataContract(Name = "ReviewResponseItem", Namespace = "")]
    public class ReviewResponseItem
{
    [DataMember(Name = "responseItemId")]
    public int ResponseItemId { get; set; }

    [DataMember(Name = "responder")]
    public string Responder { get; set; }

    [DataMember(Name = "responseContent")]
    public string ResponseContent { get; set; }

    /// <summary>
    /// Holds items of this same type, so a response can carry a tree of replies. It is null unless
    /// assigned, and nothing here limits the depth.
    /// </summary>
    [DataMember(Name = "responseComments")]
    public List<ReviewResponseItem> ResponseComments { get; set; }

    [DataMember(Name = "responseState")]
    public ResponseState ResponseState { get; set; }

    /// <summary>
    /// Read-only and without DataMember, so data contract serialization skips it. The text is
    /// produced from ResponseState's ToString on each read.
    /// </summary>
    public string ResponseStateString
    {
        get
        {
            return ResponseState.ToString();
        }
    }

    [DataMember(Name = "responderIsApprover")]
    public bool ResponderIsApprover { get; set; }

    /// <summary>
    /// Kept as a string, so no date parsing or format check happens here.
    /// </summary>
    [DataMember(Name = "responseTime")]
    public string ResponseTime { get; set; }

    [DataMember(Name = "responseCustomState")]
    public string ResponseCustomState { get; set; }


    /// <summary>
    /// The revision and update numbers of the response are stored separately from those of the
    /// review request below.
    /// </summary>
    [DataMember(Name = "reviewResponseRevisionNumber")]
    public int ReviewResponseRevisionNumber { get; set; }

    [DataMember(Name = "reviewResponseUpdateId")]
    public int ReviewResponseUpdateId { get; set; }

    [DataMember(Name = "reviewingWorkItemId")]
    public int ReviewingWorkItemId { get; set; }

    [DataMember(Name = "reviewId")]
    public int ReviewId { get; set; }

    [DataMember(Name = "reviewRequestRevisionNumber")]
    public int ReviewRequestRevisionNumber { get; set; }

    [DataMember(Name = "reviewRequestUpdateId")]
    public int ReviewRequestUpdateId { get; set; }

    [DataMember(Name = "reviewEmailSubject")]
    public string ReviewEmailSubject { get; set; }

    [DataMember(Name = "reviewEmailContent")]
    public string ReviewEmailContent { get; set; }

    /// <summary>
    /// The email subject and body, this summary and the highlighted grid text all travel with the
    /// item.
    /// </summary>
    [DataMember(Name = "workItemReviewersSummary")]
    [Description("This property is used to set workitem review status summary icons")]
    public WorkItemReviewersSummary WorkItemReviewersSummary { get; set; }

        [DataMember(Name = "DataToHighlight")]
        [Description("This property is used to save information of selected Text from Grid which comment posted against")]
        public string DataToHighlight {  get; set; }


        [DataMember(Name = "discussionCount")]
        [Description("This property is used to store the total number of duscussion in the response comments")]
        public int DiscussionCount { get; set; }


        [DataMember(Name = "linkCount")]
        [Description("This property is used to store the total number of links in the response comments")]
        public int LinkCount { get; set; }

    }
}
