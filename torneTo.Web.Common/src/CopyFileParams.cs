/*
 * Carries a file copy request: the source path, new title and destination folder, versioning
 * choices, link and attachment options, access token keys, and the target project and team. The
 * target fields, together with IsSameProject and IsDifferentTeamSelected, describe where the copy
 * lands relative to the source. Any flag the payload omits stays false and any omitted string
 * stays null.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class CopyFileParams
    {
        [DataMember(Name = "newTitle")]
        public string? NewTitle
        {
            get; set;
        }
        [DataMember(Name = "filePath")]
        public string? FilePath
        {
            get; set;
        }
        [DataMember(Name = "parentFolderPath")]
        public string? ParentFolderPath
        {
            get; set;
        }

        [DataMember(Name = "isReadOnly")]
        public bool IsReadOnly
        {
            get;
            set;
        }

        [DataMember(Name = "linkToSourceDocument")]
        public bool LinkToSourceDocument
        {
            get;
            set;
        }


        [DataMember(Name = "versionTitleName")]
        public string? VersionTitleName
        {
            get; set;
        }

        /// <summary>
        /// Free-form string; this type accepts any value and does not check it against a fixed set.
        /// </summary>
        [DataMember(Name = "typeOfCopy")]
        public string? TypeOfCopy
        {
            get; set;
        }

        [DataMember(Name = "createVersionOfCopiedFile")]
        public bool CreateVersionOfCopiedFile
        {
            get;
            set;
        }

        [DataMember(Name = "versionId")]
        public string? VersionId
        {
            get; set;
        }


        [DataMember(Name = "isLinkWithSourceWorkItem")]
        public bool IsLinkWithSourceWorkItem
        {
            get;
            set;
        }

        [DataMember(Name = "isIncludeExistingLink")]
        public bool IsIncludeExistingLink
        {
            get;
            set;
        }

        [DataMember(Name = "isIncludeExistingAttachement")]
        public bool IsIncludeExistingAttachement
        {
            get;
            set;
        }

        [DataMember(Name = "isOpenTargetFileInNewTab")]
        public bool IsOpenTargetFileInNewTab
        {
            get;
            set;
        }

        /// <summary>
        /// Paired with TargetAccessTokenKey below, so one request can carry separate keys for the
        /// source and the target side.
        /// </summary>
        [DataMember(Name = "accessTokenKey")]
        public string? AccessTokenKey
        {
            get;set;
        }

        [DataMember(Name = "targetAccessTokenKey")]
        public string? TargetAccessTokenKey
        {
            get; set;
        }


        [DataMember(Name = "areaPath")]
        public string? AreaPath
        {
            get; set;
        }

        /// <summary>
        /// The wire name is all lower case (targetprojectguid), unlike the camelCase names around
        /// it, so senders must match that exact spelling.
        /// </summary>
        [DataMember(Name = "targetprojectguid")]
        public string? TargetProjectGuid
        {
            get;set;
        }

        [DataMember(Name = "targetProjectName")]
        public string? TargetProjectName
        {
            get; set;
        }

        [DataMember(Name = "targetTeamName")]
        public string? TargetTeamName
        {
            get; set;
        }

        [DataMember(Name = "targetTeamGuid")]
        public string? TargetTeamGuid
        {
            get; set;
        }

        [DataMember(Name = "isDifferentTeamSelected")]
        public bool IsDifferentTeamSelected
        {
            get; set;
        }

        [DataMember(Name = "isSameProject")]
        public bool IsSameProject
        {
            get; set;
        }
    }
}
