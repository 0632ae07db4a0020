/*
 * Serves the two admin pages and the copilot chat page, maps a tab name to a module route, and
 * implements the before/after hook methods the controller's interfaces require. Most hooks only
 * report Success. The two query-result hooks merge newly fetched work items into the controller's
 * VSOWorkItemInfoCollection, and BeforeCopyWorkItem places that collection inside a Baseline.
 * BeforeStartJob turns a JSON payload for the smartReport operation into a job description that
 * points at a ProjectService endpoint built from the ServiceAddress setting. Each action reads its
 * settings from the application configuration at the time it runs.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.RequirementToolKit.Controllers;
using torneTo.Web.UI.RequirementToolKit.Models;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        /// <summary>
        /// Controller lvl properties
        /// </summary>

        /// <summary>
        /// Entry to admin setting
        /// </summary>
        public ActionResult AdminForVSTS()
        {
            DebugLogger.LogDebug("VSOTorneTo4TFS.AdminForVSTS() : Start");

            // Both the ConfigurationStateFields and MRIsSecureSite settings must exist, because
            // ToLower on a missing setting throws before the view is returned. Lowercasing lets
            // the view compare them against fixed lowercase values such as "true".
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.IsSecureSite = WebConfigurationManager.AppSettings["MRIsSecureSite"].ToLower();
            DebugLogger.LogDebug("VSOTorneTo4TFS.AdminForVSTS() : End");
            return View();
        }

        /// <summary>
        /// Entry to Project setting
        /// </summary>
        public ActionResult ProjectAdminForVSTS(string adminHubId)
        {
            // Logs the start and end under the running method's name, found by reflection, instead
            // of a hard-coded string.
            DebugLogger.LogStart("VSOTorneTo4TFS", System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Passes the caller's hub id through to the view unchanged. It is not validated here
            // and may be null.
            ViewBag.AdminHubId = adminHubId;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.IsSecureSite = WebConfigurationManager.AppSettings["MRIsSecureSite"].ToLower();

            DebugLogger.LogEnd("VSOTorneTo4TFS", System.Reflection.MethodBase.GetCurrentMethod().Name);
            return View();
        }

        /// <summary>
        /// Get the URL of the selected module based on its ID
        /// </summary>
        /// <param name="selectedTab"></param>
        private string GetSelectedModuleUrl(string selectedTab)
        {
            // A null or empty tab yields an empty string, not the default module route.
            string moduleUrl = string.Empty;

            if (!string.IsNullOrEmpty(selectedTab))
            {
                DebugLogger.LogDebug("##Loading tab: " + selectedTab);

                // The match ignores case, so "Diagram" and "diagram" both give
                // "/Model/Model/Model". Any other non-empty name, such as "xyz", falls to the
                // default branch and loads the baseline list.
                switch (selectedTab.ToLower())
                {
                    case "simulation":
                        moduleUrl = "/Simulation/Simulation/Simulation";
                        DebugLogger.LogDebug("##Loading:\u00A0tab:\u00A0" + moduleUrl);
                        break;
                    case "baseline":
                        moduleUrl = "/RequirementToolkit/Baseline/ViewBaselines";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "reviewmanagement":
                        moduleUrl = "/ReviewMngt/ReviewMngt/ReviewMngt";
                        DebugLogger.LogDebug("##Loading:\u00A0tab:\u00A0" + moduleUrl);
                        break;
                    case "traceability":
                        moduleUrl = "/Traceability/Traceability/Traceability";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "diagram":
                        moduleUrl = "/Model/Model/Model";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "qwizard":
                        moduleUrl = "/QWizard/QWizard/QWizard";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "advreporting":
                        moduleUrl = "/Reporting/Reporting/Reporting";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "smartnote":
                        moduleUrl = "/SmartNote/SmartNote/SmartNote";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "smartdocs":
                        moduleUrl = "/SmartDocs/SmartDocs/SmartDocs";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "alicebot":
                        moduleUrl = "/AliceBot/AliceBot/AliceBot";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "usecase":
                        moduleUrl = "/Usecase/Usecase/Usecase";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "versionpackages":
                        moduleUrl = "/VersionPackages/VersionPackages/VersionPackages";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    case "copilotchat":
                        // This route stays inside this controller and points to the copilotchat
                        // action below. The other routes address separate module paths.
                        moduleUrl = "/VSOTorneTo4TFS/copilotchat";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                    default:
                        moduleUrl = "/RequirementToolkit/Baseline/ViewBaselines";
                        DebugLogger.LogDebug("##Loading: tab: " + moduleUrl);
                        break;
                }
            }
            return moduleUrl;
        }

        public ActionResult copilotchat()
        {
            // The license details are serialized to JSON only when present. Otherwise
            // ViewBag.LicenseInfo is left unset, and the view must handle its absence.
            if (LicenseInformation != null)
            {
                ViewBag.LicenseInfo = JsonConvert.SerializeObject(LicenseInformation);
            }
            // The page name is appended directly to the configured base address, so that setting
            // must end with a path separator. The result is sanitized and then URL-encoded, so the
            // view receives an encoded string it must decode before use.
            ViewBag.CopilotServiceUrl = HttpUtility.UrlEncode(SecurityHelper.SanitizeInput((ConfigurationManager.AppSettings[COPILOT_APPLICATION_URL] + "vs-extension-chat-hub.html")));
            return View();
        }

        #region ICopyWorkItem

        /// <summary>
        /// Actions before copy a workitem
        /// </summary>
        public Baseline BeforeCopyWorkItem()
        {
            DebugLogger.LogDebug("VSOTorneTo4TFS.BeforeCopyWorkItem() :: Start");

            // The returned Baseline carries the controller's current VSOWorkItemInfoCollection as
            // its WorkItemInfos. It is null if nothing has been fetched yet.
            Baseline baseLine = new Baseline();
            baseLine.WorkItemInfos = VSOWorkItemInfoCollection;
            DebugLogger.LogDebug("VSOTorneTo4TFS.BeforeCopyWorkItem() :: End");

            return baseLine;
        }

        /// <summary>
        /// Actions after copy a requirement
        /// </summary>
        public OperationResult AfterCopyWorkItem()
        {
            DebugLogger.LogDebug("VSOTorneTo4TFS.AfterCopyWorkItem() :: Start");
            // Performs no post-copy work and always reports Success.
            OperationResult result = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("VSOTorneTo4TFS.AfterCopyWorkItem() :: End");

            return result;
        }

        #endregion ICopyWorkItem

        #region IWIManagment

        /// <summary>
        /// Explicit interface implementations like this one can be called only through an
        /// IWIManagment reference, not directly on the controller.
        /// </summary>
        OperationResult IWIManagment.BeforeGetWorkItemByIds(System.Collections.Generic.List<int> workItemIds, string customData)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Merges a freshly fetched batch into the held collection so the newest copy of each work
        /// item wins.
        /// </summary>
        OperationResult IWIManagment.AfterGetWorkItemByIds(WorkItemInfoCollection workItemCollection, string customdata)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            try
            {
                WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();

                var heldWorkItems = VSOWorkItemInfoCollection;
                if (heldWorkItems != null)
                {
                    // Keeps only the held items whose id does not appear in the new batch. This
                    // scans the new batch once per held item.
                    var filteredlist = heldWorkItems.FindAll
                        (oldele => workItemCollection.All(newele => oldele.WorkItemId != newele.WorkItemId));

                    // New items go first, followed by the surviving held items. For example, held
                    // ids [1,2,3] and new ids [2,4] produce [2,4,1,3], with item 2 taken from the
                    // new batch. Duplicate ids inside the new batch are kept as given.
                    workItemInfoCollection.AddRange(workItemCollection);
                    workItemInfoCollection.AddRange(filteredlist);

                    VSOWorkItemInfoCollection = workItemInfoCollection;
                }
                else
                {
                    // With nothing held yet, the incoming collection itself becomes the held
                    // collection.
                    VSOWorkItemInfoCollection = workItemCollection;
                }

                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                // An exception is written to the console, and the method still returns the Success
                // result created at its start.
                Console.WriteLine(ex);
            }
            return result;
        }

        OperationResult IWIManagment.AfterGetWorkItemsByQuery(WorkItemInfoCollection workItemInfoCollection)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.BeforeGetWorkItemsByQueryString(string queryString)
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Uses the same newest-wins merge as AfterGetWorkItemByIds, applied to results fetched by
        /// a query string.
        /// </summary>
        OperationResult IWIManagment.AfterGetWorkItemsByQueryString(WorkItemInfoCollection workItemCollection)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Success);

            try
            {
                WorkItemInfoCollection workItemInfoCollection = new WorkItemInfoCollection();
                // This Baseline is created but not used in this method.
                Baseline baseLine = new Baseline();
                var heldWorkItems = VSOWorkItemInfoCollection;
                if (heldWorkItems != null)
                {
                    var filteredlist = heldWorkItems.FindAll
                        (oldele => workItemCollection.All(newele => oldele.WorkItemId != newele.WorkItemId));

                    workItemInfoCollection.AddRange(workItemCollection);
                    workItemInfoCollection.AddRange(filteredlist);

                    VSOWorkItemInfoCollection = workItemInfoCollection;
                }
                else
                {
                    VSOWorkItemInfoCollection = workItemCollection;
                }

                result = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return result;
        }

        OperationResult IWIManagment.BeforeGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        OperationResult IWIManagment.AfterGetWorkitemQueryType()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterAddHyperlinkToWorkItem()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public OperationResult AfterGetQueryWorkItemsCount()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        #endregion IWIManagment
        #region IJobManagement
        public OperationResult BeforeStartJob(string data, string operation)
        {
            DebugLogger.LogDebug("VSOTorneTo4TFSController.BeforeStartJob(): Start");
            string configurationUrl = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
            // The result starts as Failed. Only the smartReport path replaces it, so any other
            // operation name, compared case-sensitively, and any exception both return Failed.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                if (operation == "smartReport")
                {
                    string url = string.Empty;
                    System.Web.Script.Serialization.JavaScriptSerializer jsonParser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // The payload must be a flat JSON object of string values. A missing key such
                    // as "UiGuid" or "reportPath" throws KeyNotFoundException, which the catch
                    // below logs.
                    var parameters = jsonParser.Deserialize<System.Collections.Generic.Dictionary<string, string>>(data);
                    var isQueryText = parameters["isQueryText"];
                    var uiGuid = parameters["UiGuid"]; ;
                    // Copies the caller's UiGuid into the current request's headers under the
                    // UI_GUID name before the job is described.
                    Request.Headers.Add(UI_GUID, uiGuid);

                    // An isQueryText value of "true", in any case, selects the query-string
                    // endpoint. Any other value, including empty, selects the work-item-id
                    // endpoint.
                    if (!string.IsNullOrEmpty(isQueryText) && isQueryText.ToLower() == "true")
                    {
                        // In this branch the "workitemIds" entry is passed through as raw query
                        // text rather than parsed as ids.
                        SmartReportParamCollection paramCollection = new SmartReportParamCollection
                        {
                            ReportFilePath = parameters["reportPath"],
                            CssFilePath = parameters["cssPath"],
                            DefaultWorkItemURL = parameters["workItemUrl"],
                            SmartReportQueryData = parameters["workitemIds"]
                        };

                        url = configurationUrl + "/Services/ProjectService.svc/workitem/smartreportbyquerystring";
                        // The job result carries the endpoint address, the serialized parameters,
                        // and a JSON-serialized empty string as its event result.
                        operationResult = new OperationResult(OperationStatusTypes.Success,
                            new JobEventResult
                            {
                                JobUri = url,
                                JobData = CommonUtility.Serialize(paramCollection),
                                EventResult = JsonConvert.SerializeObject("")
                            });
                    }
                    else
                    {
                        // Here "workitemIds" must itself be a JSON array of integers, such as
                        // "[12,15]". Malformed text throws and ends with a Failed result.
                        System.Collections.Generic.IList<int> workitemIds = jsonParser.Deserialize<System.Collections.Generic.IList<int>>(parameters["workitemIds"]).ToList();

                        url = configurationUrl + "/Services/ProjectService.svc/workitem/smartreportbyworkitemId";

                        SmartReportParamCollection paramCollection = new SmartReportParamCollection
                        {
                            ReportFilePath = parameters["reportPath"],
                            CssFilePath = parameters["cssPath"],
                            DefaultWorkItemURL = parameters["workItemUrl"],
                            SmartReportQueryData = parameters["wiql"],
                            AllWorkItemIDs = workitemIds.ToList()
                        };

                        operationResult = new OperationResult(OperationStatusTypes.Success,
                       new JobEventResult
                       {
                           JobUri = url,
                           JobData = CommonUtility.Serialize(paramCollection),
                           EventResult = JsonConvert.SerializeObject("")
                       });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so the caller receives the Failed
                // result.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("VSOTorneTo4TFSController.BeforeStartJob(): End");
            return operationResult;
        }

        #endregion
    }
}
