using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Contains data to convert to Word.
    /// </summary>
    [DataContract(Name = "ConvertToWordResult", Namespace = "")]
    [Serializable]
    public class ConvertToWordResult
    {
        /// <summary>
        /// Gets or sets the File Name.
        /// </summary>
        [DataMember(Name = "fileName")]
        public string? FileName { get; set; }

        /// <summary>
        /// Gets or sets the File bytes.
        /// </summary>
        [DataMember(Name = "FileBytes")]
        public byte[]? FileBytes { get; set; }

        /// <summary>
        /// Gets or sets the Success.
        /// </summary>
        [DataMember(Name = "Success")]
        public bool Success { get; set; }
    }
}
