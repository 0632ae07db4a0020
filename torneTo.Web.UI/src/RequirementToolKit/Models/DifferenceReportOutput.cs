using torneTo.Web.Common;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Report Output
    /// </summary>
    [DataContract(Namespace = "", Name = "DifferenceReportOutput")]
    public class DifferenceReportOutput
    {
        /// <summary>
        /// Gets or sets the Report Output Type
        /// </summary>
        [DataMember(Name = "ReportOutputType")]
        public ReportOutputType ReportOutputType { get; set; }

        /// <summary>
        /// Gets or sets the Report Name
        /// </summary>
        [DataMember(Name = "ReportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// Gets or sets the File Bytes
        /// </summary>
        [DataMember(Name = "FileBytes")]
        public byte[] FileBytes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the result was successful.
        /// </summary>
        [DataMember(Name = "Success")]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the Message
        /// </summary>
        [DataMember(Name = "Message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the Code
        /// </summary>
        [DataMember(Name = "Code")]
        public string Code { get; set; }
    }
}
