#region using directives

using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.BAL;
using torneTo.Web.Common;

#endregion

namespace torneTo.Web.Services
{
    /// <summary>
    /// Holder class for parameters to be passed for report generation.
    /// </summary>
    [DataContract(Name = "ReportGenerationParameters", Namespace = "")]
    public class ReportGenerationParameters
    {
        /// <summary>
        /// contains documentguid for which data needs to be retrived.
        /// </summary>
        [DataMember(Name = "DocGuid")]
        public string DocGuid { get; set; }

        /// <summary>
        /// contains type of file on which to convert result.
        /// </summary>
        [DataMember(Name = "ReportOutputType")]
        public torneTo.Web.Common.ReportOutputType ReportOutputType { get; set; }

        /// <summary>
        /// contains the name of file to be generatd.
        /// </summary>
        [DataMember(Name = "ReportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// contains the flag for generating the summarize report.
        /// </summary>
        [DataMember(Name = "SummarizeReport")]
        public bool SummarizeReport { get; set; }

        /// <summary>
        /// contains the flag for comarison with current state.
        /// </summary>
        [DataMember(Name = "CompareWithCurrentState")]
        public bool CompareWithCurrentState { get; set; }

        /// <summary>
        /// This property has no DataMember attribute, so it is never serialized. It holds a value
        /// only within the server process.
        /// </summary>
        public BaselineComparisonResult BaselineComparisonResultProp { get; set; }

        /// <summary>
        /// Computed from SummarizeReport and not serialized. Any value other than true gives
        /// "Detailed".
        /// </summary>
        public string ReportType
        {
            get
            {
                if (SummarizeReport)
                    return "Summarize";
                return "Detailed";
            }
        }

        /// <summary>
        /// contains the server name.
        /// </summary>
        [DataMember(Name = "ServerName")]
        public string ServerName { get; set; }


        /// <summary>
        /// contains the project collection name.
        /// </summary>
        [DataMember(Name = "CollectionName")]
        public string CollectionName { get; set; }

        /// <summary>
        /// contains the project name.
        /// </summary>
        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; set; }

        /// <summary>
        /// holds the image path.
        /// </summary>
        [DataMember(Name = "ImagePath")]
        public string ImagePath { get; set; }

        /// <summary>
        /// holds the image count.
        /// </summary>
        [DataMember(Name = "ImageCount")]
        public int ImageCount { get; set; }

        /// <summary>
        /// User token key.
        /// </summary>
        [DataMember(Name = "UserTokenKey")]
        public string UserTokenKey { get; set; }

        /// <summary>
        /// Show all work items flag.
        /// </summary>
        [DataMember(Name = "ShowAllWorkItems")]
        public bool ShowAllWorkItems { get; set; }

        /// <summary>
        /// Holds first baseline label.
        /// </summary>
        [DataMember(Name = "FirstBaselineLabel")]
        public string FirstBaselineLabel { get; set; }

        /// <summary>
        /// Holds second baseline label.
        /// </summary>
        [DataMember(Name = "SecondBaselineLabel")]
        public string SecondBaselineLabel { get; set; }

        /// <summary>
        /// holds the timezone offset.
        /// </summary>
        [DataMember(Name = "TZOffset")]
        public double TZOffset { get; set; }

        /// <summary>
        /// holds the absolute path of baseline service.
        /// </summary>
        [DataMember(Name = "BaselineServiceServerPath")]
        public string BaselineServiceServerPath { get; set; }

        /// <summary>
        /// contains the team project name.
        /// </summary>
        [DataMember(Name = "TeamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// contains the serialized data to output.
        /// </summary>
        [DataMember(Name = "Data")]
        public string Data { get; set; }

        /// <summary>
        /// contains name of the template
        /// </summary>
        [DataMember(Name = "TemplateName")]
        public string TemplateName { get; set; }

        /// <summary>
        /// contains path of the template
        /// </summary>
        [DataMember(Name = "TemplatePath")]
        public string TemplatePath { get; set; }

        /// <summary>
        /// contains compare type
        /// </summary>
        [DataMember(Name = "compareType")]
        public CompareBaselineTypes CompareType { get; set; }

        /// <summary>
        /// contains query name
        /// </summary>
        [DataMember(Name = "queryName")]
        public string QueryName { get; set; }

        /// <summary>
        /// contains current access token
        /// </summary>
        [DataMember(Name = "currentAccessToken")]
        public string CurrentAccessToken { get; set; }

        /// <summary>
        /// contains information about operation state.
        /// </summary>
        [DataMember(Name = "operationState")]
        public DifferenceReportOperationState OperationState { get; set; }

        /// <summary>
        /// contains operation information.
        /// </summary>
        [DataMember(Name = "operation")]
        public DifferenceReportOperation Operation { get; set; }

        /// <summary>
        /// contains the result count.
        /// </summary>
        [DataMember(Name = "redisResultCount")]
        public int RedisResultCount { get; set; }

        /// <summary>
        /// contains information about whether the authorization activity was genuine or spoofing.
        /// </summary>
        [DataMember(Name = "genuineAuthorizationException")]
        public bool GenuineAuthorizationException { get; set; }

        /// <summary>
        /// some random number generated based on user data, date time.
        /// </summary>
        [DataMember(Name = "userInterfaceRandomNumber")]
        public string UserInterfaceRandomNumber { get; set; }

        /// <summary>
        /// holds the redis page size number.
        /// </summary>
        [DataMember(Name = "redisPageSize")]
        public int RedisPageSize { get; set; }

        /// <summary>
        /// contains the flag for isContextualComparison.
        /// </summary>
        [DataMember(Name = "isContextualComparison")]
        public bool IsContextualComparison { get; set; }

        /// <summary>
        /// contains the document properties to be included in report.
        /// </summary>
        [DataMember(Name = "documentProperties")]
        public string DocumentProperties { get; set; }

        /// <summary>
        /// contains the system properties to be included in report.
        /// </summary>
        [DataMember(Name = "systemProperties")]
        public string SystemProperties { get; set; }

        /// <summary>
        /// contains data which needs to be filtered.
        /// </summary>
        [DataMember(Name = "filteredData")]
        public List<int> FilteredData { get; set; }


        /// <summary>
        /// Flags and the folder path for saving the report to the DMS, with or without overwriting.
        /// </summary>
        [DataMember(Name = "IsSaveInDMS")]
        public bool IsSaveInDMS { get; set; }

        [DataMember(Name = "RepoFolderPath")]
        public string RepoFolderPath { get; set; }

        [DataMember(Name = "IsOverWrite")]
        public bool IsOverWrite { get; set; }

        /// <summary>
        /// contains the selected test cases list.
        /// </summary>
        [DataMember(Name = "testInfoCollection")]
        public string TestInfoCollection { get; set; }
    }
}
