/*
 * Data contract holding a user name, domain, server URL and token key for a target server,
 * serialized with an empty namespace.
 */
using System;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{    
    [Serializable]
    [DataContract(Name = "TargetServerInfo", Namespace = "")]
    public class TargetServerInfo
    {
        [DataMember(Name="UserName")]
        public string UserName { get; set; }

        [DataMember(Name = "TargetServerUrl")]
        public string TargetServerUrl { get; set; }

        [DataMember(Name = "Domain")]
        public string Domain { get; set; }

        /// <summary>
        /// The member name is kept exactly as spelled, so serialized data must use
        /// TargteServerTokenKey.
        /// </summary>
        [DataMember(Name = "TargteServerTokenKey")]
        public string TargteServerTokenKey { get; set; }
    }
}
