using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using System.Threading;
using Syncfusion.HtmlConverter;
using Syncfusion.XlsIO;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    ///  Base controller
    /// </summary>
    public partial class BaseController : Controller
    {
        #region "Public Methods"

        /// <summary>
        /// Check if user is admin collection user
        /// </summary>
        /// <param name="collectionName">The collection name.</param>
        /// <param name="oAuthAccessToken">The access token.</param>
        /// <param name="projectId">The project id.</param>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="checkProjectUser">id for check for project</param>
        /// <returns>Is admin user</returns>
        public async Task<bool?> IsAdminUser(string collectionName, string oAuthAccessToken, string projectId = "", string serverUrl="", string userName="", bool checkProjectUser = false, UserModels userModels = null)
        {
            // When the setting is missing or false, every user is treated as an administrator and
            // the service is never called. A value other than "true" or "false" makes bool.Parse
            // throw.
            bool isAllowAdminUserOnly = bool.Parse(WebConfigurationManager.AppSettings["Embed.AdminPanel.AllowAdminUserOnly"] ?? "false");
            // A null result means the check itself failed, either a service error or an exception.
            // Callers must tell null apart from false.
            bool? isAdmin = true;
            if (isAllowAdminUserOnly) {
                try {
                    
                    userName = this.GetUserName(userName);

                    string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    using(var client = new HttpClient()) {
                        //Define the Client object
                        client.BaseAddress = new Uri(baseAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                        client.DefaultRequestHeaders.Add("collectionName", collectionName);
                        client.DefaultRequestHeaders.Add("SetServerUri", serverUrl);
                        client.DefaultRequestHeaders.Add("id", userName);
                        client.DefaultRequestHeaders.Add("projectId", projectId);
                        // With no OAuth token, domain and password credentials are sent instead,
                        // so userModels must be non-null in that case or a NullReferenceException
                        // is thrown. That exception is caught below and yields null.
                        if(string.IsNullOrEmpty(oAuthAccessToken)) {
                            client.DefaultRequestHeaders.Add("domain", userModels.UserDomain);
                            client.DefaultRequestHeaders.Add("pwd", userModels.Password);
                        } else {
                            client.DefaultRequestHeaders.Add("oauthtoken", oAuthAccessToken);
                        }
                        //define timeout of our api request of 10 minutes
                        client.Timeout = new TimeSpan(0, 10, 0);
                        // Blocking on .Result wraps any failure in an AggregateException, which is
                        // why that exception is caught separately and its inner exception is
                        // logged.
                        HttpResponseMessage response = client.GetAsync(baseAddress + ("/Services/" + "AuthenticationService.svc/IsAdminCollectionUser"+"?checkProject="+checkProjectUser.ToString())).Result;
                        if(response.IsSuccessStatusCode) {
                            isAdmin = await response.Content.ReadAsAsync<bool>();
                        } else {
                            isAdmin = null;
                            mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                            if(mLastExceptionDetails != null) {
                                DebugLogger.LogError(mLastExceptionDetails.Details);
                            } else {
                                // This runs only when the error body did not deserialise, so the
                                // status code becomes an exception that the catch below turns into
                                // null.
                                response.EnsureSuccessStatusCode();
                            }
                        }
                    }
                } catch(AggregateException exc) {
                    isAdmin = null;
                    DebugLogger.LogError(exc.InnerException ?? exc);
                } catch(Exception ex) {
                    isAdmin = null;
                    DebugLogger.LogError(ex);
                }
            }
            return isAdmin;
        }

        /// <summary>
        /// Method to get all the revisions for a particular item
        /// </summary>
        /// <param name="wiId">Workitem id</param>
        /// <returns></returns>
        public RevisionInfoCollection GetAllRevisionInfoOfWorkitem(int wiId)
        {
            DebugLogger.LogDebug("BaseController.GetAllRevisionInfoOfWorkitem(): Start");
            //Fetch all the Revisions for a particular item present in baseline
            var revisionInfoCollection = GetAllRevisionInfos(wiId).Result;
            DebugLogger.LogDebug("BaseController.GetAllRevisionInfoOfWorkitem(): End");
            return revisionInfoCollection;
        }

        /// <summary>
        /// Method to gell all revisions info for a particular item.
        /// </summary>
        /// <param name="wiId">The wi id.</param>
        /// <param name="revId">The revision Id.</param>
        /// <param name="withAllUpdateId">To Get all revision numbers, whether baseline or update [By default NO]</param>
        /// <returns></returns>
        public JsonResult GetAllUpdateInfoComboValues(int wiId, int revId,bool withAllUpdateId = false)
        {
            DebugLogger.LogStart("BaseController", "GetAllUpdateInfoComboValues");
            var updateCollection = new UpdateIdInfoCollection();
            var updateCollectiondata = GetAllUpdateInfos(wiId).Result;
            if (updateCollectiondata != null)
            {
                // Newest first: the entries are sorted by UpdateId in descending order, and the
                // currently shown update (revId) is removed unless all of them are requested.
                var result = updateCollectiondata.OrderByDescending(rev => rev.UpdateId).ToList();
                if (!withAllUpdateId)
                {
                    result.RemoveAll(updateInfo => updateInfo.UpdateId == revId);
                }
                updateCollection.AddRange(result);
            }
            var JSONResult = Json(updateCollection, JsonRequestBehavior.AllowGet);
            // Raises the serializer's default length limit so that long histories are not
            // rejected.
            JSONResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("BaseController", "GetAllUpdateInfoComboValues");
            return JSONResult;
        }

        /// <summary>
        /// Method to get all the updates for a particular item
        /// </summary>
        /// <param name="wiId">Workitem id</param>
        /// <param name="fetchedLatest">Get Only Latest</param>
        /// <param name="isSmartView">Checks if call is from SmartView</param>
        /// <returns></returns>
        public UpdateIdInfoCollection GetAllUpdateInfoOfWorkitem(int wiId, bool fetchedLatest = false, bool isSmartView = false)
        {
            UpdateIdInfoCollection updateCollection = new UpdateIdInfoCollection();
            DebugLogger.LogStart("BaseController", "GetAllUpdateInfoOfWorkitem");
            try
            {                
                //Get the latest update number for the requirement 
                updateCollection = GetAllUpdateInfos(wiId, fetchedLatest, isSmartView).Result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BaseController", "GetAllUpdateInfoOfWorkitem");
            return updateCollection;
        }

        /// <summary>
        /// Method to get all the revisions for a particular item
        /// </summary>
        /// <param name="wiid">Workitem id</param>
        /// <param name="revId">Revision History Id in a baseline</param>
        /// <param name="withAllRevisionId">To Get all revision numbers, whether baseline or update [By default NO]</param>
        /// <returns></returns>
        public JsonResult GetAllRevisionInfoComboValues(int wiid, int revId,bool withAllRevisionId = false)
        {
            DebugLogger.LogDebug("BaseController.GetAllRevisionInfoComboValues(): Start");
            RevisionInfoCollection revisionInfoCollection = null;
            RevisionInfoCollection revisionInfoCollectionResult = new RevisionInfoCollection();
            //Fetch all the Revisions for a particular item present in baseline
            revisionInfoCollection = GetAllRevisionInfos(wiid).Result;
            if (revisionInfoCollection != null)
            {
                // Sorting uses RevisionUpdateId but removal matches on RevisionNumber, so revId is
                // a revision number, not an update id.
                var result = revisionInfoCollection.OrderByDescending(rev => rev.RevisionUpdateId).ToList();
                if (!withAllRevisionId)
                {
                    result.RemoveAll(revisionInfo => revisionInfo.RevisionNumber == revId);
                }
                revisionInfoCollectionResult.AddRange(result);
            }
            var JSONResult = Json(revisionInfoCollectionResult, JsonRequestBehavior.AllowGet);
            JSONResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("BaseController.GetAllRevisionInfoComboValues(): End");
            return JSONResult;
        }

        /// <summary>
        /// Method to return pathServiceProject name.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <returns></returns>
        public string GetUserName(string userName)
        {
            if (!string.IsNullOrEmpty(userName) && userName.Contains("\\"))
            {
                string[] parts = userName.Split('\\');
                // Split on a string containing a backslash always yields at least two parts, so
                // parts[1] exists whenever this branch is reached.
                if (parts.Length >= 1)
                {
                    userName = parts[1];
                }
            }
            return userName;
        }
        
        /// <summary>
        /// Method to Check if user is Stakeholder.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfUserIsStakeholder()
        {
            DebugLogger.LogDebug("BaseController.CheckIfUserIsStakeholder(): Start");
            bool isStakeHolder = CheckForTfsUserStakeholderService();
            DebugLogger.LogDebug("BaseController.CheckIfUserIsStakeholder(): End");
            return isStakeHolder;
        }

        /// <summary>
        /// Method to apply Html Decoding on workitems Assigned to Property
        /// </summary>
        /// <param name="workItemInfos">Workitems</param>
        /// <returns></returns>
        private WorkItemInfoCollection ApplyHtmlDecodeOnWorkItemsAssignedToProperty(WorkItemInfoCollection workItemInfos)
        {
            DebugLogger.LogDebug("BaseController.ApplyHtmlDecodeOnWorkItemsAssignedToProperty(): Start");
            try
            {
                // An empty or null input is replaced by a new empty collection, so the method
                // never returns null unless an exception occurs.
                if (workItemInfos != null && workItemInfos.Count > 0)
                {
                    foreach (WorkItemInfo workItemInfo in workItemInfos)
                    {
                        if (workItemInfo != null && !String.IsNullOrEmpty(workItemInfo.AssignedTo))
                        {
                            workItemInfo.AssignedTo = WebUtility.HtmlDecode(workItemInfo.AssignedTo);
                        }
                    }
                }
                else
                {
                    workItemInfos = new WorkItemInfoCollection();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogDebug("BaseController.ApplyHtmlDecodeOnWorkItemsAssignedToProperty(): End");
            return workItemInfos;
        }

        /// <summary>
        /// Method to get all revisions from service for a particular item.
        /// </summary>
        /// <returns></returns>
        private async Task<RevisionInfoCollection> GetAllRevisionInfos(int wiid)
        {
            DebugLogger.LogDebug("BaseController.GetAllRevisionInfos(): Start");
            RevisionInfoCollection revisionInfoCollection = null;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                float _timezoneOffset = GetTimeZoneOffsetByUtcSetting();
                using (var client = new HttpClient())
                {
                    //Define the Client object
                    client.BaseAddress = new Uri(baseAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    //define timeout of our api request of 10 minutes
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The time zone offset is sent so the service can shift revision dates into
                    // the user's zone. A float is formatted with the current culture, so "5.5" may
                    // be sent as "5,5".
                    HttpResponseMessage response = client.GetAsync(baseAddress + ("/Services/" + "BaselineService.svc/" +
                    "tfsbaselines/workitems/revisions" + "?wiid=" + wiid + "&tzoffset=" + _timezoneOffset)).Result;
                    // This throws on any non-success status, so the IsSuccessStatusCode check
                    // below is always true when reached. A failure is logged and null is returned.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        revisionInfoCollection = await
                           response.Content.ReadAsAsync<RevisionInfoCollection>();
                    }
                }
            }
            catch (AggregateException exc)
            {
                DebugLogger.LogError(exc.InnerException ?? exc);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaseController.GetAllRevisionInfos(): End");
            return revisionInfoCollection;
        }

        /// <summary>
        /// Method to get all updates from service for a particular item.
        /// </summary>
        /// <param name="wiid">The WI Id</param>
        /// <param name="fetchedLatest">Fetch Only Latest</param>
        /// <param name="isSmartView">Checks For SmartView Projects</param>
        /// <returns></returns>
        private async Task<UpdateIdInfoCollection> GetAllUpdateInfos(int wiid, bool fetchedLatest = false, bool isSmartView = false)
        {
            DebugLogger.LogDebug("BaseController.GetAllUpdateInfos(): Start");
            UpdateIdInfoCollection updateInfoCollection = null;
            try
            {
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                var _timezoneOffset = GetTimeZoneOffsetByUtcSetting();
                using (var client = new HttpClient())
                {
                    //Define the Client object
                    client.BaseAddress = new Uri(baseAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    //define timeout of our api request of 10 minutes
                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client.GetAsync(baseAddress + ("/Services/" + "BaselineService.svc/" +
                    "tfsbaselines/workitems/updates" + "?wiid=" + wiid + "&tzoffset=" + _timezoneOffset + "&fetchedLatest=" + fetchedLatest+ "&isSmartView=" + isSmartView)).Result;
                    // A non-success status throws here and is caught below, and the method then
                    // returns null.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        updateInfoCollection = await
                           response.Content.ReadAsAsync<UpdateIdInfoCollection>();
                    }
                   
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaseController.GetAllUpdateInfos(): End");
            return updateInfoCollection;
        }

        /// <summary>
        /// Gets TFS access Token for TFS-URL.
        /// </summary>
        /// <param name="targetTfsUrl">target TFS Url</param>
        /// <returns>If Source and Target TFS are Same/ Token for Target TFS-Url.</returns>
        protected string GetTargetTfsToken(string targetTfsUrl)
        {
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Oauth))
            {
                
                char[] separator = new char[] { '/' };
                string[] sourceUrl = TfsServerURL.Split(separator).ToArray();
                string[] targetUrl = targetTfsUrl.Split(separator).ToArray();

                string sourceDomain = sourceUrl[2];
                string targetDomain = targetUrl[2];
                
                if (string.Equals(sourceDomain, targetDomain, StringComparison.OrdinalIgnoreCase))
                    return TokenKey;
            }
            else
            {
                // Without OAuth the full URLs must match exactly, so a trailing slash or a
                // difference in case counts as a different server.
                if(TfsServerURL == targetTfsUrl)
                    //If target tfs uri is same as source tfs
                    return TokenKey;
            }

            Dictionary<string, TargetServerInfo> userTokensWithTfsServer = UserTokensWithTfsServer;
            // Falls back to tokens stored per server, and returns an empty string when none is
            // known for the target URL.
            if (userTokensWithTfsServer.ContainsKey(targetTfsUrl))
                return userTokensWithTfsServer[targetTfsUrl].TargteServerTokenKey;
            else
                return string.Empty;

        }        
        /// <summary>
        /// Get Smart Word Templates Folder
        /// </summary>
        /// <returns></returns>
        public List<String> GetSmartWordTemplateNames(String module)
        {
            var lstTemplateNames = new List<String>();
            if (CheckForSmartWordTemplatesFolderExistence(module))
            {
                string[] files = GetSmartWordTemplates(module);

                foreach (var fileName in files)
                {
                    var trimmedFileName = fileName.Trim();
                    // Drops entries that are empty or have no name before the extension. The full
                    // path is kept, not just the file name.
                    if (!String.IsNullOrEmpty(trimmedFileName) && !String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(trimmedFileName)))
                        lstTemplateNames.Add(trimmedFileName);
                }
            }

            return lstTemplateNames;
        }

        /// <summary>
        /// Check For Baseline SmartWord Templates Folder Existence
        /// </summary>
        /// <returns></returns>
        public bool CheckForSmartWordTemplatesFolderExistence(String module)
        {
            DebugLogger.LogDebug("BaselineController.CheckForSmartWordTemplatesFolderExistence(): Start");

            string folderPath = string.Empty;

            // Only "baselining" and "reviewmanagement" are recognised, in any case. Any other
            // module leaves the path empty, and Directory.Exists then returns false.
            if (module.ToLower() == "baselining")
                folderPath = Path.Combine(PublicPath, CONST_BASELINE_SMART_WORD_TEMPLATE_FOLDER);
            else if (module.ToLower() == "reviewmanagement")
                folderPath = Path.Combine(PublicPath, CONST_REVIEWMANAGEMENT_SMART_WORD_TEMPLATE_FOLDER);

            DebugLogger.LogDebug("BaselineController.CheckForSmartWordTemplatesFolderExistence(): End");
            return Directory.Exists(folderPath);
        }

        /// <summary>
        /// Get SmartWord Templates
        /// </summary>
        /// <param name="module">Module</param>
        /// <returns>Array Of SmartWord Templates</returns>
        public string[] GetSmartWordTemplates(String module)
        {
            DebugLogger.LogDebug("BaselineController.GetSmartWordTemplates(): Start");

            string folderPath = string.Empty;

            // Callers check that the folder exists first. With an unrecognised module the path
            // stays empty, and Directory.GetFiles throws ArgumentException.
            if (module.ToLower() == "baselining")
                folderPath = Path.Combine(PublicPath, CONST_BASELINE_SMART_WORD_TEMPLATE_FOLDER);
            else if (module.ToLower() == "reviewmanagement")
                folderPath = Path.Combine(PublicPath, CONST_REVIEWMANAGEMENT_SMART_WORD_TEMPLATE_FOLDER);

            DebugLogger.LogDebug("BaselineController.GetSmartWordTemplates(): End");
            return Directory.GetFiles(folderPath);
        }

        /// <summary>
        /// Get UI guid from server
        /// </summary>
        /// <returns>The UI guid</returns>
        public string GetUIguid()
        {
            DebugLogger.LogStart("BaseController", "GetUIguid");
            // A new random id is created on every call; nothing is looked up or stored here.
            string uiGuid = Guid.NewGuid().ToString();
            DebugLogger.LogInfo("new guid: " + uiGuid);
            DebugLogger.LogEnd("BaseController", "GetUIguid");
            return uiGuid;
        }
        
        /// <summary>
        /// Gets the current UiGuid
        /// </summary>
        /// <param name="checkSession">Check Guid in TempData</param>
        /// <returns></returns>
        public string GetCurrentUiGuid(bool checkSession = true)
        {
            string uiGuid = string.Empty, headerUiGuid = string.Empty;
            //Fetch uiguid from headers
            string[] headerKeys = base.Request.Headers.AllKeys;
            if (headerKeys.Contains(UI_GUID))
                headerUiGuid = base.Request.Headers[UI_GUID];

            if (string.IsNullOrEmpty(headerUiGuid))
            {
                var cookiesKeys = base.Request.Cookies.AllKeys;
                string cookieUiGuid = cookiesKeys.Contains(UI_GUID) ? base.Request.Cookies[UI_GUID].Value : string.Empty;

                if (string.IsNullOrEmpty(cookieUiGuid))
                {
                    //Some methods are ajax calls which are not depend on current project for thier operations.
                    //we need to maintain the uiguid for whole project.
                    string viewBagUiGuid = string.Empty;
                    if (base.TempData.ContainsKey("Guid"))
                    {
                        viewBagUiGuid = base.TempData["Guid"] as string;
                        if (!string.IsNullOrEmpty(viewBagUiGuid))
                            uiGuid = viewBagUiGuid;
                    }
                }
                else
                {
                    uiGuid = cookieUiGuid;
                }
            }
            else
            {
                uiGuid = headerUiGuid;
            }
            return uiGuid;
        }
        /// <summary>
        /// Sets the UI guid To request header based on the current project
        /// </summary>
        /// <param name="teamId">current project teamId</param>
        /// <param name="projectId">current tfs project Id</param>
        /// <param name="isDefaultTeam">IsDefault team</param>
        /// <param name="tfsProject">current project tfs project</param>
        public void SetUiGuidInRequestHeader(string teamId, string projectId, bool isDefaultTeam, string tfsProject)
        {
            DebugLogger.LogStart("BaseController", "SetUiGuidInRequestHeader");
            string uiGuid = GetUiGuidForTeamAndProject(teamId, projectId, isDefaultTeam, tfsProject);

            if (!string.IsNullOrEmpty(uiGuid))
            {
                // Writing into Request.Headers lets later GetCurrentUiGuid calls in the same
                // request find the id without looking at the cookie or TempData.
                base.Request.Headers[UI_GUID] = uiGuid;
                DebugLogger.LogDebug("UiGuid of Current Project " + tfsProject + "is " + uiGuid);
            }
            DebugLogger.LogEnd("BaseController", "SetUiGuidInRequestHeader");
        }

        /// <summary>
        /// Gets the UI guid for team and project.
        /// </summary>
        /// <param name="teamId">current project teamId</param>
        /// <param name="projectId">current tfs project Id</param>
        /// <param name="isDefaultTeam">IsDefault team</param>
        /// <param name="tfsProject">current project tfs project</param>
        /// <param name="collectionOnly">whether finding ui id only for the collection</param>
        /// <param name="collectionId">The collection id.</param>
        /// <returns></returns>
        public string GetUiGuidForTeamAndProject(string teamId, string projectId, bool isDefaultTeam, string tfsProject, string collectionId = null, bool collectionOnly = false)
        {
            DebugLogger.LogStart("BaseController", "GetUiGuidForTeamAndProject");
            string uiGuid = string.Empty;
            var projectUriCollection = ProjectUriCollection;
            var teamGuidCollection = TeamGUIDCollection;
            var projectCollectionIdCollection = ProjectCollectionIdCollection;
            teamId = ExtractIdForTeamAndProject(teamId);
            projectId = ExtractIdForTeamAndProject(projectId);
            if (collectionOnly)
            {
                if (!string.IsNullOrEmpty(collectionId) && projectCollectionIdCollection != null)
                {
                    foreach (var projectCollectionData in projectCollectionIdCollection)
                    {
                        var uiGuidValue = projectCollectionData.Key;
                        var collectionGuidValue = projectCollectionData.Value;
                        // In collection-only mode an entry counts only if it is not also
                        // registered as a project key, so a collection-level id is never confused
                        // with a project-level one.
                        var mainCondition = ProjectUriCollection != null && ProjectUriCollection.ContainsKey(uiGuidValue);
                        // Matching uses Contains rather than equality, and the loop keeps going
                        // after a hit, so when several entries match, the last one in enumeration
                        // order wins.
                        if (!string.IsNullOrEmpty(collectionGuidValue) && collectionGuidValue.Contains(collectionId) && !mainCondition)
                        {
                            uiGuid = uiGuidValue;
                        }
                    }
                }
            }
            else
            {
                string guidId = string.Empty, guid = string.Empty; ;
                var projectNameCollection = ProjectNameCollection;
                if (teamGuidCollection != null)
                {
                    foreach (var teamGuidData in teamGuidCollection)
                    {
                        //uiGuid contains the TFS server uri.
                        var teamGuid = teamGuidData.Key;
                        var teamGuidValue = teamGuidData.Value;
                        // Contains is a substring test; an empty teamId matches every non-empty
                        // value, and the last matching key is kept.
                        if (!string.IsNullOrEmpty(teamGuidValue) && teamGuidValue.Contains(teamId))
                        {
                            guid = teamGuid;
                        }
                    }
                }

                if (projectUriCollection != null)
                {
                    foreach (var projectUriData in projectUriCollection)
                    {
                        //uiGuid contains the TFS server uri.
                        var uiGuidValue = projectUriData.Key;
                        var projectGuidValue = projectUriData.Value;
                        // A project entry is accepted only if its key is the same key that the
                        // team lookup selected, which ties the project to the team.
                        if (!string.IsNullOrEmpty(projectGuidValue) && projectGuidValue.Contains(projectId) && !string.IsNullOrEmpty(guid) && guid == projectUriData.Key)
                        {
                            // This checks that the requested project name exists anywhere in the
                            // name collection, not that it belongs to this key. The comparison is
                            // culture-sensitive and case-sensitive.
                            if (projectNameCollection.Any(x => (!string.IsNullOrEmpty(x.Value) && string.Compare(x.Value, tfsProject, StringComparison.CurrentCulture) == 0)))
                            {
                                guidId = uiGuidValue;
                            }
                        }
                    }
                }

                // A project's ui id is returned only when the team match and the project match
                // land on the same key; if neither matched, both are empty and the empty string is
                // returned.
                if(string.Equals(guid, guidId))
                {
                    uiGuid = guid;
                }
            }

            DebugLogger.LogDebug("UiGuid of current project " + tfsProject + " is " + uiGuid);
            DebugLogger.LogEnd("BaseController", "GetUiGuidForTeamAndProject");

            return uiGuid;
        }

        /// <summary>
        /// Sets the UI guid of the current project as mentioned in request headers.
        /// </summary>
        /// <returns></returns>
        public string GetUiGuidOfCurrentProject()
        {
            DebugLogger.LogStart("BaseController", "GetUiGuidOfCurrentProject");
            string uiGuid = string.Empty;
            string tfsProjectId = string.Empty;
            //Get project id
            var projectIdHeader = base.Request.Headers.GetValues("tfsProjectId");
            if (projectIdHeader != null && projectIdHeader.Length > 0)
                tfsProjectId = projectIdHeader[0];

            string tfsProject = string.Empty;
            //Get project
            var projectHeader = base.Request.Headers.GetValues("tfsProject");
            if (projectHeader != null && projectHeader.Length > 0)
                tfsProject = HttpUtility.UrlDecode(projectHeader[0]);

            string teamId = string.Empty;
            //Get teamid
            var teamIdHeader = base.Request.Headers.GetValues("teamId");
            if (teamIdHeader != null && teamIdHeader.Length > 0)
                teamId = teamIdHeader[0];

            string teamName = string.Empty;
            //Get TeamName
            var teamNameHeader = base.Request.Headers.GetValues("teamName");
            if (teamNameHeader != null && teamNameHeader.Length > 0)
                teamName = HttpUtility.UrlDecode(teamNameHeader[0]); //not checking isDefaultTeam id team is not available

            bool isDefaultTeam = true;
            string defaultTeam = string.Empty;
            var isDefaultTeamHeader = base.Request.Headers.GetValues("isDefaultTeam");
            if (isDefaultTeamHeader != null && isDefaultTeamHeader.Length > 0)
            {
                defaultTeam = isDefaultTeamHeader[0];
                //Get isDefaultTeam
                isDefaultTeam = !string.IsNullOrEmpty(defaultTeam) ? Convert.ToBoolean(defaultTeam) : true;
            }

            // All four headers must be present before the lookup runs. A missing isDefaultTeam
            // header blocks the lookup even though isDefaultTeam itself defaults to true.
            if (!string.IsNullOrEmpty(tfsProjectId) && !string.IsNullOrEmpty(tfsProject) && !string.IsNullOrEmpty(teamId) && !string.IsNullOrEmpty(defaultTeam))
            {
                //get uiGuid
                uiGuid = GetUiGuidForTeamAndProject(teamId, tfsProjectId, isDefaultTeam, tfsProject);
            }
            DebugLogger.LogEnd("BaseController", "GetUiGuidOfCurrentProject");
            return uiGuid;
        }

        /// <summary>
        /// Extract id for team and project.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>if starts with { id</returns>
        public static string ExtractIdForTeamAndProject(string id)
        {
            if (!string.IsNullOrEmpty(id) && id.StartsWith("{"))
            {
                //if id is string is in the id format eg:id = "{F11DBA0C-5B83-427B-9E7F-4289967D11D3}";
                id = id.Substring(1, id.Length - 2);
            }
            return id;
        }

        /// <summary>
        /// Renames the item
        /// </summary>
        /// <param name="data">request data for rename</param>
        /// <returns>Job result</returns>
        public OperationResult Rename(string data)
        {
            DebugLogger.LogDebug("BaseController.Rename(): Start");
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            // Empty data returns a bare Error result without contacting the service.
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    using (var client = new HttpClient())
                    {
                        //Define the Client object
                        client.BaseAddress = new Uri(baseAddress);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                        //define timeout of our api request of 10 minutes
                        client.Timeout = new TimeSpan(0, 10, 0);

                        // The request body is the data string serialised once more as a JSON
                        // string literal, not the raw JSON.
                        HttpContent content = new StringContent(CommonUtility.Serialize<string>(data), Encoding.UTF8);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        // The first call is a soft rename. Only if it succeeds is the hard rename
                        // URI handed back as the next job for the caller to run.
                        string uri = baseAddress + ("/Services/" + "ResourceService.svc/" + "resources/update" + "?softRename=" + true);
                        HttpResponseMessage response = client.PostAsync(uri, content).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var result = response.Content.ReadAsAsync<string>().Result;
                            if (!string.IsNullOrEmpty(result))
                            {
                                var renameJobResult = Newtonsoft.Json.JsonConvert.DeserializeObject<RenameJobResult>(result);
                                if (renameJobResult != null && renameJobResult.IsOperationSuccess)
                                {
                                    string nextJobUri = baseAddress + ("/Services/" + "ResourceService.svc/" + "resources/update" + "?softRename=" + false);
                                    opResult = new OperationResult(OperationStatusTypes.Success, new JobEventResult { JobUri = nextJobUri, JobData = data });
                                }
                                else if (renameJobResult != null && !renameJobResult.IsOperationSuccess)
                                {
                                    opResult = new OperationResult(OperationStatusTypes.Failed, new JobEventResult { EventResult = renameJobResult.Result.ToString() });
                                }
                            }
                        }
                        else
                        {
                            var result = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                            // When no error details can be read, the status code becomes an
                            // exception, which is caught and logged; the default Error result is
                            // then returned.
                            if (result == null)
                                response.EnsureSuccessStatusCode();

                            var error = ExceptionHelper.ReportException(result);
                            opResult = new OperationResult(OperationStatusTypes.Failed, new JobEventResult { EventResult = error });
                        }
                    }
                }
                catch (AggregateException exc)
                {
                    DebugLogger.LogError(exc.InnerException ?? exc);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogDebug("BaseController.Rename(): End");
            return opResult;
        }



        /// <summary>
        /// Deletes the item
        /// </summary>
        /// <param name="data">request data for delete</param>
        /// <returns>Job result</returns>
        public OperationResult Delete(string data)
        {
            DebugLogger.LogDebug("BaseController.Delete(): Start");
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed);
            // Empty data returns a bare Error result.
            if (!string.IsNullOrEmpty(data))
            {
                // ResourceService.Delete takes the item out of the cached tree and deletes the stored item in one call (as the
                // external API and FormJS call it), so the delete is the job itself: its answer is what AfterDeleteOperation
                // reads (a first call here deleted the item and left the job a path no longer there).
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                string jobUri = baseAddress + ("/Services/" + "ResourceService.svc/" + "resources/delete" + "?softDelete=" + false);
                opResult = new OperationResult(OperationStatusTypes.Success, new JobEventResult { JobUri = jobUri, JobData = data });
            }
            DebugLogger.LogDebug("BaseController.Delete(): End");
            return opResult;
        }

        #endregion

    }
}
