using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities
{
    /// <summary>
    /// Defines the <see cref="ImageFileData" />.
    /// </summary>
    [DataContract(Name = "ImageFileData")]
    public class ImageFileData
    {
        /// <summary>
        /// Gets or sets the WorkItemId.
        /// </summary>
        [DataMember(Name = "WorkItemId")]
        public string WorkItemId { get; set; }

        /// <summary>
        /// Gets or sets the FileStream.
        /// </summary>
        [DataMember(Name = "FileStream")]
        public byte[] FileStream { get; set; }

        /// <summary>
        /// Gets or sets the FileSaveLocation.
        /// </summary>
        [DataMember(Name = "FileSaveLocation")]
        public string FileSaveLocation { get; set; }
    }
}
