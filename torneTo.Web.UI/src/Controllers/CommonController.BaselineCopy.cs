/*
 * Serves the copy-work-items and copy-version dialogs as partial views, and handles the POST that
 * asks a remote baseline service to copy selected work items into a target project, with or
 * without creating a baseline. CopyBaselineService fills the source fields of the posted CopyParam
 * from the controller's current project state and builds a hyperlink to the target. It then calls
 * CopyBaselineServiceInternal and blocks on its result. The internal method normalises the
 * parameters and posts a clone of them as JSON to the configured service address. It maps the
 * reply into a Baseline and stores caught exceptions in mLastException instead of throwing them.
 * The action turns that Baseline into a JSON reply and, on success, adds the new baseline item to
 * the baseline lists held by a BaselineController that shares this controller context.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.RequirementToolKit.Controllers;
using torneTo.Web.UI.RequirementToolKit.Models;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using StackExchange.Redis;
using System.Reflection;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// This function gets passed to the CopyWorkItems Plugin partial view
        /// It renders the copy version plugin partial view
        /// </summary>
        /// <returns></returns>
        public ActionResult CopyWorkItemsPlugin(string containerId, bool showOtherOptions = true)
        {
            DebugLogger.LogDebug("Common.CopyWorkItemsPlugin(): Start");
            // The container id and the options flag go to the partial view through ViewBag,
            // alongside the server, collection and project values set below.
            this.ViewBag.ContainerId = containerId;
            this.ViewBag.ShowOtherOptions = showOtherOptions;
            // With ListedProjectInfo set, TfsServerURL may already end in the collection and
            // project, so they are stripped to leave the server root. For example,
            // "srv/tfs/Coll/Proj" with collection "Coll" and project "Proj" ends with "/Coll/Proj"
            // and becomes "srv/tfs".
            if (CommonUtility.HasConfigurationState(Common.ConfigurationStateFields.ListedProjectInfo))
            {
                // this connections comes from configuration file
                string collectionTFSUriPortion = string.Format("/{0}/{1}", ProjectCollectionName, ProjectName);
                //this connection specified is like tfs connection, so handle the url separately
                if (TfsServerURL.ToLower().EndsWith(collectionTFSUriPortion.ToLower()))
                {
                    // The suffix test ignores case, but Remove cuts by length, so the original
                    // casing of the remaining part is kept.
                    this.ViewBag.ServerUrl = TfsServerURL.Remove(TfsServerURL.Length - collectionTFSUriPortion.Length);
                }
                else
                {
                    //this connection specified is like VSO connection, so handle the url separately
                    if (TfsServerURL.ToLower().EndsWith(ProjectName.ToLower()))
                    {
                        // Only the project name is cut here, so the separator before it stays:
                        // "srv/org/Proj" becomes "srv/org/".
                        this.ViewBag.ServerUrl = TfsServerURL.Remove(TfsServerURL.Length - ProjectName.Length);
                    }
                    else
                    {
                        this.ViewBag.ServerUrl = TfsServerURL;
                    }
                }
            }
            else
            {
                // Without ListedProjectInfo, the configured URL is passed through unchanged.
                this.ViewBag.ServerUrl = TfsServerURL;
            }
            this.ViewBag.CollectionName = ProjectCollectionName;
            this.ViewBag.ProjectName = ProjectName;
            string projectUri = ProjectUri;
            // Substring drops the first and last characters, so "{abc}" becomes "abc". The check
            // only asks that both braces appear somewhere in the string.
            if (projectUri != null && projectUri.Contains('{') && projectUri.Contains('}'))
            {
                projectUri = projectUri.Substring(1, projectUri.Length - 2);
            }
            this.ViewBag.ProjectUri = projectUri;
            DebugLogger.LogDebug("Common.CopyWorkItemsPlugin(): End");
            return this.PartialView();
        }




        /// <summary>
        /// Makes the call to service to create the baseline
        /// </summary>
        /// <param name="copyParams"></param>
        /// <param name="addHyperlinkInWorkItem"></param>
        /// <param name="componentName">Name of the component using the controller instance.</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult CopyBaselineService(CopyParam copyParams, bool addHyperlinkInWorkItem, string componentName)
        {
            DebugLogger.LogDebug("BaselineController.CopyBaseLine(): Start");
            // Telemetry is recorded before any work, so failed copies are counted too.
            MvcApplication.AppInsights.TrackEvent("Copy Baseline", new Dictionary<string, string> { { "Module", "Baselining" } }, null);

            //fill the source project info
            copyParams.SourceProjectName = ProjectName;
            copyParams.SourceProjectRootFolder = ProjectRootFolder;
            copyParams.SourceTeamName = TeamName;
            copyParams.SourceTeamGuid = TeamGUID;
            copyParams.SourceProjectUri = ProjectUri;
            // The target root folder is taken from the target project name.
            copyParams.TargetProjectRootFolder = copyParams.TargetProjectName;
            // Null or empty prefix and postfix titles are both normalised to the empty string.
            if (string.IsNullOrEmpty(copyParams.PrefixTitle))
            {
                copyParams.PrefixTitle = string.Empty;
            }
            if (string.IsNullOrEmpty(copyParams.PostfixTitle))
            {
                copyParams.PostfixTitle = string.Empty;
            }
            // If the client sent no source baseline, the component named by componentName is
            // resolved for this controller context, and its BeforeCopyWorkItem supplies one.
            if (copyParams.sourceBaseline == null)
            {
                Models.Interfaces.ICopyWorkItem advancedOptionComponent = Models.UIUtility.GetCopyWorkItemComponent(componentName, this.ControllerContext);
                Baseline sourceItem = advancedOptionComponent.BeforeCopyWorkItem();
                copyParams.sourceBaseline = sourceItem;
            }

            string completeUrl = string.Empty;
            // In the Rest state, the link is built from the VSO URL sent by the client. Otherwise
            // it is built from the target server, collection and project. Both calls pass the
            // target team GUID and true.
            if (CommonUtility.HasConfigurationState(Common.ConfigurationStateFields.Rest))
            {
                //this is the case when we have to create vso connection
                completeUrl = GetBaselineUrlHyperLink(copyParams.completeUrlForVSO, null, null, null, copyParams.TargetTeamGuid, true);
            }
            else
            {
                completeUrl = GetBaselineUrlHyperLink(null, copyParams.TargetServerUri, copyParams.TargetServerUriCollectionName, copyParams.TargetProjectName, copyParams.TargetTeamGuid, true);
            }
            // Result blocks this request until the async copy finishes. The opened baseline's
            // relative server path is passed as the label, which the internal method stores as
            // both SourceLabel and OpennedBaselineLabel.
            Baseline createdBaseline = CopyBaselineServiceInternal(copyParams.OpennedBaselineRelativeServerPath, copyParams, completeUrl, addHyperlinkInWorkItem).Result;

            // The failure branches are checked in order: error details reported by the service,
            // then an exception caught during the call, then a work-items-only copy, then a
            // generic failure.
            if (!createdBaseline.Created)
            {
                if (createdBaseline.ExceptionDetails != null)
                {
                    // The service status is cast to WAStatusCode. Only DuplicateLabelFormat gets a
                    // specific message, which quotes BaseLineComment; every other status gets the
                    // generic text.
                    WAStatusCode httpStatus = (WAStatusCode)createdBaseline.ExceptionDetails.Status;
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    return this.Json(new
                    {
                        success = false,
                        log = string.IsNullOrEmpty(createdBaseline.Log) ? string.Empty : createdBaseline.Log,
                        errorMessage = httpStatus == WAStatusCode.DuplicateLabelFormat ? string.Format("Baseline with label \"{0}\" already exist.", copyParams.BaseLineComment) : "Some error occured in creating baseline."
                    });
                }
                else if (mLastException != null)
                {
                    // mLastException is set by the catch blocks of CopyBaselineServiceInternal,
                    // and its message is returned as is.
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    return this.Json(new
                    {
                        success = false,
                        errorMessage = mLastException.Message
                    });

                }
                else if (!copyParams.ShouldCreateBaseline && createdBaseline.WorkItemsCreated)
                {
                    // When no baseline was requested, Created stays false even though the copy
                    // worked, so WorkItemsCreated marks success. A non-empty log switches the
                    // message to "Some error occurred." while success stays true.
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    if (!string.IsNullOrEmpty(createdBaseline.Log))
                    {
                      return this.Json(new
                      {
                          success = true,
                          newWIMsg = "Some error occurred.",
                          log = string.IsNullOrEmpty(createdBaseline.Log) ? string.Empty : createdBaseline.Log
                      });
                    }
                    return this.Json(new
                    {
                        success = true,
                        newWIMsg = "None",
                        log = string.IsNullOrEmpty(createdBaseline.Log) ? string.Empty : createdBaseline.Log,
                    });
                }
                else
                {
                    // The service flags are returned so the client can tell an existing baseline
                    // name, a secondary project, or an invalid parent work item from other
                    // failures.
                    DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                    return this.Json(new
                    {
                        success = false,
                        log = string.IsNullOrEmpty(createdBaseline.Log) ? string.Empty : createdBaseline.Log,
                        errorMessage = "Some error occured in creating baseline.",
                        isBaselineNameExists = createdBaseline.IsBaselineNameExists,
                        secondaryProjectGuid = createdBaseline.SecondaryProjectGuid,
                        invalidParentWorkItem = createdBaseline.InvalidParentWorkItem
                    });
                }
            }
            else
            {
                //create the new baseline in the session variable corresponding to TFS server later on index page, if session variable is null.
                // create and send back to client in json result.
                BaselineController controller = new BaselineController();
                // The helper controller takes this request's context, so AllBaselines and
                // AddScitemInSession act on the same request state.
                controller.ControllerContext = this.ControllerContext;

                DateTime parsedDate;
                string baselineDateTime = string.Empty;

                // CreatedDate is parsed with the invariant culture. On success it is shown as a
                // short date in the current culture; otherwise the raw string is returned.
                bool dateTimeParseSuccessfull = DateTime.TryParse(createdBaseline.Properties.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate);
                if (dateTimeParseSuccessfull)
                {
                    baselineDateTime = parsedDate.ToShortDateString();
                }
                else
                {
                    baselineDateTime = createdBaseline.Properties.CreatedDate;
                }

                DebugLogger.LogDebug("Baseline creation time parsed " + dateTimeParseSuccessfull.ToString() + ": string value: " + createdBaseline.Properties.CreatedDate);
                // When parsing fails, parsedDate holds DateTime.MinValue, and this line logs that
                // value.
                DebugLogger.LogDebug("Baseline creation time parsed: " + dateTimeParseSuccessfull.ToString() + ": " + parsedDate.ToString(CultureInfo.CurrentCulture));
                // This is the tree item sent back to the client; its id and RelServerPath are both
                // the new baseline's server path.
                ScFileItem newBaselineScItem = new ScFileItem
                {
                    Name = createdBaseline.BaselineLabel,
                    id = createdBaseline.SourceControlFileItem.RelServerPath,
                    FileType = "Baselining",
                    RelServerPath = createdBaseline.SourceControlFileItem.RelServerPath,
                    imageUrl = "../Content/Icons/baselining.ico",
                    hasChildren = false,
                    text = createdBaseline.BaselineLabel,
                    IsFolder = false,
                    CreatedBy = createdBaseline.SourceControlFileItem.CreatedBy,
                    CreatedDate = createdBaseline.SourceControlFileItem.CreatedDate
                };
                string collectionServerUrl = string.Empty;

                // This builds the AllBaselines key. With ListedProjectInfo the server URL is used
                // as is; otherwise the collection is appended, so "srv/tfs" with "Coll" gives
                // "srv/tfs/Coll".
                if (CommonUtility.HasConfigurationState(Common.ConfigurationStateFields.ListedProjectInfo))
                {
                    collectionServerUrl = TfsServerURL;
                }
                else
                {
                    collectionServerUrl = TfsServerURL + "/" + ProjectCollectionName;
                }
                if (!string.IsNullOrEmpty(collectionServerUrl))
                {
                    // Each server entry maps a key made of the project URI plus the team name
                    // (empty when none) to that project's baseline list. Nothing is added unless
                    // both levels are already loaded.
                    if (controller.AllBaselines != null && controller.AllBaselines.ContainsKey(collectionServerUrl))
                    {
                        Dictionary<string, ScItemCollection> baselinesPerServer = controller.AllBaselines[collectionServerUrl];
                        string targetProjectKey = string.Empty;

                        // The source key is compared with the target key. Under ListedProjectInfo,
                        // CopyBaselineServiceInternal has already rewritten
                        // copyParams.TargetProjectUri into "{...}" form on this same object, so
                        // the target key uses that form.
                        if (ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName) != copyParams.TargetProjectUri + (string.IsNullOrEmpty(copyParams.TargetTeamName) ? string.Empty : copyParams.TargetTeamName))
                        {
                            targetProjectKey = copyParams.TargetProjectUri + (string.IsNullOrEmpty(copyParams.TargetTeamName) ? string.Empty : copyParams.TargetTeamName);

                            // When the target differs from the source, the item goes at index 0 of
                            // the target's existing list, so it is listed first.
                            if (baselinesPerServer.ContainsKey(targetProjectKey))
                            {
                                //insert the baseline at the first position when the control gets rendered at index page
                                baselinesPerServer[targetProjectKey].Insert(0, newBaselineScItem);
                            }
                        }
                        else
                        {
                            targetProjectKey = ProjectUri + (string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName);
                            if (baselinesPerServer.ContainsKey(targetProjectKey))
                            {
                                // When the target is the current project, the item is added
                                // through AddScitemInSession with the baseline's RelServerPath,
                                // not inserted directly.
                                controller.AddScitemInSession(newBaselineScItem, createdBaseline.RelServerPath);
                            }
                        }
                    }
                }

                DebugLogger.LogDebug("BaselineController.CopyBaselineService(): End");
                // noOfWorkItems is 0 when the service returned no WorkItemInfos.
                return this.Json(new
                {
                    success = true,
                    createdDate = baselineDateTime,
                    createdBy = createdBaseline.Properties.CreatedBy,
                    log = string.IsNullOrEmpty(createdBaseline.Log) ? string.Empty : createdBaseline.Log,
                    noOfWorkItems = createdBaseline.WorkItemInfos == null ? 0 : createdBaseline.WorkItemInfos.Count,
                    scitem = newBaselineScItem
                });
            }
        }
        /// <summary>
        /// Always returns a Baseline. Created is true only when the service returns one,
        /// ExceptionDetails is set on a non-success status, and exceptions leave a default Baseline
        /// with the error in mLastException. Mutates copyParams, which the caller reads afterwards.
        /// </summary>
        private async Task<Baseline> CopyBaselineServiceInternal(string newBaselineLabel, CopyParam copyParams, string baselineLink, bool addHyperlinkInWorkItem)
        {
            DebugLogger.LogDebug("CopyBaselineServiceInternal.CopyBaseline(): Start");
            Baseline createdBaseline = new Baseline();
            try
            {
                #region By Design parameter

                // The linked item type is fixed to "Related". The three copy flags read here are
                // written back unchanged further down.
                string linkType = "Related";
                bool shouldCreateLinkWithSourceworkitem = copyParams.ShouldCreateLinkWithSrcItem;
                bool copyAttach = copyParams.ShouldCopyAttachment;
                bool copyLinks = copyParams.ShouldCopyLinkedItem;

                string itemPrefix = string.Empty;
                itemPrefix = string.IsNullOrEmpty(copyParams.PrefixTitle) ? string.Empty : copyParams.PrefixTitle;
                string itemPostfix = string.IsNullOrEmpty(copyParams.PostfixTitle) ? string.Empty : copyParams.PostfixTitle;
                // Dictionary.Add throws on a repeated key, and a null SelectedWIs throws too; the
                // catch blocks below record either case.
                Dictionary<string, string> selectedItems = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> item in copyParams.SelectedWIs)
                {
                    selectedItems.Add(item.Key, item.Value);
                }

                string administratorToken = string.Empty;

                // The target server token is sent to the service in the "targtoken" header.
                administratorToken = GetTargetTfsToken(copyParams.TargetServerUri);
                // Under ListedProjectInfo, the target URI is reduced to its last path segment in
                // braces: "srv/Proj/abc/" loses the trailing slash and becomes "{abc}". With no
                // slash, LastIndexOf gives -1 and the whole string is kept.
                if (CommonUtility.HasConfigurationState(Common.ConfigurationStateFields.ListedProjectInfo))
                {
                    string temptargetProjectUri = copyParams.TargetProjectUri;
                    if (temptargetProjectUri.EndsWith("/"))
                    {
                        temptargetProjectUri = temptargetProjectUri.Remove(temptargetProjectUri.Length - 1);
                    }
                    int slashIndex = temptargetProjectUri.LastIndexOf("/", StringComparison.CurrentCulture);
                    temptargetProjectUri = temptargetProjectUri.Substring(slashIndex + 1);
                    copyParams.TargetProjectUri =  "{" + temptargetProjectUri + "}";
                }
                copyParams.LinkComments = string.Empty;
                copyParams.LinkedItemTypeToCopy = linkType;
                copyParams.PostfixTitle = itemPostfix;
                copyParams.PrefixTitle = itemPrefix;
                copyParams.ShouldCopyAttachment = copyAttach;
                copyParams.ShouldCopyLinkedItem = copyLinks;
                copyParams.ShouldCreateLinkWithSrcItem = shouldCreateLinkWithSourceworkitem;
                copyParams.ShouldOpenTargetTeamProject = copyParams.ShouldOpenTargetTeamProject;
                // The label argument serves as both the source label and the opened baseline
                // label.
                copyParams.SourceLabel = newBaselineLabel;
                copyParams.SelectedWIs = selectedItems;
                copyParams.TargetProjectSrcFolder = copyParams.TargetProjectName;
                copyParams.OpennedBaselineLabel = newBaselineLabel;

                //presettig server path to null, will be reloaded. this is usefull only when server path is copied over to new folder else we can set the path
                copyParams.sourceBaseline.RelServerPath = null;
                // The server path cleared above is restored only when source and target match on
                // server, collection, project and team GUID. These are culture-sensitive,
                // case-sensitive comparisons.
                if (string.Compare(copyParams.SourceServerUrl, copyParams.TargetServerUri, StringComparison.CurrentCulture) == 0 &&
                    string.Compare(copyParams.SourceCollectionName, copyParams.TargetCollectionName, StringComparison.CurrentCulture) == 0 &&
                    string.Compare(copyParams.SourceProjectName, copyParams.TargetProjectName, StringComparison.CurrentCulture) == 0 &&
                    string.Compare(copyParams.SourceTeamGuid, copyParams.TargetTeamGuid, StringComparison.CurrentCulture) == 0)
                {
                    copyParams.sourceBaseline.RelServerPath = copyParams.OpennedBaselineRelativeServerPath;
                }
                // The clone is what gets posted. Its TargetTeamName carries the team GUID, while
                // copyParams keeps the name the caller later uses for the AllBaselines key. If
                // Clone does not return a CopyParam, param is null, and the line that sets
                // ServerUriId throws an exception that is caught below.
                CopyParam param = copyParams.Clone() as CopyParam;
                if (param != null)
                {
                    param.TargetTeamName = copyParams.TargetTeamGuid;
                }
                string tfsServerUrlId = string.Empty;
                // The tfsServerUriId header of the incoming request is URL-decoded and forwarded
                // as ServerUriId. When the header is absent, an empty string is sent.
                var values = base.Request.Headers.GetValues("tfsServerUriId");
                if (values != null && values.Length != 0)
                {
                    tfsServerUrlId = HttpUtility.UrlDecode(values[0]);
                }
                #endregion

                // The service base comes from the ServiceAddress app setting. A null or malformed
                // value makes the Uri constructor throw, and the exception is recorded below.
                string serviceUri = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceUri);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The token key, target token, hyperlink flag ("True" or "False") and
                    // URL-encoded link all travel as request headers.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("targtoken", administratorToken);
                    client.DefaultRequestHeaders.Add("AddHyperlinkinWorkItem", addHyperlinkInWorkItem.ToString());
                    client.DefaultRequestHeaders.Add("HyperLink", HttpUtility.UrlEncode(baselineLink));
                    // The one-hour timeout allows for long copies of many work items or
                    // attachments.
                    client.Timeout = new TimeSpan(1, 0, 0);
                    param.ServerUriId = tfsServerUrlId;
                    // The selected items are also sent as a serialised string, next to the
                    // dictionary itself.
                    param.StrSelectedWIs = CommonUtility.Serialize(param.SelectedWIs);
                    // The full URL is built from serviceUri, so it is absolute and BaseAddress
                    // does not change it.
                    HttpResponseMessage response = client.PostAsJsonAsync<CopyParam>(serviceUri + "/Services/BaselineService.svc/tfsbaselines/CopyeBaseline", param).Result;  // Blocking call!
                    if (response.IsSuccessStatusCode)
                    {
                        // Parse the response body.
                        CopyBaselineResult result = await response.Content.ReadAsAsync<CopyBaselineResult>();
                        // A null CreatedBaseline means no baseline was made, so one is built from
                        // the result fields. WorkItemsCreated is set only when no baseline was
                        // requested and the parent work item was valid.
                        createdBaseline = result.CreatedBaseline;
                        if (createdBaseline == null)
                        {
                            createdBaseline = new Baseline();
                            createdBaseline.Log = result.CopyResultSumary;
                            createdBaseline.IsBaselineNameExists = result.IsBaselineNameExists;
                            createdBaseline.SecondaryProjectGuid = result.SecondaryProjectGuid;
                            createdBaseline.InvalidParentWorkItem = result.InvalidParentWorkItem;
                            DebugLogger.LogError(result.Log);
                            response.EnsureSuccessStatusCode();
                            if (!copyParams.ShouldCreateBaseline && !result.InvalidParentWorkItem)
                            {
                                createdBaseline.WorkItemsCreated = true;
                            }
                        }
                        else
                        {
                            // Created is the flag the caller checks to choose the success path.
                            createdBaseline.Log = result.CopyResultSumary;
                            createdBaseline.IsBaselineNameExists = result.IsBaselineNameExists;
                            createdBaseline.SecondaryProjectGuid = result.SecondaryProjectGuid;
                            DebugLogger.LogError(result.Log);
                            createdBaseline.Created = true;
                        }
                    }
                    else
                    {
                        // On a non-success status the body is read as ExceptionDetails. If that
                        // yields null, EnsureSuccessStatusCode throws HttpRequestException, which
                        // is recorded below.
                        createdBaseline.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (createdBaseline.ExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // An AggregateException from Result is unwrapped to its InnerException when one
                // exists, so the caller shows the underlying message.
                mLastException = ex.InnerException == null ? ex : ex.InnerException;
                DebugLogger.LogError(mLastException);
            }
            catch (Exception ex)
            {
                mLastException = ex;
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaselineController.CopyBaselineServiceInternal(): End");
            return createdBaseline;
        }

        /// <summary>
        /// This function gets passed to the CopyVersion Dialog Plugin partial view
        /// It renders the copy version plugin partial view 
        /// </summary>
        /// <returns></returns>
        public ActionResult CopyVersionDialogPlugin(string containerId, string windowTitle)
        {
            DebugLogger.LogDebug("CommonController.CopyVersionDialogPlugin(): Start");
            // The container id reaches the view as ControlId, together with the window title, and
            // the partial view is requested by name.
            this.ViewBag.ControlId = containerId;
            this.ViewBag.WindowTitle = windowTitle;
            DebugLogger.LogDebug("CommonController.CopyVersionDialogPlugin(): End");            
            return this.PartialView("CopyVersionDialogPlugin");
        }
    }
}
