using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the review admin settings.
    /// </summary>
    public class ReviewAdminSettings
    {
        /// <summary>
        /// Holds the logical operator value
        /// </summary>
        [DataMember(Name = "AreaPathOperator")]
        public string AreaPathOperator { get; set; }

        /// <summary>
        /// Holds the area path value
        /// </summary>
        [DataMember(Name = "AreaPath")]
        public string AreaPath { get; set; }

        /// <summary>
        /// Holds the check box status value 
        /// </summary>
        [DataMember(Name = "CheckBoxStatus")]
        public bool CheckBoxStatus { get; set; }

        /// <summary>
        /// Holds the value to show review slider
        /// </summary>
        [DataMember(Name = "ShowComparePopUp")]
        public string ShowComparePopUp { get; set; }

        /// <summary>
        /// Holds the value to allow non-participant to review.
        /// </summary>
        [DataMember(Name = "AllowAccessToNonParticipant")]
        public string AllowAccessToNonParticipant { get; set; }

        /// <summary>
        /// Holds the value to allow the initiator to extend the due date.
        /// </summary>
        [DataMember(Name = "AllowInitiatorExtendDueDate")]
        public string AllowInitiatorExtendDueDate { get; set; }

        /// <summary>
        /// Holds the value to allow the initiator to clear the due date.
        /// </summary>
        [DataMember(Name = "AllowInitiatorClearDueDate")]
        public string AllowInitiatorClearDueDate { get; set; }

        /// <summary>
        /// Holds the value indicating whether the Vsts is connected.
        /// </summary>
        [DataMember(Name = "IsVstsConnected")]
        public bool IsVstsConnected { get; set; }

        /// <summary>
        /// Review count limit the client reads under the key "ReviewThreholdLimit"; the serialized
        /// key keeps this spelling.
        /// </summary>
        [DataMember(Name = "ReviewThreholdLimit")]
        public int ReviewThreholdLimit { get; set; }

        /// <summary>
        /// Limit for review reports, read under the key "ReviewReportsThreholdLimit".
        /// </summary>
        [DataMember(Name = "ReviewReportsThreholdLimit")]
        public int ReviewReportsThreholdLimit { get; set; }

        /// <summary>
        /// Number of invalid attempts allowed, held as an int.
        /// </summary>
        [DataMember(Name = "InvalidAttemptsLimit")]
        public int InvalidAttemptsLimit { get; set; }

        /// <summary>
        /// Held as a string rather than a bool, like the other Allow and Show flags, so callers
        /// compare its text.
        /// </summary>
        [DataMember(Name = "AllowSubmitComment")]
        public string AllowSubmitComment { get; set; }

        /// <summary>
        /// String flag for showing response actions on a review.
        /// </summary>
        [DataMember(Name = "ShowReviewResponseActions")]
        public string ShowReviewResponseActions { get; set; }

        /// <summary>
        /// String flag for whether approval needs authentication.
        /// </summary>
        [DataMember(Name = "AllowApprovalAuthentication")]
        public string AllowApprovalAuthentication { get; set; }

        /// <summary>
        /// String flag read under the key "AllowAzureDevopCredential"; that spelling is part of the
        /// contract.
        /// </summary>
        [DataMember(Name = "AllowAzureDevopCredential")]
        public string AllowAzureDevopCredential { get; set; }

        /// <summary>
        /// String flag for approval with Mr credentials, read under "AllowMrCredentialApproval".
        /// </summary>
        [DataMember(Name = "AllowMrCredentialApproval")]
        public string AllowMrCredentialApproval { get; set; }
    }
}
