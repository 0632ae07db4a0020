/*
 * Returns the outcome of a file copy: the resulting path and name, the copied item, a status code,
 * a success flag, a versioning result, section content, a read-only flag and a document id.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class CopyFileResult
    {
        [DataMember(Name = "filePath")]
        public string? FilePath
        {
            get; set;
        }
        /// <summary>
        /// Exchanged under the wire name fileName.
        /// </summary>
        [DataMember(Name = "fileName")]
        public string? FilName
        {
            get; set;
        }
            [DataMember(Name = "scFileItem")]
        public ScFileItem? ScFileItem
        {
            get; set;
        }
        [DataMember(Name = "waStatusCode")]
        public WAStatusCode WaStatusCode
        {
            get; set;
        }
        [DataMember(Name = "isSuccess")]
        public bool IsSuccess
        {
            get; set;
        }
        [DataMember(Name = "versionManagementResult")]
        public VersionManagementResult? VersionManagementResult
        {
            get; set;
        }
        [DataMember(Name = "smartDocsSectionContent")]
        public string SmartDocsSectionContent { get; set; }

        [DataMember(Name = "isReadOnly")]
        public bool IsReadOnly { get; set; }
        [DataMember(Name = "documentGuid")]
        public string? DocumentGuid { get; set; }
    }
}
