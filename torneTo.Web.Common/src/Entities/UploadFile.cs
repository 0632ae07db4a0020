using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace torneTo.Web.Common.Entities
{
    /// <summary>
    /// Defines the <see cref="UploadFile" />
    /// </summary>
    [DataContract(Name= "UploadFile")]
    [Serializable]
    public class UploadFile
    {
        /// <summary>
        /// Gets or sets the FileName
        /// </summary>
        [DataMember(Name = "Type")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the FileData
        /// </summary>
        [DataMember(Name = "FileData")]
        public byte[] FileData { get; set; }
        /// <summary>
        /// Gets or sets the FilePath
        /// </summary>
        [DataMember(Name = "FilePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the Base64String
        /// </summary>
        [DataMember(Name = "Base64String")]
        public string Base64String { get; set; }

        /// <summary>
        /// Gets or sets the IsOverwrite
        /// </summary>
        [DataMember(Name = "IsOverwrite")]
        public bool IsOverwrite { get; set; }
    }
}
