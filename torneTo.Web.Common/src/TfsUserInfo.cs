/*
 * One user as a data contract: an id, account, display and domain names, an email address and a
 * flag marking the signed-in user. Every member is a settable property, so IsLoggedInUser is
 * whatever the sender set, not worked out here.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TfsUserInfo ", Namespace = "")]
    public class TfsUserInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "accountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "emailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "domainName")]
        public string DomainName { get; set; }

        [DataMember(Name = "isLoggedInUser")]
        public bool IsLoggedInUser { get; set; }

    }
}
