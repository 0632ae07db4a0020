/*
 * Carries the inputs for a custom report: the work item ids to include, the report name, author
 * and file name, a creation time, image and template paths, a baseline service path, a work item
 * link, a UI id and a raw data string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Namespace is empty and names are matched as written, so PascalCase names such as
    /// AllWorkItemIDs and TemplatePath and the camelCase ones must keep exactly this casing.
    /// </summary>
    [DataContract(Name = "CustomReportGenerationParamters", Namespace = "")]
    [Serializable]
    public class CustomReportGenerationParamters
    {
        [DataMember(Name = "AllWorkItemIDs")]
        public List<int>? AllWorkItemIDs { get; set; }

        /// <summary>
        /// Kept as a string, so this type does no date parsing or format checking.
        /// </summary>
        [DataMember(Name = "fileCreationDateTime")]
        public string? FileCreationDateTime { get; set; }

        [DataMember(Name = "reportName")]
        public string? ReportName { get; set; }

        [DataMember(Name = "imagePath")]
        public string? ImagePath { get; set; }

        [DataMember(Name = "BaselineServiceServerPath")]
        public string? BaselineServiceServerPath { get; set; }

        [DataMember(Name = "data")]
        public string? Data { get; set; }

        [DataMember(Name = "fileName")]
        public string? FileName { get; set; }

        [DataMember(Name = "reportAuthor")]
        public string? ReportAuthor { get; set; }

        [DataMember(Name = "workItemUrl")]
        public string? WorkItemUrl { get; set; }

        [DataMember(Name = "uiGuid")]
        public string? UiGuid { get; set; }

        [DataMember(Name = "TemplatePath")]
        public string? TemplatePath { get; set; }
    }
}
