/*
 * Serves JSON endpoints that fetch work item field lists, project area and iteration trees, and
 * link types from a remote service whose address comes from the ServiceAddress app setting, plus a
 * partial view for a copy dialog. Each fetching action builds its own HttpClient with the tokenkey
 * and oauthtoken headers and a target server header, then blocks on a GET. On any exception it
 * logs the error and returns empty or null data rather than failing the request.
 * GetWorkitemFieldsInfoByWiTypeAsTestAPI reuses GetWorkitemFieldsInfoByWiType and adds synthetic
 * columns for some types. It also stores the results per type in the session through
 * CachedWorkitemFieldsOfRequirementCategory and merges caller-supplied extra fields into a copy.
 */
namespace torneTo.Web.UI.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web.Mvc;

    using Common;
    using Common.Entities;
    using Models;
    using Models.ProjecBasedDataInfo;

    using Syncfusion.XlsIO;

    /// <summary>
    /// Common controller class for all common activities like getting info like node path ,changeset etc 
    /// from source and target.
    /// </summary>
    public partial class CommonController : BaseController
    {
        #region Controller Actions ...

        /// <summary>
        /// Returns the fields of one work item type from the given collection, sorted by Name.
        /// Failures are logged and yield an empty JSON array, so a caller cannot tell an error from
        /// a type with no fields.
        /// </summary>
        public JsonResult GetWorkitemFieldsInfoByWiType(string targetTfsUrl, string collectionName, string wiType, string accessToken)
        {
            DebugLogger.LogDebug("CommonController.GetWorkitemFieldsInfoByWiType(): Start");
            List<WorkItemFieldsInfo> fields = new List<WorkItemFieldsInfo>();
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Credentials travel as custom headers: the application's TokenKey and the
                    // caller's OAuth access token.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", accessToken);

                    // The collection name is normalised first and the result is fed into the URL
                    // builder, so these two calls must stay in this order. The resulting URL tells
                    // the service which server to query.
                    collectionName = VstsHandler.GetServerCompatibleCollectionName(targetTfsUrl, collectionName);
                    string targetServerUrl = VstsHandler.GetServerCompatibleUrl(targetTfsUrl, collectionName);
                    client.DefaultRequestHeaders.Add("SetServerUri", targetServerUrl);
                    // The type name is URL-encoded because it travels in a header and may contain
                    // spaces; for example "Test Case" is sent as Test+Case.
                    client.DefaultRequestHeaders.Add("WorkItemType", System.Web.HttpUtility.UrlEncode(wiType));

                    // Ten-minute timeout. The call blocks on .Result, so the request thread waits
                    // for the whole service round trip.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(serviceAddress + "/Services/AdminPanelService.svc/GetWorkItemFieldsByWorkItemType").Result;
                    // EnsureSuccessStatusCode throws on a non-success status. The catch block
                    // below logs it, and fields stays the empty list created above.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        fields = response.Content.ReadAsAsync<List<WorkItemFieldsInfo>>().Result;
                        // Sorted by Name so callers receive a stable alphabetical order.
                        fields = fields.OrderBy(x => x.Name).ToList();
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            var jsonResult = Json(fields, JsonRequestBehavior.AllowGet);
            // Lifts the serializer's default length limit so that large field lists are not
            // rejected when the result is written.
            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("CommonController.GetWorkitemFieldsInfoByWiType() :: End");
            return jsonResult;
        }

        /// <summary>
        /// Returns fields for a work item type wrapped as { fieldList, Type }. fieldList is the
        /// list already serialized to a string, so the client must parse it a second time. Extra
        /// caller fields are merged in without replacing any existing field.
        /// </summary>
        public JsonResult GetWorkitemFieldsInfoByWiTypeAsTestAPI(string targetTfsUrl, string collectionName, string wiType
                                                               , List<WorkItemFieldsInfo> otherFieldsToAdd, string accessToken)
        {
            DebugLogger.LogStart("CommonController", "GetWorkitemFieldsInfoByWiTypeAsTestAPI");
            List<WorkItemFieldsInfo> fields = new List<WorkItemFieldsInfo>();
            // Only these type names are fetched one by one from the server. Any other non-virtual
            // name except "Requirement Category" falls through with an empty list.
            List<string> customWorkItemDetails = new List<string>() { "Test Plan", "Test Suite", "Test Case", "Bug", "Requirement", "User Story","Product Backlog Item" };
            // An empty or null type returns null instead of a JSON result.
            if (string.IsNullOrEmpty(wiType))
            {
                DebugLogger.LogEnd("CommonController", "GetWorkitemFieldsInfoByWiTypeAsTestAPI");
                return null;
            }
            // Virtual types are resolved locally from VirtualWorkItemMappedFields without calling
            // the service.
            if (VirtualWorkItemMappedFields.IsVirtualWorkitemType(wiType))
            {
                fields = VirtualWorkItemMappedFields.GetFields(wiType);
            }
            else
            {
                if (customWorkItemDetails.Contains(wiType))
                {
                    // Reads the session dictionary up front so this type's entry can be added or
                    // replaced once the fields are known.
                    Dictionary<string, List<WorkItemFieldsInfo>> cachedCofigurationBasedWorkItems = CachedWorkitemFieldsOfRequirementCategory;
                    JsonResult jsonResult = GetWorkitemFieldsInfoByWiType(targetTfsUrl, collectionName, wiType, accessToken);
                    if (jsonResult != null && jsonResult.Data != null)
                    {
                        // The cast yields the same list instance the inner action built, so the
                        // additions below change that list directly.
                        fields = jsonResult.Data as List<WorkItemFieldsInfo>;
                        // Test Case gains two synthetic columns that the server does not report:
                        // the last step's expected result as Html and the configuration name as
                        // String. The list is re-sorted because the server list was sorted before
                        // these additions.
                        if (wiType == "Test Case")
                        {
                            WorkItemFieldsInfo lastStepExpectedResHtml = new WorkItemFieldsInfo
                            {
                                Label = "Last Step Expected Result",
                                ReferenceName = "Last Step Expected Result",
                                Name = "Last Step Expected Result",
                                Type = "Html"
                            };

                            fields.Add(lastStepExpectedResHtml);

                            WorkItemFieldsInfo configName = new WorkItemFieldsInfo
                            {
                                Label = "Config Name",
                                ReferenceName = "Config Name",
                                Name = "Config Name",
                                Type = "String"
                            };
                            fields.Add(configName);

                            fields = fields.OrderBy(x => x.Name).ToList();
                        }
                        else if(wiType == "Test Suite")
                        {
                            // Test Suite gains six integer count columns named by the class
                            // constants. Label, reference name and name all hold the same
                            // constant, so later matching by label or reference name finds them
                            // either way.
                            WorkItemFieldsInfo totalColumn = new WorkItemFieldsInfo
                            {
                                Label = ConstTotalTest,
                                ReferenceName = ConstTotalTest,
                                Name = ConstTotalTest,
                                Type = ConstInteger
                            };
                            fields.Add(totalColumn);
                            WorkItemFieldsInfo passedColumn = new WorkItemFieldsInfo
                            {
                                Label = ConstPassed,
                                ReferenceName = ConstPassed,
                                Name = ConstPassed,
                                Type = ConstInteger
                            };
                            fields.Add(passedColumn);
                            WorkItemFieldsInfo failedColumn = new WorkItemFieldsInfo
                            {
                                Label = ConstFailed,
                                ReferenceName = ConstFailed,
                                Name = ConstFailed,
                                Type = ConstInteger
                            };
                            fields.Add(failedColumn);
                            WorkItemFieldsInfo blockedColumn = new WorkItemFieldsInfo
                            {
                                Label = ConstBlocked,
                                ReferenceName = ConstBlocked,
                                Name = ConstBlocked,
                                Type = ConstInteger
                            };
                            fields.Add(blockedColumn);
                            WorkItemFieldsInfo activeColumn = new WorkItemFieldsInfo
                            {
                                Label = ConstActive,
                                ReferenceName = ConstActive,
                                Name = ConstActive,
                                Type = ConstInteger
                            };
                            fields.Add(activeColumn);
                            WorkItemFieldsInfo notApplicableColumn = new WorkItemFieldsInfo
                            {
                                Label = ConstNotApplicable,
                                ReferenceName = ConstNotApplicable,
                                Name = ConstNotApplicable,
                                Type = ConstInteger
                            };
                            fields.Add(notApplicableColumn);

                            // Re-sorted so the added count columns sit in Name order with the
                            // server fields.
                            fields = fields.OrderBy(x => x.Name).ToList();
                        }

                        // Creates the dictionary on first use, otherwise replaces or adds this
                        // type's entry, so the session keeps the latest list per type. The
                        // write-back below is what stores a newly created dictionary in the
                        // session.
                        if (cachedCofigurationBasedWorkItems == null)
                        {
                            cachedCofigurationBasedWorkItems = new Dictionary<string, List<WorkItemFieldsInfo>>();
                            cachedCofigurationBasedWorkItems.Add(wiType, fields);
                        }
                        else
                        {
                            if (cachedCofigurationBasedWorkItems.ContainsKey(wiType))
                            {
                                cachedCofigurationBasedWorkItems[wiType] = fields;
                            }
                            else
                            {
                                cachedCofigurationBasedWorkItems.Add(wiType, fields);
                            }
                        }

                        CachedWorkitemFieldsOfRequirementCategory = cachedCofigurationBasedWorkItems;
                    }
                }
                else if (wiType == "Requirement Category")
                {
                    // Blocks on the task to get the type names in the requirement category, then
                    // fetches each type's fields through the single-type action and merges them.
                    var wiTypes = GetCategorySpecificWorkItemTypesTask("Microsoft.RequirementCategory").Result;
                    foreach (var item in wiTypes)
                    {
                        JsonResult jsonResult = GetWorkitemFieldsInfoByWiType(targetTfsUrl, collectionName, item, accessToken);
                        if (jsonResult != null && jsonResult.Data != null)
                        {
                            List<WorkItemFieldsInfo> tempFields = jsonResult.Data as List<WorkItemFieldsInfo>;
                            // For outlook form we need req category means test case creation info
                            if (fields.Count > 0)
                            {
                                foreach (var field in tempFields)
                                {
                                    if (fields.FindIndex(x => x.ReferenceName == field.ReferenceName) <= -1)
                                    {
                                        fields.Add(field);
                                    }
                                }
                            }
                            else
                            {
                                fields = tempFields;
                            }
                        }
                    }
                }
            }

            if (fields != null)
            {
                if (otherFieldsToAdd != null && otherFieldsToAdd.Count > 0)
                {
                    // Need a copy to be chanegd because the same list is coming from cache and hence should not be changed

                    fields = new List<WorkItemFieldsInfo>(fields);
                    // An extra field is added only if it has a Label, ReferenceName and Type, and
                    // no field present matches its label or reference name ignoring case. The
                    // check also sees extras added earlier in this loop, so the first of two
                    // duplicate extras wins. For example, with System.Title labelled Title
                    // present, an extra labelled "title" is skipped.
                    for (int i = 0; i < otherFieldsToAdd.Count; i++)
                    {
                        var field = otherFieldsToAdd[i];
                        if (field != null && !string.IsNullOrEmpty(field.Label) && !string.IsNullOrEmpty(field.ReferenceName) && !string.IsNullOrEmpty(field.Type))
                        {
                            var matchingFields = fields.FindAll(x => string.Equals(x.Label, field.Label, StringComparison.OrdinalIgnoreCase) || 
                                                                     string.Equals(x.ReferenceName, field.ReferenceName, StringComparison.OrdinalIgnoreCase));
                            if (matchingFields == null || matchingFields.Count == 0)
                            {
                                fields.Add(field);
                            }
                        }
                    }
                    // Sorts again so the merged extras appear in Name order.
                    fields = fields.OrderBy(A => A.Name).ToList();
                }
            }
            // A null list, which the as casts above can produce, is sent as the literal string []
            // so the client's second parse still gets an array.
            var retVal = fields == null ? "[]" : CommonUtility.Serialize(fields);
            // Type echoes the requested type so the client can tell which request a response
            // answers.
            var jsonResult2 = Json(new { fieldList = retVal, Type = wiType }, JsonRequestBehavior.AllowGet);
            jsonResult2.MaxJsonLength = int.MaxValue;


            DebugLogger.LogEnd("CommonController", "GetWorkitemFieldsInfoByWiTypeAsTestAPI");
            return jsonResult2;
        }

        /// <summary>
        /// Cached Requirement Category configuration based workItems.
        /// </summary>
        private Dictionary<string, List<WorkItemFieldsInfo>> CachedWorkitemFieldsOfRequirementCategory
        {
            get
            {
                // Backed by the user's session under a fixed key, so each user has a separate
                // dictionary. Reading gives null when nothing has been stored yet.
                return Session["WorkitemFieldsOfRequirementCategory"] as Dictionary<string, List<WorkItemFieldsInfo>>;
            }
            set
            {
                // Replaces the whole dictionary stored under the session key.
                Session["WorkitemFieldsOfRequirementCategory"] = value;
            }
        }

        /// <summary>
        /// Fetches a project's area and iteration paths and returns each as a tree under a root
        /// node named after the project. It also returns the project name and echoes back the GUID.
        /// </summary>
        public JsonResult GetSecondaryProjectDataInfo(string projectGuid, string serverUrl, string accessToken)
        {
            DebugLogger.LogDebug("CommonController.GetSecondaryProjectDataInfo(): Start");
            List<AreaIterationItemInfo> areaPaths = null;
            List<AreaIterationItemInfo> iterationPaths = null;

            ProjectInfo projectInfo = new ProjectInfo();
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // The server URL is built with the controller's ProjectCollectionName, not with a
                // parameter of this action.
                serverUrl = VstsHandler.GetServerCompatibleUrl(serverUrl, ProjectCollectionName);
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", accessToken);
                    client.DefaultRequestHeaders.Add("SetServerUri", serverUrl);
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The project GUID is appended to the query string exactly as the caller
                    // passed it.
                    var response = client.GetAsync(serviceAddress + "/Services/ProjectService.svc/GetSecondaryProjectDataInfo?projectGuid=" + projectGuid).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        projectInfo = response.Content.ReadAsAsync<ProjectInfo>().Result;
                        if (projectInfo == null)
                        {
                            // Returns null, not JSON, when the service sends no project. The using
                            // block still disposes the client on the way out.
                            return null;
                        }
                        // process area path info
                        bool hasChild = false;
                        // The root node's id is the parentId of the first area entry, so the
                        // top-level entries become its children. For example, if the first entry
                        // has parentId 5, the root gets id 5 and hasChildren true; with no entries
                        // it gets id 0 and hasChildren false.
                        int parentId = 0;
                        var areaPathInfoList = projectInfo.AreaPath;
                        if (areaPathInfoList.Count > 0)
                        {
                            parentId = areaPathInfoList[0].parentId;
                            hasChild = true;
                        }
                        // root node for project nane
                        if (areaPathInfoList.Count >= 0)
                        {
                            ItemHierarchy root = new ItemHierarchy();
                            root.hasChildren = hasChild;
                            root.id = parentId;
                            root.path = projectInfo.ProjectName;
                            root.title = projectInfo.ProjectName;
                            root.parentId = -1;
                            areaPathInfoList.Add(root);
                        }
                        // GetProjectItemsInfo turns the flat list, root included, into the area
                        // result, starting from a new empty list.
                        areaPaths = GetProjectItemsInfo(areaPathInfoList, new List<AreaIterationItemInfo>());

                        // process iteration path info
                        hasChild = false;
                        parentId = 0;
                        var iterationPathInfoList = projectInfo.IterationPath;
                        if (iterationPathInfoList.Count > 0)
                        {
                            parentId = iterationPathInfoList[0].parentId;
                            hasChild = true;
                        }
                        // root node for project nane
                        if (iterationPathInfoList.Count >= 0)
                        {
                            ItemHierarchy root = new ItemHierarchy();
                            root.hasChildren = hasChild;
                            root.id = parentId;
                            root.path = projectInfo.ProjectName;
                            root.title = projectInfo.ProjectName;
                            root.parentId = -1;
                            iterationPathInfoList.Add(root);
                        }
                        iterationPaths = GetProjectItemsInfo(iterationPathInfoList, new List<AreaIterationItemInfo>());
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // After an exception the path lists stay null, and ProjectName comes from the
            // ProjectInfo created above unless the response had already been read.
            var jsonResult = Json(new { ITItems = iterationPaths, ARItems = areaPaths, ProjectName = projectInfo.ProjectName, projectGuid }, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            jsonResult.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("CommonController.GetSecondaryProjectDataInfo() :: End");
            return jsonResult;
        }

        /// <summary>
        /// Returns the link type names defined in the target collection. Any failure is logged and
        /// yields an empty list.
        /// </summary>
        public JsonResult GetCollectionBasedLinkTypes(string targetTfsUrl, string collectionName, string accessToken)
        {
            DebugLogger.LogDebug("CommonController.GetCollectionBasedLinkTypes(): Start");
            var linkTypes = new List<string>();
            try
            {
                var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", accessToken);

                    // Same normalisation as the field lookup: collection name first, then the
                    // server URL built from it.
                    collectionName = VstsHandler.GetServerCompatibleCollectionName(targetTfsUrl, collectionName);
                    string targetServerUrl = VstsHandler.GetServerCompatibleUrl(targetTfsUrl, collectionName);
                    client.DefaultRequestHeaders.Add("SetServerUri", targetServerUrl);


                    client.Timeout = new TimeSpan(0, 10, 0);
                    var response = client.GetAsync(serviceAddress + "/Services/AdminPanelService.svc/GetAllLinkTypes").Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        // The names are returned in the order the service sends them, without
                        // sorting.
                        linkTypes = response.Content.ReadAsAsync<List<string>>().Result;
                    }
                    else
                    {
                        mLastExceptionDetails = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            var jsonResult = Json(linkTypes, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("CommonController.GetCollectionBasedLinkTypes() :: End");
            return jsonResult;
        }

        /// <summary>
        /// Renders the copy dialog partial view. containerId and showOtherOptions reach the view
        /// only through ViewBag, and the other options are shown unless the caller passes false.
        /// </summary>
        public ActionResult CopyWorkItemsDialogPlugin(string containerId, bool showOtherOptions = true)
        {
            DebugLogger.LogDebug("Common.CopyWorkItemsDialogPlugin(): Start");
            ViewBag.ContainerId = containerId;
            ViewBag.ShowOtherOptions = showOtherOptions;

            DebugLogger.LogDebug("Common.CopyWorkItemsDialogPlugin(): End");
            return PartialView();
        }
        #endregion
    }
}
