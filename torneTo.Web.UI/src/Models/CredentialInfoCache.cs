/*
 * Holds a data contract named CredentialCache whose UserCache maps each string key to its own
 * string-to-string dictionary.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Models
{
    [DataContract(Namespace = "", Name = "CredentialCache")]
    public class CredentialInfoCache
    {
        [DataMember(Name = "UserCache")]
        public Dictionary<string, Dictionary<string, string>> UserCache { get; set; }
    }
}
