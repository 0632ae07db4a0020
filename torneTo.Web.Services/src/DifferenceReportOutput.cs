#region using directives

using System.Runtime.Serialization;
using torneTo.Web.Common;

#endregion

namespace torneTo.Web.Services
{
    /// <summary>
    /// Output Object for download report operation.
    /// </summary>
    [DataContract(Name = "DifferenceReportOutput", Namespace = "")]
    public class DifferenceReportOutput
    {
        /// <summary>
        /// contains the output type of the report.
        /// </summary>
        [DataMember(Name = "ReportOutputType")]
        public ReportOutputType ReportOutputType { get; set; }

        /// <summary>
        /// contains the report name.
        /// </summary>
        [DataMember(Name = "ReportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// contains the byte array of the report.
        /// </summary>
        [DataMember(Name = "FileBytes")]
        public byte[] FileBytes { get; set; }

        /// <summary>
        /// flag determines whether the request was success or not.
        /// </summary>
        [DataMember(Name = "Success")]
        public bool Success { get; set; }

        /// <summary>
        /// contains message describing the request.
        /// </summary>
        [DataMember(Name = "Message")]
        public string Message { get; set; }

        /// <summary>
        /// Represents Code which client can consume.
        /// </summary>
        [DataMember(Name = "Code")]
        public string Code { get; set; }
    }
}
