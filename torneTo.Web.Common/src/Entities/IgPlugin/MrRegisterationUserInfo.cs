/*
 * Data contract with an empty namespace and camel-case member names that carries a registration or
 * reset request: user name, email address, domain, both password entries and the IsReset flag;
 * nothing here compares Password with ConfirmPassword.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.IgPlugin
{
    [Serializable]
    [DataContract(Name = "mrRegisterationUserInfo", Namespace = "")]
    public class MrRegisterationUserInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "emailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "confirmPassword")]
        public string ConfirmPassword { get; set; }

        [DataMember(Name = "domainName")]
        public string DomainName { get; set; }

        [DataMember(Name = "isReset")]
        public bool IsReset { get; set; }
    }
}
