/*
 * Merges work items between the opened baseline and one of its copied baselines by calling a
 * remote baseline service, and reports the progress and counts of baseline comparisons held in a
 * Redis cache. Opened baselines are kept per browser tab in a session dictionary keyed by a UI
 * GUID. OpennedBaseline chooses the entry from a request header, then TempData, then a cookie, and
 * the merge, hyperlink and info actions read their baselines from it. Most other properties wrap a
 * single session slot and return null, or a default they also store, when the slot is empty. When
 * the merge target sits on another server, the merge calls ConnectToTfsProject before it sends its
 * request; that method posts connection details to the authenticator service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Models.Interfaces;
using System.Linq;
using Newtonsoft.Json;
using torneTo.Web.UI.Controllers;
using System.Configuration;
using Microsoft.WindowsAzure.Storage.Blob;
using torneTo.Web.UI.Utilities;
using StackExchange.Redis;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController, ISearchableComponent,  ICountableComponent, 
        IFileManagement, IWIManagment, IJobManagement, ISmartReportGenerator, IProjectConnection, IBaselineComponent,
        ICopyWorkItem
    {
        /// <summary>
        /// Chooses the target baseline, gets a token for its server, and connects when the target
        /// is on another server or project. It then sends a GET to the baseline merge service with
        /// the baseline paths and tokens in headers. A body such as "result-message" becomes the
        /// JSON result, and any exception becomes an error result.
        /// </summary>
        public JsonResult MergeWorkItemsInBaselines(string relServerPath,
              int targetSequenceNumber, int direction, int fieldType, bool isAllLinks,
               bool isAllAttachments, bool isSourceOfOpennedBaseline)
        {
            //serverURl of the targeted workitem 
            //defaultValues for the result 
            DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): Start");
            MvcApplication.AppInsights.TrackEvent("Merge WorkItems In Baselines", new Dictionary<string, string>() { { "Module", CONST_BL_FILETYPE } });
            string responseString = string.Empty;
            // This default is returned unchanged when no target baseline is found, when the
            // service body is empty, or when the body does not split into at least two parts on
            // '-'.
            dynamic resultJson = new { result = "error", Message = " Failed to merge workitem(s)" };
            try
            {
                //decode the html data first 
                relServerPath = HttpUtility.HtmlDecode(relServerPath);
                // Enum.ToObject does not validate its input, so an integer with no named member
                // still produces a value and does not throw. These enum values are only logged;
                // the raw integers are what go into the service query string.
                MergeBaselinesFieldTypes mergeFieldTypes = ((MergeBaselinesFieldTypes)Enum.ToObject(typeof(MergeBaselinesFieldTypes), fieldType));
                MergeBaselinesDirection mergeDirection = (MergeBaselinesDirection)Enum.ToObject(typeof(MergeBaselinesDirection), direction);
                
                DebugLogger.LogDebug($"relServerPath: {relServerPath}, mergeFieldTypes: {mergeFieldTypes}, mergeDirection: {mergeDirection}, isAllLinks: {isAllLinks}, isAllAttachments: {isAllAttachments}, isSourceOfOpennedBaseline: {isSourceOfOpennedBaseline}");


                BaselineInfo targetBaseline;
                // A true flag picks the source copied baseline. Otherwise targetSequenceNumber
                // indexes TargetCopiedBaselines directly as a zero-based position.
                // GetBaselineHyperLink instead subtracts one from its index first.
                if (isSourceOfOpennedBaseline)
                {
                    targetBaseline = OpennedBaseline.SourceCopiedBaseline;
                }
                else
                {
                    targetBaseline = OpennedBaseline.TargetCopiedBaselines[targetSequenceNumber];
                }

                // With no target baseline, no request is made, responseString stays empty, and the
                // default error result is returned.
                if (targetBaseline != null)
                {
                    string serverUrl = targetBaseline.ServerUrl;
                    DebugLogger.LogDebug("targetBaseline => serverUrl: " + serverUrl + ", name: " + targetBaseline.BaselineLabel + " relPath: " + targetBaseline.RelServerPath);
                    string targetTokenKey;
                    string targetTfsProjectGuidForMerge = string.Empty;

                    // ## Merge on same TFS server
                    if (string.Compare(serverUrl, TfsServerURL, StringComparison.CurrentCulture) == 0)
                    {
                        DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): Same Server");
                        // The culture-sensitive comparison above is case-sensitive, so URLs that
                        // differ only in letter case take the different-server branch.
                        targetTokenKey = GetTargetTfsToken(serverUrl);
                        // The target counts as the same project only when the collection, project
                        // and team GUID all match the current connection. If any one of them
                        // differs, the secondary-project branch is used.
                        if (string.Compare(targetBaseline.CollectionName, ProjectCollectionName, StringComparison.CurrentCulture) == 0 &&
                             string.Compare(targetBaseline.ProjectName, ProjectName, StringComparison.CurrentCulture) == 0 &&
                             string.Compare(targetBaseline.TeamGuid, TeamGUID, StringComparison.CurrentCulture) == 0)
                        {
                            DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): Same Collection and Project");
                            serverUrl = TfsServerURL; //point current server url to tfs server url because merging doesn't happen between to different collections on the same server using access tokens
                        }

                        // ## Merge on same Collection but different Team Project
                        else
                        {
                            DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): Different Collection/Project");
                            // The helper controller shares this controller's ControllerContext, so
                            // it sees the same request and session.
                            UserController uController = new UserController { ControllerContext = this.ControllerContext };
                            if (string.IsNullOrEmpty(targetBaseline.TeamGuid))
                            {
                                // This assignment changes the BaselineInfo object that the opened
                                // baseline holds, so the team GUID stays filled in on later reads
                                // of that object.
                                targetBaseline.TeamGuid = TeamGUID; // Hard Coded the team guid if tamguid contains empty   
                            }
                            // The JsonResult's Data is round-tripped through JSON into
                            // TfsProjectInfo to read SecondaryProjectGuid. Only this branch sets
                            // the GUID, so the other branches send an empty secondaryProjectGuid
                            // header.
                            targetTfsProjectGuidForMerge = JsonConvert.DeserializeObject<TfsProjectInfo>(JsonConvert.SerializeObject(uController.ConnectSecondaryProject(targetBaseline.ProjectUri, targetBaseline.ServerUrl, targetBaseline.RootFolder, targetBaseline.CollectionName, TfsServerURL, TeamGUID, targetBaseline.TeamName, targetBaseline.TeamGuid).Data)).SecondaryProjectGuid;
                        }    
                    }
                    // ## Merge on different TFS server
                    else
                    {
                        DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): Different Server");
                        // Here the target baseline's ProjectName is passed in the rootFolder
                        // position of ConnectToTfsProject. Its OperationResult is not read, so the
                        // merge request below is sent whatever the connection outcome.
                        targetTokenKey = GetTargetTfsToken(serverUrl);
                        ConnectToTfsProject(targetTokenKey, targetBaseline.ServerUrl, targetBaseline.ProjectUri,
                                 targetBaseline.ProjectName, targetBaseline.CollectionName,
                                 targetBaseline.TeamName, targetBaseline.TeamGuid);
                    }

                    //while decode the relative path of the baseline it will be same for the 
                    //base when encoding it
                    targetBaseline.RelServerPath = HttpUtility.HtmlDecode(targetBaseline.RelServerPath);
                    // The path is HTML-decoded and then URL-encoded so it can travel in a header.
                    // For example, a stored "a &amp; b" becomes "a & b" and then "a+%26+b".
                    string relPath = HttpUtility.UrlEncode(targetBaseline.RelServerPath);
                    String serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                    var proxy = string.Empty;
                    // The query carries the raw direction and fieldType integers, the user's
                    // time-zone offset and the isSource flag. isAllLinks and isAllAttachments are
                    // always sent as the literal False, so the method's own parameters for them
                    // only reach the log.
                    HttpWebRequest httpRequest =
                    (System.Net.HttpWebRequest)WebRequest.Create(new Uri(serviceAddress + "/Services/BaselineService.svc/tfsbaselines/merge?direction=" + direction.ToString() + "&fieldTypes=" + fieldType.ToString() + "&tzoffset=" + UserTimeZoneOffset.ToString() + "&isAllLinks=" + false.ToString() + "&isAllAttachments=" + false.ToString() + "&isSource=" + isSourceOfOpennedBaseline.ToString()));
                    // This is a GET with no body. Every input travels in the query string or the
                    // headers set below.
                    httpRequest.ContentLength = 0;
                    httpRequest.ContentType = @"application/json";
                    httpRequest.Method = "GET";
                    httpRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                    httpRequest.Timeout = 1200000; //time out = 20 minutes

                    // The header roles swap with the direction. When the copied baseline is the
                    // source, it goes in sourceBaseline with its own server token as tokenkey, and
                    // the opened baseline's file becomes the target with the session TokenKey. The
                    // else branch sends the reverse.
                    if (isSourceOfOpennedBaseline)
                    {
                        httpRequest.Headers.Add("tokenkey", targetTokenKey);
                        httpRequest.Headers.Add("targetokenkey", TokenKey);
                        httpRequest.Headers.Add("sourceBaseline", relPath);
                        httpRequest.Headers.Add("targetBaseline", HttpUtility.UrlEncode(OpennedBaseline.SourceControlFileItem.RelServerPath));
                    }
                    else
                    {
                        httpRequest.Headers.Add("tokenkey", TokenKey);
                        httpRequest.Headers.Add("targetokenkey", targetTokenKey);
                        httpRequest.Headers.Add("sourceBaseline", HttpUtility.UrlEncode(OpennedBaseline.SourceControlFileItem.RelServerPath));
                        httpRequest.Headers.Add("targetBaseline", relPath);
                    }
                    httpRequest.Headers.Add("secondaryProjectGuid", targetTfsProjectGuidForMerge);
                    // GetResponse throws a WebException for error statuses, and the catch below
                    // handles it. The StatusCode check turns any other non-200 success code into
                    // an HttpException as well.
                    using (HttpWebResponse response = httpRequest.GetResponse() as HttpWebResponse)
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpException((int)response.StatusCode, response.StatusDescription);
                        }
                        string desc = response.StatusDescription;
                        using (Stream stream = response.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(
                                stream, Encoding.UTF8);
                            // The whole body is read as UTF-8 text and parsed after the try block.
                            responseString = reader.ReadToEnd();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // ReportException receives the flag by ref. If it sets the flag to true, its
                // returned message replaces the default text; otherwise the default "Failed to
                // merge" message is kept.
                bool isFriendlyMessage = false;
                ex.Source = "Baseline";
                string message = ExceptionHelper.ReportException(ex, ref isFriendlyMessage);
                if (isFriendlyMessage)
                {
                    resultJson = new { result = "error", Message = message };
                }
                else
                {
                    // resultJson is still the default anonymous object here, so reading Message
                    // through dynamic yields the default text.
                    resultJson = new { result = "error", Message = resultJson.Message };
                }
                DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): resultJson = " + JsonConvert.SerializeObject(resultJson));
                // Returning early skips the response parsing below, which would have nothing to
                // parse.
                return Json(resultJson, JsonRequestBehavior.AllowGet);
            }

            if (!String.IsNullOrEmpty(responseString))
            {
                // The body is split on '-' with empty parts dropped. The first part minus its
                // leading quote becomes result, and the second minus its trailing quote becomes
                // Message. For example, "\"success-3 merged\"" gives result "success" and Message
                // "3 merged". A body "\"error-a-b\"" gives Message "a", because only the second
                // part is used.
                String[] tempResult = responseString.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (tempResult != null && tempResult.Length > 1)
                {
                    resultJson = new
                    {
                        result = tempResult[0
                ].TrimStart(new char[] { '"' }),
                        Message = tempResult[1].TrimEnd(new char[] { '"' })
                    };

                }
            }

            JsonResult response2 = Json(resultJson, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): resultJson = " + JsonConvert.SerializeObject(response2.Data));
            DebugLogger.LogDebug("BaselineController.MergeWorkItemsInBaselines(): End");
            return response2;
        }

        /// <summary>
        /// Returns HTML-encoded server URL, collection, project, team and label for either the
        /// source copied baseline or a target copy. For targets, indexNumber is one-based: 1 reads
        /// element 0. A value of 0 or less leaves every field as an empty string.
        /// </summary>
        public JsonResult GetBaselineHyperLink(string relServerPath, Int32 indexNumber, Boolean isSource)
        {
            DebugLogger.LogDebug("BaselineController.GetBaselineHyperLink() :: Start");
            String baselineLink = string.Empty;
            String baselineName = string.Empty;
            string collectionName = string.Empty;
            string projectName = string.Empty;
            string teamName = string.Empty;
            if (isSource)
            {
                baselineName = OpennedBaseline.SourceCopiedBaseline.BaselineLabel;
                baselineLink = OpennedBaseline.SourceCopiedBaseline.ServerUrl;
                collectionName = OpennedBaseline.SourceCopiedBaseline.CollectionName;
                projectName = OpennedBaseline.SourceCopiedBaseline.ProjectName;
                teamName = OpennedBaseline.SourceCopiedBaseline.TeamName;
            }
            else
            {
                BaselineInfoCollection collection = OpennedBaseline.TargetCopiedBaselines;
                if (indexNumber > 0)
                {
                    // The pre-decrement turns the one-based index into a zero-based position
                    // before the lookup.
                    BaselineInfo tempBaseline = collection[--indexNumber];
                    if (tempBaseline != null)
                    {
                        baselineName = tempBaseline.BaselineLabel;
                        baselineLink = tempBaseline.ServerUrl;
                        collectionName = tempBaseline.CollectionName;
                        projectName = tempBaseline.ProjectName;
                        teamName = tempBaseline.TeamName;
                    }
                }
            }

            // HTML encoding is applied to each value before JSON serialization, so the client
            // receives entity-encoded text.
            object data = new
            {
                BaselineServerUrl = HttpUtility.HtmlEncode(baselineLink),
                BaselineCollectionName = HttpUtility.HtmlEncode(collectionName),
                BaselineProjectName = HttpUtility.HtmlEncode(projectName),
                BaselineTeamName = HttpUtility.HtmlEncode(teamName),
                BaselineName = HttpUtility.HtmlEncode(baselineName)
            };
            JsonResult resultJson = Json(data, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("BaselineController.GetBaselineHyperLink() :: End");
            return resultJson;
        }

        public void SetSelectedTab()
        {
            // Stores the baseline tab constant in SelectedTab.
            SelectedTab = CONST_BASELINE_TAB_STRING;

        }


        /// <summary>
        /// Gets the openned baseline name collection. list of ids agains name etc
        /// </summary>
        /// <value>
        /// The openned baseline collection collection.
        /// </value>
        private Dictionary<String, Baseline> OpennedBaselineCollection
        {
            get
            {
                // The session slot holds one dictionary of opened baselines keyed by UI GUID. The
                // "as" cast yields null both when the slot is empty and when it holds another
                // type.
                Dictionary<String, Baseline> collection = Session[SESSION_OPENNED_BASELINE_COLLECTION] as Dictionary<String, Baseline>;
                if (collection != null)
                {
                    return collection;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_OPENNED_BASELINE_COLLECTION] = value;
            }
        }

        /// <summary>
        /// Gets the label for the openned baseline
        /// </summary>
        /// <value>
        /// The label for the openned baseline
        /// </value>
        private String OpennedBaselineLabel
        {
            get
            {
                object data = Session[SESSION_OPENNED_BASELINE_LABEL];
                if (data != null)
                {
                    return data.ToString();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_OPENNED_BASELINE_LABEL] = value;
            }
        }

        /// <summary>
        /// This property returns the baseline model to the view for the baseline information
        /// this is trggered as the first property when a view is loaded
        /// </summary>
        /// <value>
        /// The openned baseline label.
        /// </value>
        public Baseline OpennedBaseline
        {
            get
            {
                // The cookie value is read up front but only used in the last fallback. The lookup
                // order is the UI_GUID request header, then TempData["Guid"], then the cookie.
                string uiGuid = Request.Cookies.AllKeys.Contains(UI_GUID) ? Request.Cookies[UI_GUID].Value : string.Empty;
                if (OpennedBaselineCollection == null)
                {
                    // An empty dictionary is stored in session so that the lookups below and the
                    // setter always have one to work with.
                    OpennedBaselineCollection = new Dictionary<String, Baseline>();

                }


                // When the header is present but its GUID is not in the dictionary, null is
                // returned without trying TempData or the cookie. Likewise, a TempData GUID that
                // is set but not found skips the cookie.
                if (!string.IsNullOrEmpty(Request.Headers[UI_GUID]))
                {
                    // Detail page calls
                    if (OpennedBaselineCollection.ContainsKey(Request.Headers[UI_GUID]))
                    {
                        return OpennedBaselineCollection[Request.Headers[UI_GUID]];
                    }
                }

                else
                {
                    // Resultect case
                    if (TempData["Guid"] != null)
                    {
                        // Reading TempData through its indexer marks the entry for removal at the
                        // end of the request, as usual in MVC.
                        if (OpennedBaselineCollection.ContainsKey(TempData["Guid"].ToString()))
                        {
                            return OpennedBaselineCollection[TempData["Guid"].ToString()];
                        }
                    }
                    // All other case
                    else if (uiGuid != string.Empty && OpennedBaselineCollection.ContainsKey(uiGuid))
                    {
                        return OpennedBaselineCollection[uiGuid];
                    }
                }
                
                return null;
            }
            set
            {
                //triggers from action method
                string uiGuid = GetCurrentUiGuid(true);
                if (OpennedBaselineCollection == null)
                {
                    OpennedBaselineCollection = new Dictionary<String, Baseline>();
                }
                // Each access to OpennedBaselineCollection reads the session again, but the same
                // dictionary object is changed in place, so no write-back is needed.
                if (OpennedBaselineCollection.ContainsKey(uiGuid))
                {
                    OpennedBaselineCollection[uiGuid] = value;
                }
                else
                {
                    OpennedBaselineCollection.Add(uiGuid, value);
                }
            }
        }


        public JsonResult GetBaselineInfo()
        {
            Models.Baseline baseline = null;
            // The property lookup runs twice here, once for the null check and once for the
            // assignment. A missing baseline is serialized as JSON null.
            if (OpennedBaseline != null)
            {
                baseline = OpennedBaseline;
            }
            return Json(baseline, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// A depth-first search over the folder tree for the first ScFolderItem whose id equals the
        /// given id. It returns that folder's Children, creating an empty collection if none
        /// exists, so the caller can add to it. Items that are not folders are skipped. The result
        /// is null when nothing matches or the input is null.
        /// </summary>
        public ScItemCollection FindFolderWithId(ScItemCollection scItemsCollection, String id)
        {
            DebugLogger.LogDebug("BaselineController.FindFolderWithId() :: Start");
            ScItemCollection collection = null;
            if (scItemsCollection != null)
            {
                for (int index = 0; index < scItemsCollection.Count; index++)
                {
                    ScFolderItem folderItem = scItemsCollection[index] as ScFolderItem;
                    if (folderItem != null)
                    {
                        if (folderItem.id == id)
                        {
                            if (folderItem.Children == null)
                            {
                                folderItem.Children = new ScItemCollection();
                            }
                            collection = folderItem.Children;
                            break;
                        }
                        else
                        {
                            // The recursion stops at the first subtree that yields a collection.
                            // For a tree A{B{C}}, searching for C's id returns C's children
                            // without visiting A's later siblings.
                            collection = FindFolderWithId(folderItem.Children, id);
                            if (collection != null)
                            {
                                break;
                            }
                        }
                    }

                }
            }
            DebugLogger.LogDebug("BaselineController.FindFolderWithId() :: End");
            return collection;
        }



        /// <summary>
        /// Adds an item to the baseline tree kept behind BaselineInfoCollection. "/" means the root
        /// list. Any other parentPath is matched against folder ids through FindFolderWithId, not
        /// against paths. When the root collection or the parent folder is missing, the item is
        /// dropped without an error.
        /// </summary>
        public void AddScitemInSession(ScItem scItem, String parentPath)
        {
            DebugLogger.LogDebug("BaselineController.AddScitemInSession() :: Start");
            if (scItem != null)
            {
                ScItemCollection collection = this.BaselineInfoCollection;
                if (parentPath == "/")
                {
                    if (collection != null)
                    {
                        collection.Add(scItem);
                        // The whole root collection is written back through the property setter,
                        // which hands it to SetAllBaselinesCollection.
                        this.BaselineInfoCollection = collection;
                    }
                }
                else
                {
                    ScItemCollection innerCollection = this.FindFolderWithId(collection, parentPath);
                    if (innerCollection != null)
                    {
                        innerCollection.Add(scItem);
                        // The inner collection was changed in place inside the tree, so writing
                        // back the root collection also carries the new child.
                        this.BaselineInfoCollection = collection;
                    }
                }
            }
            DebugLogger.LogDebug("BaselineController.AddScitemInSession() :: End");
        }

        public JsonResult GetOpenedBaselineInfo()
        {
            DebugLogger.LogDebug("BaselineController.GetOpenedBaselineInfo(): Start");


            DebugLogger.LogDebug("BaselineController.GetOpenedBaselineInfo(): End");
            // Returns the same lookup as GetBaselineInfo; null is serialized when no baseline is
            // open for the current GUID.
            return Json(OpennedBaseline, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Get the status of the compare function
        /// Used by the client side for polling
        /// </summary>
        /// <param name="fbl"></param>
        /// <param name="sbl"></param>
        /// <returns></returns>
        public JsonResult GetCompareBaselineStatus(String fbl, String sbl)
        {
            // The result is the text "True" or "False" even though the variable is named pageSize.
            // "False" means the comparison is not finished or has no cached result yet. An
            // exception yields the lowercase "false".
            DebugLogger.LogDebug("BaselineController.GetCompareBaselineStatus(): Start");
            String pageSize = String.Empty;
            try
            {
                //bamboo build is falling because of applying encoding twice
                fbl = HttpUtility.UrlDecode(fbl);
                sbl = HttpUtility.UrlDecode(sbl);
                fbl = HttpUtility.UrlEncode(fbl);
                sbl = HttpUtility.UrlEncode(sbl);
            
                string compareKey = TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY;
                // A job id is stored under the token plus the job pool key. With no job,
                // completion depends on whether the cached comparison result key exists. With a
                // job, only the Succeeded state gives "True".
                string jobId = RedisHelper.LoadFromCache(TokenKey + CURRENT_BASELINE_COMPARE_JOB_POOL_KEY);

                //deciding operation on the bases of the job state
                //not running if the job is null
                if(string.IsNullOrEmpty(jobId))
                {
                    //the baselinecompare collecton exist with the fbl only when comparing the baselines with the current workitemResultSet
                    //there is not source baseline involved
                    if (string.IsNullOrEmpty(sbl))
                    {
                        // A single-baseline comparison is keyed by fbl alone. A two-baseline
                        // comparison, below, uses fbl followed by sbl in the key.
                        pageSize = RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl).ToString();
                    }
                    else
                    {
                        //the baselinecompare collecton exist with the both the baselines fbl and sbl beacuwe its mand.
                        //when we are comparing two baselines
                        pageSize = RedisHelper.KeyExist(TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl).ToString();
                    }
                }
                else if (JobManager.GetJobState(jobId) == JobStates.Succeeded)
                {  //success
                    //operation completed
                    pageSize = true.ToString();
                }
                else
                    pageSize = false.ToString();

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("BaselineController.GetCompareBaselineStatus(): End");
                pageSize = "false";
            }
            DebugLogger.LogDebug("BaselineController.GetCompareBaselineStatus(): End");
            return Json(pageSize, JsonRequestBehavior.AllowGet);
        }
        public JsonResult GetCompareBaselineNochangeCount(String fbl, String sbl)
        {
            // Returns a two-element string array: the number of items in the cached comparison
            // result, and the number whose status is Change. Any exception yields {"0","0"}.
            DebugLogger.LogDebug("BaselineController.GetCompareBaselineNochangeCount(): Start");
            //the args could be null or not
            string[] nonChangeAndAddedCount;
            BaselineWorkItemComparisonResultCollection items = null;
            try
            {
                //bamboo build is falling because of applying encoding twice
                fbl = HttpUtility.UrlDecode(fbl);
                sbl = HttpUtility.UrlDecode(sbl);
                fbl = HttpUtility.UrlEncode(fbl);
                sbl = HttpUtility.UrlEncode(sbl);
                // The page size comes from Redis. Convert.ToInt32 turns a null string into 0.
                int pageSize = Convert.ToInt32(RedisHelper.LoadFromCache(TokenKey + BASELINE_COMPARE_PAGE_SIZE));//it should be fetched from redis cache
                String noChangeCount;
                String addedCount;
                //the baselinecompare collecton exist with the fbl only when comparing the baselines with the current workitemResultSet
                //there is not source baseline involved
                if (string.IsNullOrEmpty(sbl))
                {
                    String collectionKey = TokenKey + BASELINE_COMPARE_PAGE_ID + fbl;
                    if (RedisHelper.KeyExist(collectionKey))
                    {
                        // When the combined result key exists it is used directly.
                        items = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(collectionKey));
                    }
                    else
                    {
                        // Otherwise the first page is loaded from a key built with the literal
                        // "BaselineComparePageId:" prefix and a trailing "1". That page, the page
                        // size and the token go to UpdateCompleteBaselineCompareCollection, whose
                        // result replaces items.
                        items = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(TokenKey + "BaselineComparePageId:" + fbl + "1"));
                        items = UpdateCompleteBaselineCompareCollection(fbl, pageSize, items, TokenKey);
                    }
                }
                //the baselinecompare collecton exist with the both the baselines fbl and sbl beacuwe its mand.
                //when we are comparing two baselines
                else
                {
                    String collectionKey = TokenKey + BASELINE_COMPARE_PAGE_ID + fbl + sbl;
                    if (RedisHelper.KeyExist(collectionKey))
                    {
                        items = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(collectionKey));
                    }
                    else
                    {
                        // This is the same first-page fallback for two baselines, with sbl added
                        // to both the key and the call.
                        items = JsonConvert.DeserializeObject<BaselineWorkItemComparisonResultCollection>(RedisHelper.LoadFromCache(TokenKey+ "BaselineComparePageId:"+ fbl + sbl+"1"));
                        items = UpdateCompleteBaselineCompareCollection(fbl,sbl, pageSize, items, TokenKey);
                        
                    }
                }
                // This is the total count of every item in the collection, whatever its status. If
                // items is null, the property access throws and the catch returns zeros.
                noChangeCount =items.Count.ToString();

                //getting added count
                addedCount = items.Count(x => x.BaselineWorkItemComparisonStatus == WorkItemComparisonResultEnum.Change).ToString();
                //result array
                //fbl baselinecount 
                //sbl  added wic item count
                nonChangeAndAddedCount = new string[] { noChangeCount, addedCount };
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("BaselineController.GetCompareBaselineNochangeCount(): End");
                nonChangeAndAddedCount = new string[] { "0", "0" };
            }
            DebugLogger.LogDebug("BaselineController.GetCompareBaselineNochangeCount(): End");
            return Json(nonChangeAndAddedCount, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// To store the name of the compared baselines
        /// </summary>
        /// <value>
        /// Stores the names as a String[] and either a blank string or not. If it doesn't contains one of the two then the operation is between
        /// the baseline and the current requirments in th tfs
        /// </value>
        private String[] ComparedBaselineLabel
        {
            get
            {
                // The "as" cast returns null for an empty slot or one holding another type.
                String[] data = Session[SESSION_COMPARED_BASELINE] as String[];
                if (data != null)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_COMPARED_BASELINE] = value;
            }
        }
        /// <summary>
        /// To store the compared baseline type
        /// </summary>
        /// <value>
        /// It will be a single baseline comparison or double baseline comparison type string either
        /// Single Baseline or Two Baseline Comprison
        /// </value>
        private String ComparedBaselineType
        {
            get
            {
                // Same pattern as above; a stored non-string value reads as null.
                String data = Session[SESSION_COMPARED_BASELINE_TYPE] as String;
                if (data != null)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_COMPARED_BASELINE_TYPE] = value;
            }
        }


        /// <summary>
        /// Gets/Sets Comapred Workitems
        /// </summary>
        private String ComparedWorkItems
        {
            get
            {
                // Any stored object is returned through ToString, not cast.
                object data = Session[SESSION_COMPARED_WORKITEMS];
                if (data != null)
                {
                    return data.ToString();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_COMPARED_WORKITEMS] = value;
            }
        }


        public Dictionary<String, Dictionary<String, ScItemCollection>> AllBaselines
        {
            get
            {
                // Both the type test and the cast must pass; an empty slot or one of another type
                // gives null.
                object data = Session[SESSION_ALL_BASELINES];
                if (data != null && data is Dictionary<String, Dictionary<String, ScItemCollection>>)
                {
                    return data as Dictionary<String, Dictionary<String, ScItemCollection>>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_ALL_BASELINES] = value;
            }
        }




        private String ViewTypeState
        {
            get
            {
                // The first read of an empty slot stores "View Detail" in session, so later reads
                // return the stored value.
                object data = Session[SESSION_VIEW_TYPE_STATE];
                if (data != null)
                {
                    return data.ToString();

                }
                else
                {
                    //setting the intial state of widget opening
                    String viewState = "View Detail";
                    this.ViewTypeState = viewState;
                    return viewState;
                }
            }
            set
            {
                //triggers from action method
                Session[SESSION_VIEW_TYPE_STATE] = value;
            }
        }
        private String CopyBaselineName
        {
            get
            {
                // As with ViewTypeState, "Default Name" is seeded into session on the first read
                // of an empty slot.
                object data = Session[SESSION_COPY_BASELINE_NAME];
                if (data != null)
                {
                    return data.ToString();
                }
                else
                {
                    //setting the intial state of widget opening
                    String copyBaselineName = "Default Name";
                    this.CopyBaselineName = copyBaselineName;
                    return copyBaselineName;
                }

            }
            set
            {
                //setting from action methods
                Session[SESSION_COPY_BASELINE_NAME] = value;
            }
        }

        private Int32 ComparisionCallCounter
        {
            get
            {
                // -1 marks an empty slot. Convert.ToInt32 accepts the boxed int that the setter
                // stores.
                object data = Session[SESSION_COMPARISION_CALLS_COUNTER];
                if (data != null)
                {
                    return Convert.ToInt32(data);
                }
                else
                {
                    return -1;
                }

            }
            set
            {
                //setting from action methods
                Session[SESSION_COMPARISION_CALLS_COUNTER] = value;
            }
        }


        /// <summary>
        /// Gets or sets the ower write folder information.
        /// </summary>
        /// <value>
        /// The ower write folder information.
        /// </value>
        public ScItemCollection BaselineInfoCollection
        {
            // Every read calls GetAllBaselinesCollection again, so callers that change the tree
            // keep their own reference and assign it back, as AddScitemInSession does.
            get
            {
                return GetAllBaselinesCollection();
            }
            set
            {
                SetAllBaselinesCollection(value);
            }
        }


        #region Differencereport Export


        /// <summary>
        /// Keeps one output string per job GUID in the session dictionary and ignores empty GUIDs
        /// or outputs. The first call creates and stores the dictionary; later calls change it in
        /// place. Dictionary.Add throws ArgumentException if the same GUID is stored twice.
        /// </summary>
        private void SetDifferenceReportFileOutPut(String jobGuid, String output)
        {
            if (!string.IsNullOrEmpty(jobGuid) && !string.IsNullOrEmpty(output))
            {
                if (DifferenceReportFileOutPut == null)
                {
                    Dictionary<String, String> dic = new Dictionary<string, string>();
                    dic.Add(jobGuid, output);
                    DifferenceReportFileOutPut = dic;
                }
                else
                {
                    DifferenceReportFileOutPut.Add(jobGuid, output);
                }
            }
        }

        /// <summary>
        /// A read-once lookup: the output is returned and its entry removed, so a second call with
        /// the same GUID finds nothing. A GUID missing from an existing dictionary makes the
        /// indexer throw KeyNotFoundException. An empty GUID or a missing dictionary returns an
        /// empty string.
        /// </summary>
        private String GetDifferenceReportFileOutPut(String jobGuid)
        {
            String output = string.Empty;
            if (!string.IsNullOrEmpty(jobGuid) && DifferenceReportFileOutPut != null)
            {
                output = DifferenceReportFileOutPut[jobGuid];
                DifferenceReportFileOutPut.Remove(jobGuid);
            }
            return output;
        }


        public Dictionary<String, String> DifferenceReportFileOutPut
        {
            get
            {
                // Returns null unless the slot holds a Dictionary<String, String>.
                object data = Session[SESSION_DIFFENCE_REPORT_OUTPUT];
                if (data != null && data is Dictionary<String, String>)
                {
                    return data as Dictionary<String, String>;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_DIFFENCE_REPORT_OUTPUT] = value;
            }
        }
        #endregion



        /// <summary>
        /// Gets/Sets found work items
        /// </summary>
        public WorkItemInfoCollection FoundWorkitemInfoCollection
        {
            get
            {

                // This is a direct cast, not "as": null passes through, but a slot holding another
                // type throws InvalidCastException. Both branches below return the same value.
                WorkItemInfoCollection col = (WorkItemInfoCollection)Session[SESSION_FOUND_WORKITEM_INFO_COLLECTION];
                if (col == null)
                {
                    return null;
                }
                else
                {
                    return col;
                }
            }
            set
            {
                Session[SESSION_FOUND_WORKITEM_INFO_COLLECTION] = value;
            }
        }

        private String RelativeServerPath
        {
            get
            {
                // Any stored object is returned as its ToString text, and an empty slot gives
                // null.
                object data = Session[SESSION_RELATIVE_SERVER_PATH];
                if (data != null)
                {
                    return data.ToString();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                Session[SESSION_RELATIVE_SERVER_PATH] = value;
            }
        }

        /// <summary>
        /// Posts connection details to the authenticator's Connect endpoint and wraps the
        /// deserialized TfsProjectInfo in a Success result. An empty token returns the initial
        /// Failed result. An empty serverUrl, projectUri or rootFolder skips the request but still
        /// returns Success, carrying a null info.
        /// </summary>
        private OperationResult ConnectToTfsProject(String tokenKey, String serverUrl, String projectUri, String rootFolder, String collectionName, String teamName, String teamGuid, String defaultTeamGuid = "")
        {

            DebugLogger.LogDebug("BaselineController.ConnectToTfsProject(): Start");
            // The token is never logged; only "***" appears when one is present.
            DebugLogger.LogInfo("##TokenKey(" + (string.IsNullOrEmpty(tokenKey) ? string.Empty : "***") + ")");
            OperationResult response = new OperationResult(OperationStatusTypes.Failed, "Cannot navigate to given project.");
            TfsProjectInfo info = null;
            if (!string.IsNullOrEmpty(tokenKey))
            {
                try
                {
                    if (!string.IsNullOrEmpty(serverUrl) && !string.IsNullOrEmpty(projectUri) && !string.IsNullOrEmpty(rootFolder))
                    {
                        var proxy = string.Empty;
                        // When the configuration state lacks Collection, the collection name is
                        // appended to the server URL. For example, "S" and "C" become "S/C".
                        if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                        {
                            //in case of project
                            serverUrl = serverUrl + "/" + collectionName;
                        }

                        // Every parameter travels in headers. The server, root folder and
                        // collection are URL-encoded, while projectUri and teamGuid are sent as
                        // they are, with teamGuid under both connectedteamfolder and
                        // connectedteamguid.
                        HttpWebRequest httpRequest = (System.Net.HttpWebRequest)WebRequest.Create(new Uri(GetServiceURL(Service.Authenticator) + "/Connect"));
                        httpRequest.ContentLength = 0;
                        httpRequest.ContentType = @"application/json";
                        httpRequest.Method = "POST";
                        httpRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                        httpRequest.Headers.Add("tokenkey", tokenKey);
                        httpRequest.Headers.Add("SetServerUri", HttpUtility.UrlEncode(serverUrl));
                        httpRequest.Headers.Add("SetProjectUri", projectUri);
                        httpRequest.Headers.Add("ScRootFolder", HttpUtility.UrlEncode(rootFolder));
                        httpRequest.Headers.Add("connectedteamfolder", teamGuid);
                        httpRequest.Headers.Add("connectedteamguid", teamGuid);
                        httpRequest.Headers.Add("SetCollectionName", HttpUtility.UrlEncode(collectionName));

                        using (HttpWebResponse response2 = (HttpWebResponse)httpRequest.GetResponse())
                        {
                            if (response2.StatusCode != HttpStatusCode.OK)
                            {
                                throw new HttpException((int)response2.StatusCode, response2.StatusDescription);
                            }
                            string desc = response2.StatusDescription;
                            using (Stream stream = response2.GetResponseStream())
                            {
                                StreamReader reader = new StreamReader(
                                    stream, Encoding.UTF8);
                                // The response body is deserialized through CommonUtility into the
                                // project info returned on success.
                                info = CommonUtility.Deserialize<TfsProjectInfo>(reader.ReadToEnd());
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    DebugLogger.LogDebug("UserController.ConnectToTfsProject(): End");
                    // The flag starts as true here, unlike in the merge method. Both branches
                    // return Failed with the reported message.
                    bool isFriendlyMessage = true;
                    string message = ExceptionHelper.ReportException(ex, ref isFriendlyMessage);
                    if (isFriendlyMessage)
                    {
                        response = new OperationResult(OperationStatusTypes.Failed, message);
                    }
                    else
                    {
                        response = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.DefaultERROR) { Message = message };
                    }
                    return response;
                }
                DebugLogger.LogDebug("UserController.ConnectToTfsProject(): End");
                // The Success result carries the project info read from the response, or null when
                // no request was sent.
                response = new OperationResult(OperationStatusTypes.Success, info);
                return response;
            }
            DebugLogger.LogDebug("UserController.ConnectToTfsProject(): End");
            return response;
        }
    }
}
