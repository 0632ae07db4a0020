/*
 * Parameter objects for a file-download plugin, mapped to fixed wire names by DataContract
 * serialization. The base class carries the document format, HTML, template, property and
 * repository-save options. The review-audit subclass adds work-item, report and file fields. Both
 * classes only hold values.
 */
using System.Runtime.Serialization;
using System.Web.Mvc;
using System.Xml.Serialization;
using torneTo.Web.Common;
using Kendo.Mvc.UI;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// The DataMember Name strings are what the serializer reads and writes. Renaming a C# property
    /// leaves the wire format unchanged, but editing a Name string alters it. Casing is mixed:
    /// TemplateName and IsSaveInDMS keep capitals, while docFormat does not.
    /// </summary>
    [DataContract(Name = "FileDownloadPluginParameters")]
    public class FileDownloadPluginParameters
    {
        [DataMember(Name = "docFormat")]
        public string DocFormat { get; set; }

        [DataMember(Name = "reportName")]
        public string ReportName { get; set; }

        [DataMember(Name = "html")]
        public string Html { get; set; }

        [DataMember(Name = "component")]
        public string Component { get; set; }

        [DataMember(Name = "uiGuid")]
        public string UiGuid { get; set; }

        [DataMember(Name = "TemplateName")]
        public string TemplateName { get; set; }

        [DataMember(Name = "TemplatePath")]
        public string TemplatePath { get; set; }

        [DataMember(Name = "docGuid")]
        public string DocGuid { get; set; }

        [DataMember(Name = "documentProperties")]
        public string DocumentProperties { get; set; }

        [DataMember(Name = "systemProperties")]
        public string SystemProperties { get; set; }

        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }

        /// <summary>
        /// Under DataContract deserialization, a bool member that is missing from the incoming data
        /// stays false.
        /// </summary>
        [DataMember(Name = "isCompareWithOtherVersion")]
        public bool IsCompareWithOtherVersion { get; set; }

        [DataMember(Name = "IsSaveInDMS")]
        public bool IsSaveInDMS { get; set; }

        [DataMember(Name = "IsOverWrite")]
        public bool IsOverWrite { get; set; }

        [DataMember(Name = "RepoFolderPath")]
        public string RepoFolderPath { get; set; }

        [DataMember(Name = "testInfoCollection")]
        public string TestInfoCollection { get; set; }
    }

    /// <summary>
    /// Inherits every base member unchanged, and DataContract serialization writes the base class
    /// members before the derived ones.
    /// </summary>
    [DataContract(Name = "ReviewAuditReportFileDownloadPluginParameters")]
    public class ReviewAuditReportFileDownloadPluginParameters : FileDownloadPluginParameters
    {
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }

        [DataMember(Name = "fileCreationTime")]
        public string FileCreationTime { get; set; }

        [DataMember(Name = "selectedReport")]
        public string SelectedReport { get; set; }

        [DataMember(Name = "selectedCss")]
        public string SelectedCss { get; set; }

        [DataMember(Name = "workItemUrl")]
        public string WorkItemUrl { get; set; }

        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        [DataMember(Name = "reportAuthor")]
        public string ReportAuthor { get; set; }

        /// <summary>
        /// Typed as the ReviewReportType enum rather than a string, so an incoming value has to
        /// match one of that enum's members.
        /// </summary>
        [DataMember(Name = "reportType")]
        public ReviewReportType ReportType { get; set; }

        [DataMember(Name = "reportKey")]
        public string ReportKey { get; set; }
    }
}
