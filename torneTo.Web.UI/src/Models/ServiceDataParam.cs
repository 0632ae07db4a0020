namespace torneTo.Web.UI.Models
{
using System.Runtime.Serialization;

    /// <summary>
    /// Represents the service data Param
    /// </summary>
    public class ServiceDataParam
    {
        /// <summary>
        /// Gets or Sets the Type
        /// </summary>
        [DataMember(Name = "Type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or Sets the ServerPath
        /// </summary>
        [DataMember(Name = "ServerPath")]
        public string ServerPath { get; set; }

        /// <summary>
        /// Gets or Sets the FileData
        /// </summary>
        [DataMember(Name = "FileData")]
        public byte[] FileData { get; set; }

        /// <summary>
        /// Gets or Sets the WithWorkItem
        /// </summary>
        [DataMember(Name = "WithWorkItem")]
        public bool WithWorkItem { get; set; }

        /// <summary>
        /// Gets or Sets the FileName
        /// </summary>
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or Sets the Image Data
        /// </summary>
        [DataMember(Name = "ImageData")]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Gets or Sets the Image Description
        /// </summary>
        [DataMember(Name = "ImageDescription")]
        public byte[] ImageDescription { get; set; }

        /// <summary>
        /// Gets or Sets the ImagePath
        /// </summary>
        [DataMember(Name = "ImagePath")]
        public string ImagePath { get; set; }

        /// <summary>
        /// Gets or Sets the StartTag
        /// </summary>
        [DataMember(Name = "StartTag")]
        public string StartTag { get; set; }

        /// <summary>
        /// Gets or Sets the EndTag
        /// </summary>
        [DataMember(Name = "EndTag")]
        public string EndTag { get; set; }

        /// <summary>
        /// Gets or Sets the WorkItemId
        /// </summary>
        [DataMember(Name = "WorkItemId")]
        public string WorkItemId { get; set; }

        /// <summary>
        /// Gets or Sets the MaintainOldDescription
        /// </summary>
        [DataMember(Name = "MaintainOldDescription")]
        public bool MaintainOldDescription { get; set; }
    }
}
