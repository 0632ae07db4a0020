/*
 * Extends ReviewRequestInfo with one extra serialized boolean, emailSend.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "ReviewRequestResult ", Namespace = "")]
    public class ReviewRequestResult : ReviewRequestInfo
    {
        [DataMember(Name = "emailSend")]
        public bool EmailSend { get; set; }

    }
}
