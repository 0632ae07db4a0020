using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Contains data aboutexport file result.
    /// </summary>
    [DataContract(Name = "exportFileResult", Namespace = "")]
    public class ExportFileResult
    {
        /// <summary>
        /// Gets or sets the ReportOutput Type.
        /// </summary>
        [DataMember(Name = "reportOutputType")]
        public ExportFiletOutputType ReportOutputType { get; set; }

        /// <summary>
        /// Gets or sets the export file name.
        /// </summary>
        [DataMember(Name = "fileName")]
        public string? FileName { get; set; }

        /// <summary>
        /// Gets or sets the export file content in bytes.
        /// </summary>
        [DataMember(Name = "fileBytes")]
        public byte[]? FileBytes { get; set; }

        /// <summary>
        /// Gets or sets the Success.
        /// </summary>
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the  file Guid.
        /// </summary>
        [DataMember(Name = "guid")]
        public string? Guid { get; set; }

        /// <summary>
        /// Gets or sets the Export file content in ExportFilePathResult.
        /// </summary>
        [DataMember(Name = "filesPath")]
        public ExportFilePathResult? FilesPath { get; set; }

        /// <summary>
        /// Optional outputs that sit next to FileBytes; any of them may be null depending on the
        /// export.
        /// </summary>
        [DataMember(Name = "html")]
        public string? Html { get; set; }

        [DataMember(Name = "message")]
        public string? Message { get; set; }
        /// <summary>
        /// Code and Message are strings, so callers compare them as text.
        /// </summary>
        [DataMember(Name = "code")]
        public string? Code { get; set; }

        [DataMember(Name = "testPlanCollection")]
        public string? TestPlanCollection { get; set; }
    }
}
