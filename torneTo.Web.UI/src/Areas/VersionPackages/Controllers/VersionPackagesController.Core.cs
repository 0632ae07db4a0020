using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;

namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    /// <summary>
    /// The version package module's own state (last service error, folder tree session key,
    /// rollback message) and its smart report of the packages' work items.
    /// </summary>
    public partial class VersionPackagesController
    {
        public const string SESSION_VERSIONPACKAGES_FOLDER_AND_FILE_SESSION = "VersionPackagesFolderAndFileSession";
        public const string CONST_ROLLBACK_VERSION_SUCCESS = "Version package rollback successfully";

        private ExceptionDetails mLastExceptionOccured;

        /// <summary>
        /// The smart report of the work items named in settings (workitemIds, comma separated) with
        /// the chosen report and style files, built by ProjectService workitem/smartreportbyworkitem;
        /// an empty result when no id is given. A service error is kept in mLastExceptionDetails.
        /// </summary>
        private ExportFileResult GetSmartReport(Dictionary<string, string> settings, string paramater, string tokenKey, bool getHtml, float timeZoneOffset)
        {
            List<int> ids = (settings["workitemIds"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => !x.Contains("-")).Select(int.Parse).ToList();
            if (ids.Count == 0)
                return new ExportFileResult();
            var reportParams = new SmartReportParamCollection
            {
                WorkItemList = ids.Select(id => new SmartReportParam { WorkItemId = id }).ToList(),
                DefaultWorkItemURL = settings["workItemUrl"],
                ReportFilePath = settings["reportPath"],
                CssFilePath = settings["cssPath"],
                AllWorkItemIDs = ids,
                FileCreationDateTime = settings["dateTime"],
                GetHtml = getHtml
            };
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", tokenKey ?? TokenKey);
                client.Timeout = new TimeSpan(2, 0, 0);
                HttpResponseMessage response = client.PostAsJsonAsync(ServiceAddress + "/Services/ProjectService.svc/workitem/smartreportbyworkitem?tzoffset=" + timeZoneOffset, reportParams).Result;
                if (response.IsSuccessStatusCode)
                    return response.Content.ReadAsAsync<ExportFileResult>().Result;
                mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                if (mLastExceptionDetails == null)
                    response.EnsureSuccessStatusCode();
                DebugLogger.LogError(mLastExceptionDetails.Details);
                return new ExportFileResult();
            }
        }
    }
}
