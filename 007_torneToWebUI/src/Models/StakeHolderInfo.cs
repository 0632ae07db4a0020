using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// A Source Control user or group offered as a stakeholder; a group holds its members in SubStakeholders.
    /// </summary>
    [Serializable]
    public class StakeHolderInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string AccountName { get; set; }
        public string DomainName { get; set; }
        public string UserStatus { get; set; }
        public string Role { get; set; }
        public bool IsCurrentUser { get; set; }
        public bool IsGroup { get; set; }
        public IdentityAssociatedGroup StakeholderAssociatedGroup { get; set; }
        public List<StakeHolderInfo> SubStakeholders { get; set; }
    }
}
