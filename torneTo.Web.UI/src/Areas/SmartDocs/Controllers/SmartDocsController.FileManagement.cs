/*
 * Part of the SmartDocs controller that handles file and folder management. It turns template item
 * trees into lists of work item types, filters template items against the project's work item
 * types, and posts template update or rename requests to the backend SmartDocs service, turning
 * the returned status codes into JSON results. Two session-backed properties hold the opened-file
 * templates and the folder-and-file tree. Most Before/After lifecycle hooks just return Success.
 * The After hooks for create, edit, check-in, discard and new folder patch the cached tree in
 * place, and BeforePopulateFolderExplorer reloads that tree from a background job's Redis cache
 * when the session has none or a refresh is flagged.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController : BaseController, IFileManagement, ISearchableComponent, IWIManagment,
                                        ICountableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, ISaveAsTemplateComponent, 
                                        IVersionable, ICopyable, IRollbackable
    {

        /// <summary>
        /// Maps a source-control item onto a SearchItem for search results. The component name
        /// becomes the subtitle, and ImageUrl receives a whole inline CSS style string (background
        /// image plus sizing and layout) rather than a bare URL.
        /// </summary>
        private SearchItem GetSearchItem(ScItem SmartDocsScItem, string searchableComponemtName)
        {
            var searchItem = new SearchItem
            {
                ItemUrl = SmartDocsScItem.RelServerPath,
                SubTitle = searchableComponemtName,
                Title = SmartDocsScItem.Name,
                Id = SmartDocsScItem.id,
                ImageUrl = "background-image: url('../../Content/Icons/smartdocs.ico');" +
                            "display: inline-block; width: 100%; height: 100%; overflow: hidden; vertical - align: middle; text - decoration: none;",
                ParentUrl = SmartDocsScItem.ParentFolderPath
            };
            return searchItem;
        }
        /// <summary>
        /// Builds the work item type choices offered for a template, using label when it is
        /// non-empty and falling back to wiType otherwise. With wiType given, it walks the items
        /// until the first exact match. Non-matching items before that match are searched
        /// recursively through their links, and those results are appended. For example, with items
        /// [A(links:[B(links:[C])])] and wiType "B", A does not match, so the recursion into
        /// A.links finds B and adds C (and B too if B.isRecursive). Nothing removes repeated
        /// entries. A null or empty list falls back to every project work item type.
        /// </summary>
        private List<SmartDocsWITypeModel> GetWorkItemTypes(List<SmartDocsTemplateItem> docsTemplateItems, string wiType)
        {
            DebugLogger.LogDebug("SmartDocsController.GetWorkItemTypes() : Start");
            List<SmartDocsWITypeModel> docsWiTypeModelList = new List<SmartDocsWITypeModel>();
            if (!string.IsNullOrEmpty(wiType))
            {
                if (docsTemplateItems != null && docsTemplateItems.Count > 0)
                {
                    foreach (SmartDocsTemplateItem item in docsTemplateItems)
                    {
                        // string.Compare with CurrentCulture is case-sensitive, so "Bug" does not
                        // match "bug" here, unlike the case-folded check in ValidateWITypes.
                        if (string.Compare(item.wiType, wiType, System.StringComparison.CurrentCulture) == 0)
                        {
                            // isRecursive decides whether the matched type itself is offered. Its
                            // links are offered either way.
                            if (item.isRecursive)
                            {
                                if (!string.IsNullOrEmpty(item.label))
                                {
                                    docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = item.label, TypeGuid = item.wiTypeGuid });
                                }
                                else
                                {
                                    docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = item.wiType, TypeGuid = item.wiTypeGuid });
                                }
                            }
                            // Only the direct links of the matched item are added. Their own
                            // nested links are not walked.
                            if (item.links != null && item.links.Count > 0)
                            {
                                foreach (SmartDocsTemplateItem linkItem in item.links)
                                {
                                    if (!string.IsNullOrEmpty(linkItem.label))
                                    {
                                        docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = linkItem.label, TypeGuid = linkItem.wiTypeGuid });
                                    }
                                    else
                                    {
                                        docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = linkItem.wiType, TypeGuid = linkItem.wiTypeGuid });
                                    }
                                }
                            }
                            // Stops at the first matching item, so later siblings with the same
                            // wiType are never examined.
                            break;
                        }
                        else
                        {
                            // The Count > 0 guard matters: recursing with an empty list would take
                            // the basic-template branch and add every project type.
                            if (item.links != null && item.links.Count > 0)
                            {
                                // Recursion uses the same wiType, so a match at any depth
                                // contributes that item and its direct links.
                                List<SmartDocsWITypeModel> linkWiTypeModelList = GetWorkItemTypes(item.links, wiType);
                                docsWiTypeModelList.AddRange(linkWiTypeModelList);
                            }
                        }
                    }
                }
                else
                {
                    // Basic Template Handling Start
                    List<string> workItemTypeList = TfsProjectInfo.WorkItemTypes.ToList();
                    // Sorted with the default string comparer so the basic-template choices appear
                    // alphabetically.
                    workItemTypeList.Sort();
                    foreach (string witType in workItemTypeList)
                    {
                        // Every basic-template entry carries the same dummy guid constant, marking
                        // it as not coming from a template item.
                        docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = witType, TypeGuid = CONST_DUMMY_GUID_BASIC_TEMPLATE_TYPE });
                    }
                    // Basic Template Handling End
                }
            }
            else
            {
                // Without a wiType filter, only the top-level items are listed, with no recursion
                // into links and no isRecursive check.
                if (docsTemplateItems != null && docsTemplateItems.Count > 0)
                {
                    foreach (SmartDocsTemplateItem item in docsTemplateItems)
                    {
                        if (!string.IsNullOrEmpty(item.label))
                        {
                            docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = item.label, TypeGuid = item.wiTypeGuid });
                        }
                        else
                        {
                            docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = item.wiType, TypeGuid = item.wiTypeGuid });
                        }
                    }
                }
                else
                {
                    // Basic Template Handling Start
                    List<string> workItemTypeList = TfsProjectInfo.WorkItemTypes.ToList();
                    // Same basic-template fallback as above, used when there is no template item
                    // list.
                    workItemTypeList.Sort();
                    foreach (string witType in workItemTypeList)
                    {
                        docsWiTypeModelList.Add(new SmartDocsWITypeModel { TypeText = witType, TypeGuid = CONST_DUMMY_GUID_BASIC_TEMPLATE_TYPE });
                    }
                    // Basic Template Handling End
                }
            }
            DebugLogger.LogDebug("SmartDocsController.GetWorkItemTypes() : End");
            return docsWiTypeModelList;
        }

        /// <summary>
        /// Keeps, in their original order, the top-level template items whose wiType matches a
        /// visible or hidden project work item type, ignoring case. Nested links are not checked.
        /// The list and each item's wiType must be non-null, because both are dereferenced without
        /// a guard.
        /// </summary>
        private List<SmartDocsTemplateItem> ValidateWITypes(List<SmartDocsTemplateItem> list)
        {
            DebugLogger.LogDebug("SmartDocsController.ValidateWITypes() : Start");
            List<SmartDocsTemplateItem> validTemplateItems = new List<SmartDocsTemplateItem>();
            foreach (SmartDocsTemplateItem item in list)
            {
                // Both sides are lower-cased before Equals, so the comparison ignores case. The
                // project type lists are copied with ToList for each item checked.
                if (TfsProjectInfo.WorkItemTypes.ToList().Exists(b => b.ToLower().Equals(item.wiType.ToLower(), System.StringComparison.CurrentCulture)) || TfsProjectInfo.HiddenWorkItemTypes.ToList().Exists(b => b.ToLower().Equals(item.wiType.ToLower(), System.StringComparison.CurrentCulture)))
                {
                    validTemplateItems.Add(item);
                }
            }
            DebugLogger.LogDebug("SmartDocsController.ValidateWITypes() : End");
            return validTemplateItems;
        }
        /// <summary>
        /// Posts filePath as the JSON body to the SmartDocs updateTemplate endpoint, with the
        /// tokenkey header and a ten-minute timeout, blocking on the result. isSuccess is true only
        /// when the service answers BuildTemplateUpdated. Any other status code on a success
        /// response gives isSuccess false with an empty message. Error responses and exceptions
        /// also produce a { message, isSuccess } object, so callers always get data.
        /// </summary>
        private JsonResult UpdateTemplateFromService(string filePath)
        {
            DebugLogger.LogDebug("SmartDocsController.UpdateTemplateFromService: Start");
            WAStatusCode returnWaStatusCode = WAStatusCode.OperationFailure;
            JsonResult jsonResult = new JsonResult();
            bool isSuccess = false;
            string message = string.Empty;


            // string.Format with no arguments returns the literal unchanged.
            string relativeUri = string.Format("/smartdoc/updateTemplate");
            // serviceUri is absolute, so the BaseAddress assigned below does not change where the
            // request goes.
            string serviceUri = $"{mServiceAddress}{SERVICE_SMARTDOCS}{relativeUri}";
            try
            {
                //Call Restful API and get Exceptions if any and display it to the User
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(mServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes, which allows for long-running template updates on the service
                    // side.
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    // .Result blocks the request thread. Transport failures surface wrapped in an
                    // AggregateException, handled by the first catch.
                    var response = httpClient.PostAsJsonAsync(serviceUri, filePath).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The success body is read as a WAStatusCode value, not as a message
                        // object.
                        returnWaStatusCode = response.Content.ReadAsAsync<WAStatusCode>().Result;
                        if (returnWaStatusCode == WAStatusCode.BuildTemplateUpdated)
                        {
                            message = UIUtility.GetSuccessMessage(returnWaStatusCode);
                            isSuccess = true;
                        }
                        jsonResult = Json(new { message, isSuccess }, JsonRequestBehavior.AllowGet);
                        DebugLogger.LogDebug("SmartDocsController.updateTemplate: End");
                    }
                    else
                    {
                        // The error body is stored in the shared mLastExceptionOccured field, so
                        // it stays available to other controller code after this call.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        isSuccess = false;
                        // With no readable details, EnsureSuccessStatusCode throws an
                        // HttpRequestException. That skips the two lines below, and the general
                        // catch returns the exception's message.
                        if (mLastExceptionOccured == null)
                            response.EnsureSuccessStatusCode();
                        else
                        {
                            // The service's numeric Status is cast to WAStatusCode so
                            // ExceptionHelper can map it to a user-facing message.
                            returnWaStatusCode = (WAStatusCode)mLastExceptionOccured.Status;
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        message = ExceptionHelper.ReportException(returnWaStatusCode);
                        jsonResult = Json(new { message, isSuccess }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (AggregateException ex)
            {
                // The inner exception is logged when present, but the JSON message is the
                // AggregateException's own message.
                DebugLogger.LogError(ex.InnerException ?? ex);
                jsonResult = Json(new { message = ex.Message, isSuccess = false }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                jsonResult = Json(new { message = ex.Message, isSuccess = false }, JsonRequestBehavior.AllowGet);
            }
            DebugLogger.LogDebug("SmartDocsController.UpdateTemplateFromService: End");
            return jsonResult;
        }

        /// <summary>
        /// Asks the backend to rename or change the templates at serverPaths, optionally sending
        /// new content. isSuccess is true only for TemplateNameChanged. On an error response that
        /// carries details, nothing is assigned to the result, so callers get an empty JsonResult with no
        /// data instead of a { message, isSuccess } object. An exception gives its message with isSuccess false.
        /// </summary>
        private JsonResult ChangeTemplateFromService(List<string> serverPaths, string fileContent)
        {
            // Sends the same kind of blocking POST as UpdateTemplateFromService, to the
            // ChangeTemplate endpoint, with a ChangeTemplateInfo body instead of a bare path.
            DebugLogger.LogDebug("SmartDocsController.GetTemplatesInfoFromService: Start");
            JsonResult jsonResult = new JsonResult();
            bool isSuccess = false;

            string message = string.Empty;

            ChangeTemplateInfo changeTemplateInfo = new ChangeTemplateInfo();
            // FileData is set only for non-empty content. Otherwise it keeps ChangeTemplateInfo's
            // default, so a pure rename sends paths alone.
            if (!string.IsNullOrEmpty(fileContent))
            {
                changeTemplateInfo.FileData = fileContent;
            }
            changeTemplateInfo.RelServerPaths = serverPaths;

            string relativeUri = string.Format("/smartdoc/ChangeTemplate");
            string serviceUri = $"{mServiceAddress}{SERVICE_SMARTDOCS}{relativeUri}";
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(mServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    // The whole ChangeTemplateInfo object, holding the paths and optional content,
                    // is serialized as the JSON body.
                    var response = httpClient.PostAsJsonAsync(serviceUri, changeTemplateInfo).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        WAStatusCode returnWaStatusCode = response.Content.ReadAsAsync<WAStatusCode>().Result;
                        if (returnWaStatusCode == WAStatusCode.TemplateNameChanged)
                        {
                            message = UIUtility.GetSuccessMessage(returnWaStatusCode);
                            isSuccess = true;
                        }
                        jsonResult = Json(new { message, isSuccess }, JsonRequestBehavior.AllowGet);
                        DebugLogger.LogDebug("SmartDocsController.updateTemplate: End");
                    }
                    else
                    {
                        // The details go into the shared mLastExceptionOccured field. Unlike
                        // UpdateTemplateFromService, this branch does not assign jsonResult.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        // A missing error body makes EnsureSuccessStatusCode throw, which the
                        // general catch turns into a message with isSuccess false.
                        if (mLastExceptionOccured == null)
                            response.EnsureSuccessStatusCode();
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                jsonResult = Json(new { message = ex.Message, isSuccess = false }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                jsonResult = Json(new { message = ex.Message, isSuccess = false }, JsonRequestBehavior.AllowGet);
            }
            DebugLogger.LogDebug("SmartDocsController.GetTemplatesInfoFromService: End");
            return jsonResult;
        }

        /// <summary>
        /// Session-backed dictionary of SmartDocsTemplate objects with string keys. The getter
        /// returns null when the session slot is empty or holds a different type, so callers must
        /// handle null. Assigning null clears the slot.
        /// </summary>
        private Dictionary<string, SmartDocsTemplate> SmartDocsTemplate
        {
            get
            {
                object templateData = Session[SESSION_SMARTDOCS_OPENED_FILE_TEMPLATE_SESSION];
                // The type test alone already excludes null, so the result of the as cast below
                // cannot be null.
                if (templateData != null && templateData is Dictionary<string, SmartDocsTemplate>)
                {
                    return templateData as Dictionary<string, SmartDocsTemplate>;
                }
                return null;
            }
            set { Session[SESSION_SMARTDOCS_OPENED_FILE_TEMPLATE_SESSION] = value; }
        }
        /// <summary>
        /// Session-backed folder-and-file tree. Every get and set goes through the shared
        /// folder/file session helpers with this controller's own key, so each read of this
        /// property is a separate helper call.
        /// </summary>
        public ScItemCollection SmartDocsFolderAndFileCollection
        {
            get
            {
                return GetFoldersAndFilesCollectionFromSession(SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION);
            }
            set
            {
                SetFoldersAndFilesCollectionInSession(value, SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION);
            }
        }

        #region IFileManagement

        /// <summary>
        /// A no-op hook that always reports Success without checking fileName, fileType or
        /// parentPath.
        /// </summary>
        public OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeCreateFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Inserts the newly created item under parentPath in the cached tree, so the explorer
        /// shows it without a reload. When no tree is cached, nothing is changed. Success is
        /// returned either way.
        /// </summary>
        public OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCreateFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (SmartDocsFolderAndFileCollection != null)
            {
                SmartDocsFolderAndFileCollection.AddScItemToParent(scFileItem, parentPath);
            }
            DebugLogger.LogDebug("SmartDocsController.AfterCreateFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeGetFile()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeGetFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeGetFile() :: End");
            return operationResult;
        }

        public OperationResult AfterGetFile()
        {
            DebugLogger.LogDebug("SmartDocsController.AfterGetFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterGetFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeEditFile()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeEditFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeEditFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Updates the cached file node's checkout status after an edit. CheckedoutBy is set to the
        /// current UserName, while the two flags come from scItemStatus. Nothing happens when the
        /// tree, the path or the status is missing, or when the found item is not an ScFileItem.
        /// Lookup errors are logged and swallowed, so the result is always Success.
        /// </summary>
        public OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterEditFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (SmartDocsFolderAndFileCollection != null && !string.IsNullOrEmpty(fileServerPath) && scItemStatus != null)
            {
                try
                {
                    // FindScItemByWorkItemId is called with the file's server path as its key.
                    ScItem selectedScItem = FindScItemByWorkItemId(fileServerPath, SmartDocsFolderAndFileCollection);
                    if (selectedScItem != null && selectedScItem is ScFileItem)
                    {
                        ScFileItem scFileItem = selectedScItem as ScFileItem;
                        scFileItem.Status.CheckedoutBy = UserName;
                        scFileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        scFileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }
                    DebugLogger.LogDebug("SmartDocsController.AfterEditFile() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SmartDocsController.AfterEditFile() :: End with Exception");
                }
            }
            DebugLogger.LogDebug("SmartDocsController.AfterEditFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeSaveFile()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeSaveFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeSaveFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Like the other plain Before/After hooks here, this only logs and returns Success.
        /// </summary>
        public OperationResult AfterSaveFile()
        {
            DebugLogger.LogDebug("SmartDocsController.AfterSaveFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterSaveFile() :: End");
            return operationResult;
        }

        public OperationResult BeforeCheckInFile()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeCheckInFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeCheckInFile() :: End");
            return operationResult;
        }

        /// <summary>
        /// Mirrors AfterEditFile, except CheckedoutBy is copied from scItemStatus instead of being
        /// set to the current user. The same guards apply, and errors are swallowed the same way.
        /// </summary>
        public OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterCheckInFile() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (SmartDocsFolderAndFileCollection != null && !string.IsNullOrEmpty(fileServerPath) && scItemStatus != null)
            {
                try
                {
                    ScItem selectedScItem = FindScItemByWorkItemId(fileServerPath, SmartDocsFolderAndFileCollection);
                    if (selectedScItem != null && selectedScItem is ScFileItem)
                    {
                        ScFileItem scFileItem = selectedScItem as ScFileItem;
                        scFileItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        scFileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        scFileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }
                    DebugLogger.LogDebug("SmartDocsController.AfterCheckInFile() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SmartDocsController.AfterCheckInFile() :: End with Exception");
                }
            }
            DebugLogger.LogDebug("SmartDocsController.AfterCheckInFile() :: End");
            return operationResult;
        }
        #endregion
        #region Explorer Handling
        public OperationResult AfterSilentFileUpdate()
        {
            DebugLogger.LogDebug("SmartDocsController.AfterSilentFileUpdate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterSilentFileUpdate() :: End");
            return operationResult;
        }

        public OperationResult BeforeSilentFileUpdate()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeSilentFileUpdate() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeSilentFileUpdate() :: End");
            return operationResult;
        }

        /// <summary>
        /// Supplies the folder tree to the explorer. The result starts as Failed. When the session
        /// has no tree, or isGetFilesFromServer is set, it waits for the background job whose id is
        /// cached in Redis under TokenKey plus a constant. If that job succeeds, the job's
        /// serialized tree is loaded into the session and returned with Success. If the job id key
        /// is absent, it falls through and returns Failed. Otherwise the session tree is returned
        /// with Success.
        /// </summary>
        public OperationResult BeforePopulateFolderExplorer()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforePopulateFolderExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (SmartDocsFolderAndFileCollection == null || isGetFilesFromServer)
            {
                if (RedisHelper.KeyExist(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID))
                {
                    string jobId = RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB_ID);
                    // TypeNameHandling.All makes the deserializer honour embedded type names, so
                    // derived items such as ScFileItem come back as their own types. The is
                    // ScFileItem checks in the After hooks depend on this.
                    var settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.All,
                    };
                    // WaitWhileSucceeded blocks until the job reaches a final state. Any state
                    // other than Succeeded leaves the result Failed.
                    if (JobManager.WaitWhileSucceeded(jobId) == JobStates.Succeeded)
                    {
                        ScItemCollection scItems = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB), settings);
                        SmartDocsFolderAndFileCollection = scItems;
                        // Only the serialized tree is removed from Redis. The job id key is left
                        // in place.
                        RedisHelper.RemoveFromCache(TokenKey + ALL_FOLDER_EXPLORER_HIERARCHY_SMARTDOCS_JOB);
                        operationResult = new OperationResult(OperationStatusTypes.Success, scItems);
                    }
                    DebugLogger.LogDebug("SmartDocsController.BeforePopulateFolderExplorer() :: End");
                    // Returning here skips the reset below, so isGetFilesFromServer keeps its
                    // value after the job path.
                    return operationResult;
                }
            }
            else
            {
                operationResult = new OperationResult(OperationStatusTypes.Success, SmartDocsFolderAndFileCollection);
            }
            // Clearing the flag makes the next call serve the session tree instead of consulting
            // Redis again.
            isGetFilesFromServer = false;
            DebugLogger.LogDebug("SmartDocsController.BeforePopulateFolderExplorer() :: End");
            return operationResult;
        }

        /// <summary>
        /// Replaces the session tree with the one the explorer built. A null collection leaves the
        /// old tree in place and returns Failed.
        /// </summary>
        public OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterPopulateFolderExplorer() :: End");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (scItemCollection != null)
            {
                SmartDocsFolderAndFileCollection = scItemCollection;
                operationResult = new OperationResult(OperationStatusTypes.Success);
            }
            DebugLogger.LogDebug("SmartDocsController.AfterPopulateFolderExplorer() :: End");
            return operationResult;
        }

        public OperationResult BeforePopulateDraftExplorer()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforePopulateDraftExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforePopulateDraftExplorer() :: End");
            return operationResult;
        }

        public OperationResult AfterPopulateDraftExplorer()
        {
            DebugLogger.LogDebug("SmartDocsController.AfterPopulateDraftExplorer() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.AfterPopulateDraftExplorer() :: End");
            return operationResult;
        }

        public OperationResult BeforeDiscardCheckout()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeDiscardCheckout() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeDiscardCheckout() :: End");
            return operationResult;
        }

        /// <summary>
        /// Same status patch as AfterCheckInFile, applied after a checkout is discarded. All three
        /// status fields are copied from scItemStatus.
        /// </summary>
        public OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterDiscardCheckout() :: Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (SmartDocsFolderAndFileCollection != null && !string.IsNullOrEmpty(serverPath) && scItemStatus != null)
            {
                try
                {
                    ScItem selectedScItem = FindScItemByWorkItemId(serverPath, SmartDocsFolderAndFileCollection);
                    if (selectedScItem != null && selectedScItem is ScFileItem)
                    {
                        ScFileItem scFileItem = selectedScItem as ScFileItem;
                        scFileItem.Status.CheckedoutBy = scItemStatus.CheckedoutBy;
                        scFileItem.Status.IsCheckedOut = scItemStatus.IsCheckedOut;
                        scFileItem.Status.IsCheckedByOther = scItemStatus.IsCheckedByOther;
                    }
                    DebugLogger.LogDebug("SmartDocsController.AfterDiscardCheckout() :: End");
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "SmartDocsController.AfterDiscardCheckout() :: End with Exception");
                }
            }
            DebugLogger.LogDebug("SmartDocsController.AfterDiscardCheckout() :: End");
            return operationResult;
        }
        #endregion

        public ScItemCollection FilesAndFolderCollection { get; private set; }

        #region IStorageManagement

        public OperationResult BeforeAddNewFolder()
        {
            DebugLogger.LogDebug("SmartDocsController.BeforeAddNewFolder() :: Start");
            var operationResult = new OperationResult(OperationStatusTypes.Success);
            DebugLogger.LogDebug("SmartDocsController.BeforeAddNewFolder() :: End");
            return operationResult;
        }

        /// <summary>
        /// Inserts the new folder under folderServerPath in the cached tree, as AfterCreateFile
        /// does for files. Nothing changes when no tree is cached, and Success is returned either
        /// way.
        /// </summary>
        public OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type)
        {
            DebugLogger.LogDebug("SmartDocsController.AfterAddNewFolder() :: Start");
            var operationResult = new OperationResult(OperationStatusTypes.Success);
            if (SmartDocsFolderAndFileCollection != null)
            {
                SmartDocsFolderAndFileCollection.AddScItemToParent(folder, folderServerPath);
            }
            DebugLogger.LogDebug("SmartDocsController.AfterAddNewFolder() :: End");
            return operationResult;
        }
        #endregion
    }
}
