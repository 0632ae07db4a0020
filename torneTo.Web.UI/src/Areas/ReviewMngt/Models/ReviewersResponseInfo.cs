using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the reviewers review information
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewersResponseInfo", Namespace = "")]
    public class ReviewersResponseInfo
    {
        /// <summary>
        /// Holds the serial number
        /// </summary>
        [DataMember(Name = "serialNumber")]
        public int SerialNumber { get; set; }

        /// <summary>
        /// Holds the reviewer name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds the reviewer email address
        /// </summary>
        [DataMember(Name = "emailaddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Holds the review progress progress
        /// </summary>
        [DataMember(Name = "responseProgress")]
        public string ResponseProgress { get; set; }

        /// <summary>
        /// Holds the respond all information
        /// </summary>
        [DataMember(Name = "respondAll")]
        public bool RespondAll { get; set; }

        /// <summary>
        /// Holds the review completion status
        /// </summary>
        [DataMember(Name = "reviewCompleted")]
        public bool ReviewCompleted { get; set; }

        /// <summary>
        /// Holds the deleted user information
        /// </summary>
        [DataMember(Name = "isDeletedUser")]
        public bool IsDeletedUser { get; set; }
    }
}
