using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Result of validating a user: the status code and, on success, the authentication type that passed.
    /// </summary>
    [DataContract]
    public class AuthenticationStatus
    {
        [DataMember]
        public WAStatusCode StatusCode { get; set; }

        [DataMember]
        public string StatusMessage { get; set; }
    }
}
