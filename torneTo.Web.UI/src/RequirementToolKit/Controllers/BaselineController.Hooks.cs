using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    /// <summary>
    /// The job, project connection, baseline and copy hooks of the baseline component.
    /// </summary>
    public partial class BaselineController
    {
        /// <summary>
        /// Rename, Delete and Move run through the shared file operations; smartReport hands the
        /// report job (work items at their baseline revisions) to the project service.
        /// </summary>
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("BaselineController.BeforeStartJob(): Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Allowed);
            try
            {
                if (operation == "Rename")
                {
                    operationResult = Rename(data);
                }
                else if (operation == "Delete")
                {
                    operationResult = Delete(data);
                }
                else if (operation == "Move")
                {
                    operationResult = MoveItem(data);
                }
                else if (operation == "smartReport")
                {
                    Dictionary<string, string> settings = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(data);
                    SmartReportParamCollection reportParams = GetSmartReportParam(settings);
                    Request.Headers.Add(UI_GUID, settings["UiGuid"]);
                    operationResult = new OperationResult(OperationStatusTypes.Denied, new JobEventResult()
                    {
                        JobUri = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"] + "/Services/ProjectService.svc/workitem/smartreportbyworkitem",
                        JobData = CommonUtility.Serialize(reportParams),
                        EventResult = JsonConvert.SerializeObject("")
                    });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaselineController.BeforeStartJob(): End");
            return operationResult;
        }

        public OperationResult BeforeLoginToProject(string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Keeps the token of the server just connected to, so copy and reuse can act on it.
        /// </summary>
        public OperationResult AfterLoginToProject(TargetServerInfo targetServerInfo)
        {
            Dictionary<string, TargetServerInfo> tokens = UserTokensWithTfsServer;
            tokens[targetServerInfo.TargetServerUrl] = targetServerInfo;
            UserTokensWithTfsServer = tokens;
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeCreateBaseline(string fileName, string fileType, string parentPath)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Shows the new baseline in the baseline tree of this tab.
        /// </summary>
        public OperationResult AfterCreateBaseline(ScFileItem scFileItem, string fileType, string parentPath, int? reviewid)
        {
            AddScitemInSession(scFileItem, parentPath);
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// The work items of the opened baseline are the ones offered for copying.
        /// </summary>
        public Baseline BeforeCopyWorkItem()
        {
            return new Baseline { WorkItemInfos = OpennedBaseline?.WorkItemInfos };
        }

        public OperationResult AfterCopyWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }
            /// <summary>
        /// Gets the smart report of the baseline work items (at their revisions, with their links)
        /// from the baseline service; a failure is kept in mLastExceptionDetails.
        /// </summary>
        private async Task<ExportFileResult> GetHierarchyData(SmartReportParamCollection workItemInfos, string tokenKey, float timeZoneOffset)
        {
            DebugLogger.LogDebug("BaselineController.GetHierarchyData: Start");
            string serviceAddress = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
            ExportFileResult result = new ExportFileResult();
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("tokenkey", tokenKey ?? TokenKey);
                client.Timeout = new TimeSpan(2, 0, 0);
                HttpResponseMessage response = await client.PostAsJsonAsync(serviceAddress + "/Services/BaselineService.svc/workitem/links?tzoffset=" + timeZoneOffset, workItemInfos);
                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsAsync<ExportFileResult>();
                }
                else
                {
                    mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                    if (mLastExceptionDetails == null)
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    DebugLogger.LogError(mLastExceptionDetails.Details);
                }
            }
            DebugLogger.LogDebug("BaselineController.GetHierarchyData: End");
            return result;
        }
    }
}
