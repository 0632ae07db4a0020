using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents OAuthAccessTokenInfo object.
    /// </summary>
    [System.Serializable]
    [DataContract(Name = "OAuthAccessTokenInfo", Namespace = "")]
    public class OAuthAccessTokenInfo
    {       
        /// <summary>
        /// Gets or sets OAuth TokenKey.
        /// </summary>
        [DataMember(Name = "OAuthTokenKey")]
        public string OAuthTokenKey { get; set; } 

        /// <summary>
        /// Gets or sets OAuth TokenExpireTime.
        /// </summary>
        [DataMember(Name = "OAuthTokenExpireDateTime")]
        public System.DateTime OAuthTokenExpireDateTime { get; set; }
    }
}
