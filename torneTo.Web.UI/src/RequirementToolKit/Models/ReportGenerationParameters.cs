using torneTo.Web.Common;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    /// <summary>
    /// Represents the report generation parameters.
    /// </summary>
    [DataContract(Namespace = "", Name = "ReportGenerationParameters")]
    [Serializable]
    public class ReportGenerationParameters
    {
        /// <summary>
        /// Gets or sets the doc Guid
        /// </summary>
        [DataMember(Name = "DocGuid")]
        public string DocGuid { get; set; }

        /// <summary>
        /// Gets or sets the report output type
        /// </summary>
        [DataMember(Name = "ReportOutputType")]
        public ReportOutputType ReportOutputType { get; set; }

        /// <summary>
        /// Gets or sets the report name
        /// </summary>
        [DataMember(Name = "ReportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it supports summarize report
        /// </summary>
        [DataMember(Name = "SummarizeReport")]
        public bool SummarizeReport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Compare with current state
        /// </summary>
        [DataMember(Name = "CompareWithCurrentState")]
        public bool CompareWithCurrentState { get; set; }

        /// <summary>
        /// Gets or sets the BaselineComparisonResultProp
        /// </summary>
        public BaselineComparisonResult BaselineComparisonResultProp { get; set; }

        /// <summary>
        /// Gets the report type
        /// </summary>
        public string ReportType
        {
            // ReportType is computed from SummarizeReport on every read and has no setter, so it
            // can never disagree with that flag. True gives "Summarize", and false, which is the
            // default for a new or deserialized instance without the flag, gives "Detailed". It
            // carries no DataMember attribute, so data contract serialization does not write it.
            // Receivers rebuild it from SummarizeReport. Consumers comparing it must match these
            // exact spellings, because ordinal string comparison is case-sensitive.
            get { return this.SummarizeReport ? "Summarize" : "Detailed"; }
        }

        /// <summary>
        /// Gets or sets the server name
        /// </summary>
        [DataMember(Name = "ServerName")]
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the collection name
        /// </summary>
        [DataMember(Name = "CollectionName")]
        public string CollectionName { get; set; }

        /// <summary>
        /// Gets or sets the project name
        /// </summary>
        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the image path
        /// </summary>
        [DataMember(Name = "ImagePath")]
        public string ImagePath { get; set; }

        /// <summary>
        /// Gets or sets the image count
        /// </summary>
        [DataMember(Name = "ImageCount")]
        public int ImageCount { get; set; }

        /// <summary>
        /// Gets or sets the user token key
        /// </summary>
        [DataMember(Name = "UserTokenKey")]
        public string UserTokenKey { get; set; }

        /// <summary>
        /// Gets a value indicating whether it is required to show all the
        /// work items in the difference report
        /// </summary>
        [DataMember(Name = "ShowAllWorkItems")]
        public bool ShowAllWorkItems { get; set; }

        /// <summary>
        /// Gets the first baseline label
        /// </summary>
        [DataMember(Name = "FirstBaselineLabel")]
        public string FirstBaselineLabel { get; set; }

        /// <summary>
        /// Gets the second baseline label
        /// </summary>
        [DataMember(Name = "SecondBaselineLabel")]
        public string SecondBaselineLabel { get; set; }

        /// <summary>
        /// Gets the time zone offset
        /// </summary>
        [DataMember(Name = "TZOffset")]
        public double TZOffset { get; set; }

        /// <summary>
        /// Gets the relative baseline service server path
        /// </summary>
        [DataMember(Name = "BaselineServiceServerPath")]
        public string BaselineServiceServerPath { get; set; }

        /// <summary>
        /// Gets the team name
        /// </summary>
        [DataMember(Name = "TeamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// Gets or sets the data
        /// </summary>
        [DataMember(Name = "Data")]
        public string Data { get; set; }

        /// <summary>
        /// Gets or sets the ui unique guid
        /// </summary>
        [DataMember(Name = "uiGuid")]
        public string UiGuid { get; set; }

        /// <summary>
        /// Gets the template Name.
        /// </summary>
        [DataMember(Name = "TemplateName")]
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets the template Path.
        /// </summary>
        [DataMember(Name = "TemplatePath")]
        public string TemplatePath { get; set; }

        /// <summary>
        /// Gets or sets the compareType.
        /// </summary>
        [DataMember(Name = "compareType")]
        public CompareBaselineTypes CompareType { get; set; }

        /// <summary>
        /// Gets or sets the queryName.
        /// </summary>
        [DataMember(Name = "queryName")]
        public string QueryName { get; set; }

        /// <summary>
        /// Gets the AccessToken Key.
        /// </summary>
        [DataMember(Name = "currentAccessToken")]
        public string CurrentAccessToken { get; set; }

        /// <summary>
        /// Gets or sets the operation state.
        /// </summary>
        [DataMember(Name = "operationState")]
        public DifferenceReportOperationState OperationState { get; set; }

        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        [DataMember(Name = "operation")]
        public DifferenceReportOperation Operation { get; set; }

        /// <summary>
        /// Gets or sets the result Count.
        /// </summary>
        [DataMember(Name = "redisResultCount")]
        public int RedisResultCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a genuine authorization exception occurred.
        /// </summary>
        [DataMember(Name = "genuineAuthorizationException")]
        public bool GenuineAuthorizationException { get; set; } // To check genuine TFS errors.

        /// <summary>
        /// Gets or sets the UserInterfaceRandomNumber.
        /// </summary>
        [DataMember(Name = "userInterfaceRandomNumber")]
        public string UserInterfaceRandomNumber { get; set; }

        /// <summary>
        /// Gets or sets the redisPageSize.
        /// </summary>
        [DataMember(Name = "redisPageSize")]
        public int RedisPageSize { get; set; }

        /// <summary>
        /// Gets or sets the isContextualComparison.
        /// </summary>
        [DataMember(Name = "isContextualComparison")]
        public bool IsContextualComparison { get; set; } // To check contextual comparison.

        /// <summary>
        /// Gets or sets the documentProperties for xml.
        /// </summary>
        [DataMember(Name = "documentProperties")]
        public string DocumentProperties { get; set; }

        /// <summary>
        /// Gets or sets the SystemProperties for xml.
        /// </summary>
        [DataMember(Name = "systemProperties")]
        public string SystemProperties { get; set; }

        /// <summary>
        /// Gets or sets the filteredData.
        /// </summary>
        [DataMember(Name = "filteredData")]
        public System.Collections.Generic.List<int> FilteredData { get; set; }

        /// <summary>
        /// Gets or sets the IsSaveInDMS.
        /// </summary>
        [DataMember(Name = "IsSaveInDMS")]
        public bool IsSaveInDMS { get; set; }

        /// <summary>
        /// Gets or sets the IsOverWrite.
        /// </summary>
        [DataMember(Name = "IsOverWrite")]
        public bool IsOverWrite { get; set; }

        /// <summary>
        /// Gets or sets the RepoFolderPath.
        /// </summary>
        [DataMember(Name = "RepoFolderPath")]
        public string RepoFolderPath { get; set; }

        /// <summary>
        /// Gets or sets the test info collection.
        /// </summary>
        [DataMember(Name = "testInfoCollection")]
        public string TestInfoCollection { get; set; }
    }
}
