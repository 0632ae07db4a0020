/*
 * Defines serializable data contracts for feedback. FeedbackResponseModel pairs a request's id and
 * title, and a context item name, with its collection of responses. FeebBackRequestPreviewParam
 * carries two string lists: selected email ids and question texts. StakeHolderInfo describes one
 * person or group with display, account, role and status fields, and holds child StakeHolderInfo
 * entries in SubStakeholders, so stakeholders can nest to any depth.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// The class is marked for both binary and data contract serialization, and the empty namespace
    /// keeps contract names unqualified.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "", Name = "FeedbackResponseModel")]
    public class FeedbackResponseModel
    {
        [DataMember(Name = "ContextItemName")]
        public string ContextItemName { get; set; }

        [DataMember(Name = "RequestTitle")]
        public string RequestTitle { get; set; }

        [DataMember(Name = "RequestId")]
        public string RequestId { get; set; }

        [DataMember(Name = "Responses")]
        public FeedbackResponseCollection Responses { get; set; }
    }

    public class FeebBackRequestPreviewParam
    {
        [DataMember(Name = "selectedemailids")]
        public List<string> SelectedEmailIds { get; set; }

        [DataMember(Name = "feedBackRequestQuestions")]
        public List<string> FeedBackRequestQuestions { get; set; }
    }

    [Serializable()]
    [DataContract(Namespace = "", Name = "StakeHolderInfo")]
    public class StakeHolderInfo
    {
        [DataMember(Name = "Id")]
        public string Id { get; set; }

        [DataMember(Name = "DisplayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "EmailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "ImageUrl")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "IsCurrentUser")]
        public bool IsCurrentUser { get; set; }

        [DataMember(Name = "AccountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "DomainName")]
        public string DomainName { get; set; }

        [DataMember(Name = "IsUserResponded")]
        public bool IsUserResponded { get; set; }

        [DataMember(Name = "Status")]
        public string Status { get; set; }

        [DataMember(Name = "Role")]
        public string Role { get; set; }

        [DataMember(Name = "IsGroup")]
        public bool IsGroup { get; set; }

        /// <summary>
        /// The serialized name is SubStakeHolders with a capital H, which differs from the property
        /// name, so clients must use the serialized spelling.
        /// </summary>
        [DataMember(Name = "SubStakeHolders")]
        public List<StakeHolderInfo> SubStakeholders { get; set; }

        [DataMember(Name = "StakeholderAssociatedGroup")]
        public IdentityAssociatedGroup StakeholderAssociatedGroup { get; set; }

        [DataMember(Name = "UserStatus")]
        public string UserStatus { get; set; }
    }
}
