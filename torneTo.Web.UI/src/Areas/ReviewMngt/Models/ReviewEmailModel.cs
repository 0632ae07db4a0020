using System;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the parameters to submit for sending email
    /// </summary>
    [Serializable]
    [DataContract(Name = "reviewEmailModel ", Namespace = "")]
    public class ReviewEmailModel
    {
        /// <summary>
        /// Holds the email recipients detail
        /// </summary>
        [DataMember(Name = "emailTo")]
        public string EmailTo { get; set; }

        /// <summary>
        /// Holds the email subject
        /// </summary>
        [DataMember(Name = "emailSubject")]
        public string EmailSubject { get; set; }

        /// <summary>
        /// Email email content
        /// </summary>
        [DataMember(Name = "emailContent")]
        public string EmailContent { get; set; }
    }
}
