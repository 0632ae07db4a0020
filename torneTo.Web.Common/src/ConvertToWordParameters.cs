using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Contains data to convert to Word.
    /// </summary>
    [DataContract(Name = "ConvertToWordParameters", Namespace = "")]
    [Serializable]
    public class ConvertToWordParameters
    {
        /// <summary>
        /// Gets or sets the File Name.
        /// </summary>
        [DataMember(Name = "fileName")]
        public string? FileName { get; set; }

        /// <summary>
        /// Gets or sets the File Html Content.
        /// </summary>
        [DataMember(Name = "fileHtmlContent")]
        public string? FileHtmlContent { get; set; }

        /// <summary>
        /// Gets or sets the File Type.
        /// </summary>
        [DataMember(Name = "fileType")]
        public string? FileType { get; set; }
    }
}
