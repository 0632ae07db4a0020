/*
 * Flags for what a group is tied to, collection (1) and project (2), so 3 means both. EnumMember
 * sets the lower-case serialized names.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    // Other names callers use: TfsProject -> Project.
    [Serializable]
    [DataContract(Name = "GroupAssociation")]
    [Flags]
    public enum GroupAssociation
    {
        [EnumMember(Value = "collection")]
        Collection = 1,

        [EnumMember(Value = "project")]
        Project = 2,

    }


}
