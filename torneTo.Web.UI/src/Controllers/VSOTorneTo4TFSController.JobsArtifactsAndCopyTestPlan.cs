/*
 * Serves a controller's job callbacks, artifact search, license form views and test plan copying.
 * SearchMRArtifacts starts three concurrent searches, each a call to SearchArtifacts, which posts
 * a search clause to the service at the "ServiceAddress" app setting with the tokenkey header. The
 * results are grouped into named folder nodes, sorted and returned as JSON. CopyTestPlan checks
 * that the licence allows a feature, then calls CopyTestPlanService, which posts the parameters
 * and reads back a boolean. The two service helpers store the error details from a failed response
 * in the shared mLastExceptionOccured field, and CopyTestPlan reads that field to decide failure;
 * CopyTestPlanService clears the field first, but SearchArtifacts does not.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        #region IJobManagement

        /// <summary>
        /// This function is called on post operation job posting.
        /// </summary>
        /// <param name="data">Query text when used with smart report operation.</param>
        /// <param name="result">Generated smart report.</param>
        /// <param name="operation">Operation for which after post function was called.</param>
        /// <param name="serviceOperationJobGuid">Unique job guid.</param>
        /// <param name="clientData">Client data. Currently not in use.</param>
        /// <returns>Operation result.</returns>
        public OperationResult AfterJob(string data, string result, string operation, string serviceOperationJobGuid, string clientData)
        {
            DebugLogger.LogDebug("VSOTorneTo4TFSController.AfterJob(): Start");
            // Starts as Success, so any operation other than the exact, case-sensitive
            // "smartReport" returns success with no further work.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (operation == "smartReport")
            {
                // Only the generated report text is passed on; the outcome of the post-processing
                // replaces the default result.
                operationResult = AfterSmartReportJobOperation(result);
            }
            DebugLogger.LogDebug("VSOTorneTo4TFSController.AfterJob(): End");
            return operationResult;
        }

        /// <summary>
        /// This function is called when job processing ends with error.
        /// </summary>
        /// <param name="data">Query text when used with smart report operation.</param>
        /// <param name="operation">Operation for which after post function was called.</param>
        /// <returns>Operation result.</returns>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug("VSOTorneTo4TFSController.JobError(): Start");
            DebugLogger.LogDebug("VSOTorneTo4TFSController.JobError(): End");
            // Only logs; the result is Failed whatever data or operation hold.
            return new OperationResult(OperationStatusTypes.Failed);
        }
        #endregion
        #region ISmartReportGenerator

        /// <summary>
        /// Search artifacts baselines, content review etc based on WorkItem Id
        /// </summary>
        /// <param name="workItemId"></param>
        /// <returns></returns>
        public ActionResult SearchMRArtifacts(int workItemId)
        {
            DebugLogger.LogDebug("VSOTorneTo4TFSController.SearchMRArtifacts() : Start");
            ArtifactsInfoCollection artifactInfoCollections = new ArtifactsInfoCollection();
            JsonResult ctrlJsonResult = new JsonResult();
            Dictionary<FileType, Task<ArtifactsInfoCollection>> fileTypeArtifactInfoCollectionTask = new Dictionary<FileType, Task<ArtifactsInfoCollection>>();

            // Each search runs in its own started Task that blocks on the async SearchArtifacts
            // call, so the three service requests run concurrently while this request waits for
            // them later.
            Task<ArtifactsInfoCollection> task3 = new Task<ArtifactsInfoCollection>(() =>
            {
                SearchClause searchClause3 = new SearchClause
                {
                    FileType = FileType.iRise,
                    Criteria = SearchCriteria.ArtifactsUsingWorkItem,
                    Data = workItemId.ToString()
                };
                // Unlike the review search below, the smart docs and baseline searches use the
                // ArtifactsUsingWorkItem criteria; the work item id is sent as a string.
                return SearchArtifacts(searchClause3).Result;
            });
            task3.Start();
            fileTypeArtifactInfoCollectionTask.Add(FileType.iRise, task3);
            Task<ArtifactsInfoCollection> task1 = new Task<ArtifactsInfoCollection>(() =>
            {
                SearchClause searchClause1 = new SearchClause
                {
                    FileType = FileType.Baselining,
                    Criteria = SearchCriteria.ArtifactsUsingWorkItem,
                    Data = workItemId.ToString()
                };
                return SearchArtifacts(searchClause1).Result;
            });
            task1.Start();
            fileTypeArtifactInfoCollectionTask.Add(FileType.Baselining, task1);

            Task<ArtifactsInfoCollection> task2 = new Task<ArtifactsInfoCollection>(() =>
            {
                // Review items are searched with ByWorkItemId rather than ArtifactsUsingWorkItem.
                SearchClause searchClause2 = new SearchClause
                {
                    FileType = FileType.ReviewManagement,
                    Criteria = SearchCriteria.ByWorkItemId,
                    Data = workItemId.ToString()
                };
                return SearchArtifacts(searchClause2).Result;
            });
            task2.Start();
            fileTypeArtifactInfoCollectionTask.Add(FileType.ReviewManagement, task2);

            // Reading Result blocks until that task's search finishes; the order in which groups
            // are visited doesn't matter because the folder nodes are sorted afterwards.
            foreach (var item in fileTypeArtifactInfoCollectionTask)
            {
                ArtifactsInfoCollection artifactInfos = item.Value.Result;
                string ArtifactFileFolderName = string.Empty;
                // Maps the group's file type to the display name of its folder node; a type with
                // no case leaves the name empty.
                switch (item.Key)
                {
                    case FileType.iRise:
                        ArtifactFileFolderName = "Smart Docs";
                        break;
                    case FileType.Baselining:
                        ArtifactFileFolderName = "Baseline";
                        break;
                    case FileType.ReviewManagement:
                        ArtifactFileFolderName = "Review";
                        break;
                    case FileType.AliceBot:
                        ArtifactFileFolderName = "Alice (BA assistant)";
                        break;
                    case FileType.SmartNote:
                        ArtifactFileFolderName = "Smart Note";
                        break;
                    case FileType.FAQ:
                        ArtifactFileFolderName = "FAQ";
                        break;
                    case FileType.Diagram:
                        ArtifactFileFolderName = "Diagram";
                        break;
                    case FileType.Simulation:
                        ArtifactFileFolderName = "Simulation";
                        break;
                    case FileType.Usecase:
                        ArtifactFileFolderName = "Use Case";
                        break;
                }
                // These display settings are read once per file type group and applied to every
                // artifact in that group.
                string dateTimePattern = GetDateTimePattern();
                float timeZoneOffset = GetTimeZoneOffsetByUtcSetting();
                bool showTimestamp = GetTimeStampShowSetting();
                // SearchArtifacts returns null on any failed or thrown request, so a failed
                // search, like an empty one, produces no folder and that file type is simply
                // missing from the response.
                if (artifactInfos != null && artifactInfos.Count > 0)
                {
                    // Icons are set before the dates are reformatted; the two steps are
                    // independent of each other.
                    SetFileIcon(artifactInfos);

                    foreach (var artifactinfo in artifactInfos)
                    {
                        // A modified date shown as "N/A" is kept as text; any other value is
                        // rebuilt from LastModifiedDate. The fourth formatting argument is false
                        // here and true for the created date below.
                        if (string.Compare(artifactinfo.LastModifiedDateString, "N/A", StringComparison.CurrentCulture) != 0)
                        {
                            artifactinfo.LastModifiedDateString = CommonUtility.GetFormattedDateTimePattern(artifactinfo.LastModifiedDate, dateTimePattern, timeZoneOffset, false, showTimestamp);
                        }
                        artifactinfo.CreatedDateString = CommonUtility.GetFormattedDateTimePattern(artifactinfo.CreatedDate, dateTimePattern, timeZoneOffset, true, showTimestamp);
                    }

                    // Wraps the group as Children of a synthetic node with FileType None and blank
                    // fields, giving a two-level tree of folder then artifacts.
                    ArtifactInfo nodeArtifactInfo = new ArtifactInfo()
                    {
                        Name = ArtifactFileFolderName,
                        FileType = FileType.None.ToString(),
                        LastModifiedBy = "",
                        LastModifiedDate = new DateTime(),
                        LastModifiedDateString = "",
                        Path = "",
                        Children = artifactInfos,
                        FileIcon = null,
                        WorkItemRevisionId = ""
                    };
                    artifactInfoCollections.Add(nodeArtifactInfo);
                }
            }
            if (artifactInfoCollections.Count > 0)
            {
                // When both names parse as integers they compare numerically, so "9" sorts before
                // "10"; otherwise they compare as culture-aware strings, so the fixed names order
                // as Baseline, Review, Smart Docs.
                artifactInfoCollections.Sort((info1, info2) =>
                {
                    if (int.TryParse(info1.Name, out int info1n) && int.TryParse(info2.Name, out int info2n))
                        return info1n.CompareTo(info2n);
                    return String.Compare(info1.Name, info2.Name, StringComparison.CurrentCulture);
                });
            }
            // AllowGet lets a GET request receive the JSON, and the raised MaxJsonLength keeps a
            // large artifact tree from exceeding the serializer's default size limit.
            ctrlJsonResult = Json(artifactInfoCollections, JsonRequestBehavior.AllowGet);
            ctrlJsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("VSOTorneTo4TFSController.SearchMRArtifacts() : End");
            return ctrlJsonResult;
        }

        /// <summary>
        /// Sets a relative icon path by comparing each artifact's FileType string with an enum
        /// name; an artifact whose type matches no check, such as FAQ or Diagram, keeps whatever
        /// FileIcon it already had.
        /// </summary>
        private void SetFileIcon(ArtifactsInfoCollection artifactInfos)
        {
            foreach (var artifactinfo in artifactInfos)
            {
                if (artifactinfo.FileType == FileType.iRise.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/smartdocs.ico";
                }
                if (artifactinfo.FileType == FileType.Baselining.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/baselining.ico";
                }
                if (artifactinfo.FileType == FileType.AliceBot.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/alicebot.ico";
                }
                if (artifactinfo.FileType == FileType.SmartNote.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/SmartNote.ico";
                }
                if (artifactinfo.FileType == FileType.Usecase.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/usecase.ico";
                }
                if (artifactinfo.FileType == FileType.Usecase.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/usecase.ico";
                }
                if (artifactinfo.FileType == FileType.Simulation.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/simulation.ico";
                }
                if (artifactinfo.FileType == FileType.ReviewManagement.ToString())
                {
                    artifactinfo.FileIcon = "../../../Content/Icons/requestreview.ico";
                }
            }
        }

        /// <summary>
        /// Search artifacts
        /// </summary>
        /// <param name="searchClause"></param>
        /// <returns></returns>
        private async Task<ArtifactsInfoCollection> SearchArtifacts(SearchClause searchClause)
        {
            DebugLogger.LogDebug("VSOTorneTo4TFSController.SearchArtifacts() : START");
            // Stays null unless a success response deserializes, so callers must handle null for
            // every failure path.
            ArtifactsInfoCollection artifactsInfosCollection = default(ArtifactsInfoCollection);
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // A new client is created and disposed per call, with a ten-minute timeout for the
                // search.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    client.Timeout = new TimeSpan(0, 10, 0);
                    var uri = @"/resources/search/artifacts";

                    // The full absolute URL is built from the configured address, so BaseAddress
                    // doesn't affect which endpoint is hit. Blocking on Result wraps any failure
                    // in an AggregateException, which the first catch unwraps.
                    var response =
                        client.PostAsJsonAsync(serviceAddress + SERVICE_RESOURCE_PATH + uri, searchClause).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        artifactsInfosCollection = await response.Content.ReadAsAsync<ArtifactsInfoCollection>();
                        // On a success status EnsureSuccessStatusCode doesn't throw, so a null
                        // body still ends as a null return.
                        if (artifactsInfosCollection == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // The service's error details are kept on the controller in the shared
                        // field; if the body holds none, EnsureSuccessStatusCode throws
                        // HttpRequestException, which the general catch below logs.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }

            }
            catch (AggregateException aggregateException)
            {
                // Logs the inner exception when there is one, so the log shows the real HTTP or
                // serialization failure instead of the wrapper.
                DebugLogger.LogError(aggregateException.InnerException ?? aggregateException);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
            DebugLogger.LogDebug("VSOTorneTo4TFSController.SearchArtifacts() : END");
            return artifactsInfosCollection;
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Copilot license activation form action result
        /// </summary>
        /// <param name="copilotLicenseActivationContributerId">
        /// Uniqueid(project collection UID or TFS OrgId) to check copilot extension is already licensed or not
        /// Free trial or free edition or Alredy mapped work item license => not required copilot license activation
        /// </param>
        /// <returns></returns>
        public ActionResult GetCopilotLicenseRegistrationForm(string copilotLicenseActivationContributerId)
        {
            // Only passes the id to the view through ViewBag; no licence check happens in this
            // action.
            ViewBag.copilotLicenseActivationContributerId = copilotLicenseActivationContributerId;
            return View();
        }

        /// <summary>
        /// copilot license registration form partial view
        /// </summary>
        /// <param name="isStandalone"></param>
        /// <returns></returns>
        public ActionResult CopilotLicenseRegistrationFormPartialView(bool isStandalone = true)
        {
            // Defaults to standalone when the request gives no isStandalone value.
            ViewBag.isStandalone = isStandalone;
            return PartialView();
        }

        #endregion

        #region CopyTestPlan
        public OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            OperationResult response = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogStart("VSOTorneTo4TFSController", "CopyTestPlan");
            // Records a telemetry event for every call, including calls rejected by the licence
            // check below.
            MvcApplication.AppInsights.TrackEvent("Copy Test Plan", new Dictionary<string, string> { { "Module", "EXT Copy Test Plan" } });

            bool isAllowedTestApiWork = false;

            // A missing LicenseInformation or feature list leaves the flag false; the feature name
            // must match exactly and case-sensitively.
            if (LicenseInformation?.AllowedFeatures != null)
            {
                if (LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.TestManagementAPI")))
                {
                    isAllowedTestApiWork = true;
                }
            }

            if (!isAllowedTestApiWork)
            {
                // The rejected call returns the result created above, so its status is still
                // Success and only the message tells the caller the feature is not allowed.
                response.Message = "You are not allowed to use this feature. Please contact your administrator.";
                return response;
            }

            string error = string.Empty;

            // Blocks the request thread until the copy finishes, which can take up to the helper's
            // thirty-minute timeout.
            bool gridDataSource = CopyTestPlanService(copyTestPlanParam).Result;
            // The error string is still empty at this point. Because CopyTestPlanService clears
            // mLastExceptionOccured before calling the service, a non-null value here can only
            // come from this call's non-success response.
            if (string.IsNullOrEmpty(error) && this.mLastExceptionOccured != null)
            {
                // Turns the service's exception details into the message text, and the status is
                // set to Failed.
                string exceptionString = Models.ExceptionHelper.ReportException(this.mLastExceptionOccured);
                response.OperationStatus = OperationStatusTypes.Failed;
                response.Message = exceptionString;
            }
            else
            {
                // Otherwise the status follows the returned boolean, which is also attached as the
                // result data. A thrown exception that was only logged also arrives here as false,
                // so it gives Failed with no message.
                response = new OperationResult(gridDataSource ? OperationStatusTypes.Success : OperationStatusTypes.Failed, gridDataSource);
            }
            DebugLogger.LogEnd("VSOTorneTo4TFSController", "CopyTestPlan");
            return response;
        }

        /// <summary>Copy test plan through the project data service</summary>
        /// <param name="param">The copy test plan parameters.</param>
        /// <returns></returns>
        private async Task<bool> CopyTestPlanService(CopyTestPlanParam param)
        {
            DebugLogger.LogDebug("VSOTorneTo4TFSController.CopyTestPlanService: Start");
            bool gridDataSource = false;
            // Cleared so that error details left by an earlier call on this controller can't mark
            // this copy as failed.
            this.mLastExceptionOccured = null;

            string queryString = "/CopyTestPlan";

            var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            // Produces the configured address, then SERVICE_PROJECT_DATA_INFO_PATH, then
            // "/CopyTestPlan", joined with no separator added, so each part must supply its own
            // slashes.
            var CopyTestPlanServiceUrl = string.Format("{0}{1}{2}", serviceAddress, SERVICE_PROJECT_DATA_INFO_PATH, queryString);
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new System.Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // The thirty-minute timeout is three times the artifact search's, allowing for
                    // long copy operations on the service side.
                    client.Timeout = new TimeSpan(0, 30, 0);
                    var response = client.PostAsJsonAsync(CopyTestPlanServiceUrl, param).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // A success body is read as a plain boolean, which becomes the copy's
                        // success flag.
                        gridDataSource = await response.Content.ReadAsAsync<bool>();
                    }
                    else
                    {
                        // Failure details are kept in the shared field for CopyTestPlan to report;
                        // without details, EnsureSuccessStatusCode throws and the exception is
                        // only logged.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException e)
            {
                // Exceptions are logged and not rethrown, so the method returns false and the
                // caller sees a plain failure.
                DebugLogger.LogError(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogDebug("VSOTorneTo4TFSController.CopyTestPlanService: End");
            return gridDataSource;
        }
        #endregion
    }
}
