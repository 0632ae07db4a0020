using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities
{
    /// <summary>
    /// Defines the <see cref="DocumentDefinedPropertiesRequestModel" />.
    /// </summary>
    [DataContract(Name = "documentDefinedPropertiesRequestModel")]
    [Serializable]
    public class DocumentDefinedPropertiesRequestModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether WithValue.
        /// </summary>
        [DataMember(Name = "withValue")]
        public bool WithValue { get; set; }

        /// <summary>
        /// Gets or sets the RootWorkItemId.
        /// </summary>
        [DataMember(Name = "rootWorkItemId")]
        public int RootWorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the VersionId.
        /// </summary>
        [DataMember(Name = "versionId")]
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        [DataMember(Name = "url")]
        public string URL { get; set; }

        /// <summary>
        /// Gets or sets the FilePath.
        /// </summary>
        [DataMember(Name = "filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the FileName.
        /// </summary>
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the DocumentGuid.
        /// </summary>
        [DataMember(Name = "documentGuid")]
        public string DocumentGuid { get; set; }

        /// <summary>
        /// Gets or sets the FileType.
        /// </summary>
        [DataMember(Name = "fileType")]
        public string FileType { get; set; }

        /// <summary>
        /// Gets or sets the Tzoffset.
        /// </summary>
        [DataMember(Name = "tzoffset")]
        public float Tzoffset { get; set; }
    }
}
