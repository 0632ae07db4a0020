/*
 * Carries one person taking part in a review as a data contract with an empty namespace, so each
 * property is read and written under its DataMember key (for example emailId, isUserResponded)
 * rather than its C# name.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>A user taking part in a review (reviewer, approver, initiator).</summary>
    [DataContract(Name = "UserInfo", Namespace = "")]
    [Serializable]
    public class UserInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "emailId")]
        public string EmailId { get; set; }
        [DataMember(Name = "accountName")]
        public string AccountName { get; set; }
        [DataMember(Name = "domainName")]
        public string DomainName { get; set; }
        [DataMember(Name = "role")]
        public string Role { get; set; }
        [DataMember(Name = "status")]
        public string Status { get; set; }
        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }
        /// <summary>
        /// A plain bool, so a serialized object without isUserResponded leaves it false.
        /// </summary>
        [DataMember(Name = "isUserResponded")]
        public bool IsUserResponded { get; set; }
        /// <summary>
        /// The group the person belongs to in the review, carried as its own data contract object;
        /// it may be null.
        /// </summary>
        [DataMember(Name = "stakeholderAssociatedGroup")]
        public IdentityAssociatedGroup StakeholderAssociatedGroup { get; set; }
    }
}
