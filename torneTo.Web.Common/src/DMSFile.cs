/*
 * Describes one stored file entry: its ids, owner, project and team, parent, name and content id,
 * the deletion, check-in/out, sharing and favorite flags, timestamps and several loosely typed
 * members. The C# property names are lower case, while the wire names are set per member:
 * PascalCase for the first group and camelCase from groupId onward.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// No Namespace is given, so the contract takes the default namespace derived from the CLR
    /// namespace, unlike the types here that set Namespace to empty; XML payloads must match it.
    /// </summary>
    [DataContract(Name = "DMSFile")]
    [Serializable]
    public class DMSFile
    {
        [DataMember(Name = "Id")]
        public string? id
        {
            get;set;
        } 
        [DataMember(Name = "FileId")]
        public string? fileId
        {
            get; set;
        }
        [DataMember(Name = "UserId")]
        public string? userId
        {
            get; set;
        }
        [DataMember(Name = "ProjectId")]
        public string? projectId
        {
            get; set;
        }
        [DataMember(Name = "TeamId")]
        public string? teamId
        {
            get; set;
        }
        [DataMember(Name = "Parent")]
        public string? parent
        {
            get; set;
        }
        [DataMember(Name = "Name")]
        public string? name
        {
            get; set;
        }

        /// <summary>
        /// Contains PostGreSql Guid
        /// </summary>
        [DataMember(Name = "ContentId")]
        public string? contentId
        {
            get; set;
        }
        [DataMember(Name = "IsDeleted")]
        public bool isDeleted
        {
            get; set;
        }
        /// <summary>
        /// DateTime is a value type, so an absent timestamp reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        [DataMember(Name = "CreatedDateTime")]
        public DateTime createdDateTime
        {
            get; set;
        }
        [DataMember(Name = "EditDateTime")]
        public DateTime editDateTime
        {
            get; set;
        }
        [DataMember(Name = "groupId")]
        public string? groupId
        {
            get; set;
        }
        [DataMember(Name = "path")]
        public string? path
        {
            get; set;
        }
        [DataMember(Name = "isCheckIn")]
        public bool isCheckIn
        {
            get; set;
        }
        [DataMember(Name = "isCheckOut")]
        public bool isCheckOut
        {
            get; set;
        }
        /// <summary>
        /// This and the other object-typed members accept any shape, so readers must inspect or
        /// cast the runtime value, and data-contract serialization needs the concrete type to be
        /// known.
        /// </summary>
        [DataMember(Name = "lastModifiedBy")]
        public object lastModifiedBy
        {
            get; set;
        }
        [DataMember(Name = "createdBy")]
        public object createdBy
        {
            get; set;
        }
        [DataMember(Name = "repositoryId")]
        public object repositoryId
        {
            get; set;
        }
        [DataMember(Name = "url")]
        public object url
        {
            get; set;
        }
        [DataMember(Name = "checkOutBy")]
        public object checkOutBy
        {
            get; set;
        }
        [DataMember(Name = "comments")]
        public object comments
        {
            get; set;
        }
        [DataMember(Name = "isShared")]
        public bool isShared
        {
            get; set;
        }
        [DataMember(Name = "isFavorite")]
        public bool isFavorite
        {
            get; set;
        }
        [DataMember(Name = "versions")]
        public object versions
        {
            get; set;
        }
    }
}
