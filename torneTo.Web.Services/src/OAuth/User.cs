using System.Runtime.Serialization;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services.OAuth
{
    /// <summary>
    /// Password and OAuthAccessToken are data members, so they appear in every serialized copy,
    /// including inside a serialized WorkSpaceSession.
    /// </summary>
    [DataContract(Name = "User")]
    public class User
    {
        /// <summary>
        /// Get Or Sets the User Credentials - Login
        /// </summary>
        [DataMember(Name = "Login")]
        public string Login { get; set; }

        /// <summary>
        /// Get Or Sets the User Credentials - Password
        /// </summary>
        [DataMember(Name = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Name of the Domain
        /// </summary>
        [DataMember(Name = "Domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Get Or Sets the OAuth Access Token
        /// </summary>
        [DataMember(Name = "OAuthAccessToken")]
        public string OAuthAccessToken { get; set; }
    }
}
