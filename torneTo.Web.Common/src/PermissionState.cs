/*
 * Flags for a permission's state, with EnumMember wire names. NotSet is 1, not 0, so
 * default(PermissionState) is a zero that matches no member.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    // Other names callers use: Denied -> Deny; Inherit -> NotSet.
    [Serializable]
    [DataContract(Name = "PermissionState")]
    [Flags]
    public enum PermissionState
    {

        [EnumMember(Value = "notSet")]
        NotSet = 0x01,

        [EnumMember(Value = "allow")]
        Allow = 0x02,

        [EnumMember(Value = "deny")]
        Deny = 0x04
    }
}
