using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// The contract name differs from the class name ("ReviewRespondedUserInfo ", trailing space
    /// included). Clients see the contract name.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewRespondedUserInfo ", Namespace = "")]
    public class ReviewRespondedUser
    {
        /// <summary>
        /// Gets or sets the review reviewers
        /// </summary>
        [DataMember(Name = "Reviewers")]
        public List<UserInfo> Reviewers { get; set; }

        /// <summary>
        /// Gets or sets the review approvers
        /// </summary>
        [DataMember(Name = "Approvers")]
        public List<UserInfo> Approvers { get; set; }
    }
}
