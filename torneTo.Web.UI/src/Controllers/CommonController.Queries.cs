/*
 * Serves lookup data for the UI's pickers and exports as JSON or file actions. Work item and link
 * type lists come from the TfsProjectInfo already held by the controller. Layout infos and the
 * saved query tree are fetched from back-end services at the ServiceAddress app setting, each call
 * sending the TokenKey header and blocking on the result. Recursive builders reshape the query
 * tree into the node format each client widget expects, and GetAllQueriesWithVPMHierarchy grafts
 * Smart Docs and Variant Management hierarchies onto it, threading one id counter by ref through
 * every builder. Service failures are logged and surface as null or empty data.
 */
#region Using Nmespaces

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ExportExcel;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.JQX_QueryDropDown;
using torneTo.Web.UI.RequirementToolKit.Models;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OpenIdConnect;
using System.Configuration;
using System.Threading;

#endregion Using Nmespaces

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Returns visible, hidden and virtual work item type names in one sorted list; when the
        /// project info or its visible types are missing, the JSON carries an empty list.
        /// </summary>
        public JsonResult GetTFSProjectWorkitemTypes(string virtualWorkItem)
        {
            DebugLogger.LogDebug("CommonController.GetTFSProjectWorkitemTypes(): Start");

            List<string> workItems = new List<string>();

            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                workItems = TfsProjectInfo.WorkItemTypes.ToList();
                workItems.AddRange(TfsProjectInfo.HiddenWorkItemTypes.ToList());

                // Virtual types are given as a comma-separated list. A single name without a
                // comma is added as one type.
                if (!string.IsNullOrEmpty(virtualWorkItem))
                {
                    // Names are neither trimmed nor deduplicated, so "Epic, Task" adds "Epic" and
                    // " Task", and a virtual name equal to a real type appears twice.
                    var virtualWorkItems = virtualWorkItem.Split(',').ToList();
                    workItems.AddRange(virtualWorkItems); //adding vitual WI types
                }
                // List.Sort uses the default culture-aware string comparison, so hidden and
                // virtual names are merged into one order rather than kept after the visible ones.
                workItems.Sort();
            }

            // AllowGet is needed because MVC refuses to return JSON to GET requests by default.
            JsonResult result = Json(new { data = workItems }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GetTFSProjectWorkitemTypes(): End");
            return result;
        }

        /// <summary>
        /// Like GetTFSProjectWorkitemTypes but without virtual types: hidden types and link types
        /// are each added only when their flag is set, and both lists are returned side by side,
        /// empty where the flag is off or the source is null.
        /// </summary>
        public JsonResult GetProjectWiTypesAndLinTypes(bool getHiddenWiTypes, bool getLinkTypes)
        {
            DebugLogger.LogDebug("CommonController.GetProjectWiTypesAndLinTypes(): Start");

            List<string> workItems = new List<string>();
            List<LinkTypeInfo> linkTypeInfos = new List<LinkTypeInfo>();

            if (TfsProjectInfo != null)
            {
                if (TfsProjectInfo.WorkItemTypes != null)
                {
                    workItems = TfsProjectInfo.WorkItemTypes.ToList();

                    if (getHiddenWiTypes)
                    {
                        var hitWorkItems = TfsProjectInfo.HiddenWorkItemTypes;
                        if (hitWorkItems != null)
                            workItems.AddRange(hitWorkItems.ToList());
                    }

                    workItems.Sort();
                }
                // Link types don't depend on WorkItemTypes, so they can still be returned when the
                // type list is null.
                if (getLinkTypes && TfsProjectInfo.LinkTypes != null)
                {
                    var tempLinkTypes = TfsProjectInfo.LinkTypes.ToList();
                    // The project's link types are copied into a new list, and
                    // SortWorkItemLinkTypes decides their order and shape.
                    linkTypeInfos = SortWorkItemLinkTypes(tempLinkTypes);
                }
            }

            JsonResult result = Json(new { data = workItems, linkTypes = linkTypeInfos }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GetProjectWiTypesAndLinTypes(): End");
            return result;
        }

        /// <summary>
        /// Takes a comma-separated list of type names and waits for the layout service; a null
        /// argument throws on Split, while a service failure yields wiLayoutInfo null in the JSON.
        /// </summary>
        [HttpGet]
        public JsonResult GetWorkItemsLayoutInfos(string workItemTypes)
        {
            DebugLogger.LogStart("CommonController", "GetWorkItemsLayoutInfos(): Start");

            Dictionary<string, WorkItemLayoutInfo> wiLayoutInfo = null;
            List<string> wiTypes = workItemTypes.Split(',').ToList();
            // Reading Result waits synchronously, holding the request thread until the service
            // replies or the ten-minute timeout ends.
            wiLayoutInfo = GetWorkItemsLayoutInfosFromService(wiTypes).Result;

            DebugLogger.LogEnd("CommonController", "GetWorkItemsLayoutInfos(): END");

            return Json(new { wiLayoutInfo = wiLayoutInfo }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Posts the type names as a JSON array to ProjectService getWorkItemsLayoutInfos and
        /// deserializes the reply into a dictionary of layout infos; any failure, including a
        /// non-success status, is logged and returns null.
        /// </summary>
        public async Task<Dictionary<string, WorkItemLayoutInfo>> GetWorkItemsLayoutInfosFromService(List<string> workItemTypes)
        {
            DebugLogger.LogStart("CommonController", "GetWorkItemsLayoutInfosFromService(): Start");

            Dictionary<string, WorkItemLayoutInfo> wiLayoutInfo = null;

            try
            {
                string serviceBaseUri = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceBaseUri);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The same tokenkey header and ten-minute timeout are set in
                    // GetAllQueriesFromService, so both service calls send identical credentials
                    // and limits.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(00, 10, 00);

                    // The endpoint is an absolute URL built from the base address, so the
                    // BaseAddress set above does not change where this request goes.
                    string serviceEndpoint = serviceBaseUri + "/Services/ProjectService.svc/getWorkItemsLayoutInfos";

                    HttpResponseMessage response = client.PostAsJsonAsync(serviceEndpoint, workItemTypes).Result;
                    // A non-success status throws HttpRequestException here, which the general
                    // catch logs, so the method returns null rather than a partial result.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        string serviceResponseData = response.Content.ReadAsStringAsync().Result;
                        if (serviceResponseData == null)
                        {
                            DebugLogger.LogInfo("(CommonController.GetWorkItemsLayoutInfosFromService() Service response wiLayoutInfo is null");
                        }
                        else
                        {
                            wiLayoutInfo = CommonUtility.Deserialize<Dictionary<string, WorkItemLayoutInfo>>(serviceResponseData);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Blocking on Result wraps failures in an AggregateException; logging the inner
                // exception records the underlying network or HTTP error.
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "GetWorkItemsLayoutInfosFromService(): END");

            return wiLayoutInfo;
        }

        /// <summary>
        /// Builds an Excel workbook from folder details posted by the client and returns it as a
        /// download named fileName, after rewriting every CreatedDate into the user's date pattern
        /// and time zone.
        /// </summary>
        [HttpPost]
        public async Task<FileResult> ExportFolderToExcel(string fileName, ExportFolderDetailsToExcel folderDetails, string uiguid)
        {
            DebugLogger.LogStart("CommonController", "GetWorkItemsLayoutInfos(): Start");

            if (!string.IsNullOrEmpty(uiguid))
            {
                Request.Headers.Add(UI_GUID, uiguid);
            }
            // These settings are read outside the try block, so an exception here reaches the
            // caller directly instead of becoming the generic export failure.
            float timezoneOffset = GetTimeZoneOffsetByUtcSetting();
            bool showTimeStamp = GetTimeStampShowSetting();
            string dateTimePattern = GetDateTimePattern();

            try
            {
                if (!string.IsNullOrEmpty(fileName) && folderDetails != null)
                {
                    byte[] fileStream;
                    //Get date in date time pattern
                    if (folderDetails.CreatedDate != "N/A")
                    {
                        DateTime cDate;
                        // "N/A" is left untouched; any other text is parsed with the invariant
                        // culture, and when parsing fails cDate stays DateTime.MinValue, which is
                        // then formatted like a real date.
                        DateTime.TryParse(folderDetails.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out cDate);
                        // The model is changed in place, so the folderDetails handed to the
                        // exporter below already holds display strings.
                        folderDetails.CreatedDate = CommonUtility.GetFormattedDateTimePattern(cDate, dateTimePattern, timezoneOffset, true, showTimeStamp);
                    }

                    if (folderDetails.Files != null && folderDetails.Files.Count > 0)
                    {
                        foreach (var item in folderDetails.Files)
                        {
                            // Each file's date gets the same treatment as the folder's, with "N/A"
                            // passed through unchanged.
                            if (item.CreatedDate != "N/A")
                            {
                                DateTime cDate;
                                DateTime.TryParse(item.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out cDate);
                                item.CreatedDate = CommonUtility.GetFormattedDateTimePattern(cDate, dateTimePattern, timezoneOffset, true, showTimeStamp);
                            }
                        }
                    }

                    fileStream = CommonUtility.ExportFolderDetailsToExcel(fileName, folderDetails);

                    // The octet-stream type makes the browser download the bytes rather than
                    // display them, and fileName becomes the suggested name.
                    return File(fileStream, "application/octet-stream", fileName);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "GetWorkItemsLayoutInfos(): END");

            // Reached when fileName is empty, folderDetails is null or any step above threw; the
            // caller sees only this generic message, with the cause in the log.
            throw new Exception("Unable to create export to excel file");
        }

        /// <summary>
        /// Fetches the saved query tree and converts it into the node shape for the requested
        /// widget; onlyFlat is forwarded to the service, and addMyQueries decides whether the
        /// top-level "My Queries" folder stays.
        /// </summary>
        public JsonResult GetAllQueries(bool addMyQueries, ComboTreeTypes comboType, bool onlyFlat = false)
        {
            DebugLogger.LogDebug("CommonController.GetAllQueries(): Start");

            JsonResult result = new JsonResult();
            var wiItemFolderCollection = GetAllQueriesFromService(onlyFlat).Result;

            if (!addMyQueries && wiItemFolderCollection != null)
            {
                // Only the first top-level folder named exactly "My Queries" is removed; nested
                // folders with that name are kept, and the break ends the loop right after
                // RemoveAt.
                for (int i = 0; i < wiItemFolderCollection.Count; i++)
                {
                    if (wiItemFolderCollection[i].Name == "My Queries")
                    {
                        wiItemFolderCollection.RemoveAt(i);
                        break;
                    }
                }
            }
            // These checks are separate ifs; a combo type matching none of them returns the empty
            // JsonResult created above, whose Data is null.
            if (comboType == ComboTreeTypes.ComboTree)
            {
                int counter = 0;
                // Counter 0 and parent -1 start a flat list whose top-level folders have parentid
                // -1 and whose ids start at 1.
                var queryFolders = GetQueryFolderTreeViewItemCollection(wiItemFolderCollection, ref counter, -1, new List<ComboTreeQueryFolderTreeViewItem>());
                result = Json(queryFolders, JsonRequestBehavior.AllowGet);
            }
            if (comboType == ComboTreeTypes.JQxTreeGrid)
            {
                int counter = 0;
                // Here the node ids come from the service's own folder and query ids, and an empty
                // string marks the top level.
                var queryFolders = GetQueryFolderJqxTreeViewItemCollection(wiItemFolderCollection, ref counter, string.Empty, new List<BaselineCollectionComboGridModel>());
                result = Json(queryFolders, JsonRequestBehavior.AllowGet);
            }
            if (comboType == ComboTreeTypes.JEasyUi)
            {
                var queryFolders = GetQueryFolderTreeViewItemCollection(wiItemFolderCollection);
                result = Json(queryFolders, JsonRequestBehavior.AllowGet);
            }
            if (comboType == ComboTreeTypes.EjTreeGrid)
            {
                var counter = 0;
                ComboTreeQueryFolderTreeViewItem rootNode = new ComboTreeQueryFolderTreeViewItem();
                var queryFolders = GetQueryFolderEjTreeGridViewItemCollection(wiItemFolderCollection, ref counter, -1, rootNode);
                result = Json(queryFolders, JsonRequestBehavior.AllowGet);
            }
            // Kendo receives the same nested node tree as EjTreeGrid.
            if (comboType == ComboTreeTypes.Kendo)
            {
                var counter = 0;
                ComboTreeQueryFolderTreeViewItem rootNode = new ComboTreeQueryFolderTreeViewItem();
                var queryFolders = GetQueryFolderEjTreeGridViewItemCollection(wiItemFolderCollection, ref counter, -1, rootNode);
                result = Json(queryFolders, JsonRequestBehavior.AllowGet);
            }
            // Raising MaxJsonLength keeps large query trees from failing the serializer's default
            // size limit.
            result.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("CommonController.GetAllQueries(): End");
            return result;
        }

        /// <summary>
        /// Returns the query tree without "My Queries", followed by a "Smart Docs" root and, when
        /// enabled, a "Version Packages" root holding those folder hierarchies.
        /// </summary>
        public JsonResult GetAllQueriesWithVPMHierarchy()
        {
            DebugLogger.LogStart("CommonController", "GetAllQueriesWithVPMHierarchy");

            List<ComboTreeQueryFolderTreeViewItem> vpmQueryFolders = null;
            bool exposeVPM = false;
            // The VPM branch runs only when the setting exists, parses and is true; a missing or
            // malformed value leaves it off.
            var exposeVpm = Boolean.TryParse(ConfigurationManager.AppSettings["TraceabilityMatrix.ExposeVPMInHmQueryType"], out exposeVPM);
            Task<ScItemCollection> vpmTask = null;
            if (exposeVpm && exposeVPM)
            {
                // Both hierarchy lookups start on pool threads so they run while the query tree is
                // fetched; their Result is read only after the query nodes are built.
                vpmTask = Task.Run(() => GetModuleSpecificHierarchy(FileType.VariantManagement));
            }
            Task<ScItemCollection> smTask = Task.Run(() => GetModuleSpecificHierarchy(FileType.SmartDocs));

            JsonResult result = null;
            var wiItemFolderCollection = GetAllQueriesFromService().Result;
            for (int i = 0; wiItemFolderCollection != null && i < wiItemFolderCollection.Count; i++)
            {
                if (wiItemFolderCollection[i].Name == "My Queries")
                {
                    wiItemFolderCollection.RemoveAt(i);
                    break;
                }
            }

            int counter = 0;
            ComboTreeQueryFolderTreeViewItem rootNode = new ComboTreeQueryFolderTreeViewItem();
            List<ComboTreeQueryFolderTreeViewItem> queryFolders = GetQueryFolderEjTreeGridViewItemCollection(wiItemFolderCollection, ref counter, -1, rootNode);
            // The VPM nodes are built before the Smart Docs nodes, so they take the lower ids, yet
            // they are appended last.
            if (vpmTask != null && vpmTask.Result != null)
            {
                ScItemCollection vpmItems = vpmTask.Result;
                // The extra increment leaves one unused id between the previous group and the new
                // root, which the builder numbers from the current counter.
                counter += 1;
                string rootName = FileType.VariantManagement.ToString();

                DebugLogger.LogStart("CommonController", "GetQueryFolderEjTreeGridViewItemCollection");
                // queryText is set to the FileType name, so every file node under this root
                // carries it in querytext.
                vpmQueryFolders = GetQueryFolderEjTreeGridViewItemCollection(vpmItems, ref counter, -1, rootName, "Version Packages");
                DebugLogger.LogEnd("CommonController", "GetQueryFolderEjTreeGridViewItemCollection");
            }
            // smTask is always started, so only a null hierarchy skips this block; an empty but
            // non-null hierarchy still yields a childless "Smart Docs" root.
            if (smTask != null && smTask.Result != null)
            {
                counter += 1;
                ScItemCollection smItems = smTask.Result;
                string rootName = FileType.SmartDocs.ToString();
                List<ComboTreeQueryFolderTreeViewItem> smQueryFolders = GetQueryFolderEjTreeGridViewItemCollection(smItems, ref counter, -1, rootName, "Smart Docs");
                if (smQueryFolders != null && smQueryFolders.Count > 0)
                {
                    if (queryFolders == null)
                        queryFolders = smQueryFolders;
                    else
                        queryFolders.AddRange(smQueryFolders);
                }
            }
            if (vpmQueryFolders != null && vpmQueryFolders.Count > 0)
            {
                if (queryFolders == null)
                    queryFolders = vpmQueryFolders;
                else
                    queryFolders.AddRange(vpmQueryFolders);
            }
            result = Json(queryFolders, JsonRequestBehavior.AllowGet);
            result.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("CommonController", "GetAllQueriesWithVPMHierarchy");
            return result;
        }

        /// <summary>
        /// Loads the folder explorer hierarchy for one module through FileManagementController,
        /// reusing this controller's context and token, and logs how long it took; on any error it
        /// logs and returns null.
        /// </summary>
        public ScItemCollection GetModuleSpecificHierarchy(FileType fileType)
        {
            DebugLogger.LogStart("CommonController", "GetModuleSpecificHierarchy");
            ScItemCollection items = null;
            // The enum name is used as the explorer root name, for example FileType.VariantManagement gives
            // "VPM".
            var rootName = fileType.ToString();

            //Adding Stopwatch for performance measurement
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                FileManagementController fController = new FileManagementController();
                fController.ControllerContext = this.ControllerContext;
                // Result blocks this thread until the hierarchy task ends, so its exceptions
                // arrive here wrapped in an AggregateException and are caught below.
                items = fController.GetAllFolderExplorerHierarchyTask(rootName, TokenKey, true, false, true, false, "").Result;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            // Stop Stopwatch
            stopwatch.Stop();
            // The elapsed time is logged even when the call failed, because the stopwatch is
            // stopped after the catch.
            DebugLogger.LogInfo(String.Format("Time taken to GetModuleSpecificHierarchy:{0} is:{1}", rootName, stopwatch.Elapsed));
            DebugLogger.LogEnd("CommonController", "GetModuleSpecificHierarchy");
            return items;
        }

        /// <summary>
        /// Converts a folder explorer hierarchy into nested tree nodes numbered from the shared id
        /// counter; at the top level a named root node is placed above all items. Returns either
        /// that single root or the list of nodes at this level.
        /// </summary>
        private List<ComboTreeQueryFolderTreeViewItem> GetQueryFolderEjTreeGridViewItemCollection(ScItemCollection itemCollection, ref int id, int parentid, string queryText, string rootFolderName)
        {
            DebugLogger.LogStart("CommonController", "GetQueryFolGetQueryFolderEjTreeGridViewItemCollectionderTreeViewItemCollection");
            List<ComboTreeQueryFolderTreeViewItem> items = new List<ComboTreeQueryFolderTreeViewItem>();
            List<ComboTreeQueryFolderTreeViewItem> docs = new List<ComboTreeQueryFolderTreeViewItem>();
            ComboTreeQueryFolderTreeViewItem readItem = new ComboTreeQueryFolderTreeViewItem();
            ComboTreeQueryFolderTreeViewItem rootItem = null;
            // Only the outermost call gets a root: recursive calls pass string.Empty as
            // rootFolderName and a real parent id.
            if (parentid == -1 && !string.IsNullOrEmpty(rootFolderName))
            {
                var hasChildren = itemCollection != null && itemCollection.Count > 0;
                rootItem = new ComboTreeQueryFolderTreeViewItem
                {
                    text = rootFolderName,
                    id = id,
                    parentid = parentid,
                    hasChildren = hasChildren,
                    value = "Folder",
                    children = null
                };
                // The root consumes one id, and every item at this level points at it as parent.
                parentid = id;
                id = id + 1;
                // An empty hierarchy still returns the root alone, with hasChildren false and no
                // children.
                if (itemCollection == null || itemCollection.Count == 0)
                {
                    items.Add(rootItem);
                }
            }
            if (itemCollection == null || itemCollection.Count == 0)
                return items;

            ComboTreeQueryFolderTreeViewItem docItem = null;
            // Ids follow source order, but folders go into items as they are met while files wait
            // in docs and are appended after all folders. For example, starting at id 5 with root
            // "Smart Docs" over [fileA, folderB containing fileC], the root gets 5, fileA 6,
            // folderB 7, fileC 8, and the root's children list folderB before fileA.
            for (int i = 0; i < itemCollection.Count; i++)
            {
                // Null entries are skipped without using an id.
                if (itemCollection[i] != null)
                {
                    if (itemCollection[i].IsFolder && itemCollection[i] is ScFolderItem)
                    {
                        ScFolderItem folderItem = itemCollection[i] as ScFolderItem;
                        readItem = new ComboTreeQueryFolderTreeViewItem()
                        {
                            text = folderItem.Name,
                            id = id,
                            parentid = parentid,
                            hasChildren = folderItem.hasChildren,
                            value = "Folder",
                            children = null
                        };
                        id = id + 1;
                        if (folderItem.hasChildren)
                        {
                            // The folder's id is passed as parent and the counter advances through
                            // its whole subtree, so the next sibling's id comes after all its
                            // descendants.
                            var items1 = GetQueryFolderEjTreeGridViewItemCollection(folderItem.Children, ref id, readItem.id, queryText, string.Empty);
                            // If the subtree yields no nodes, children stays null even though
                            // hasChildren came from the folder.
                            if (items1 != null && items1.Count > 0)
                            {
                                readItem.children = items1;
                            }
                        }
                        items.Add(readItem);
                    }
                    else
                    {
                        // Items that are neither ScFolderItem folders nor ScFileItem are dropped;
                        // an item flagged as folder but not an ScFolderItem gets in only if it is
                        // an ScFileItem.
                        if (itemCollection[i] is ScFileItem)
                        {
                            ScFileItem fileItem = itemCollection[i] as ScFileItem;
                            docItem = new ComboTreeQueryFolderTreeViewItem()
                            {
                                text = fileItem.Name,
                                id = id,
                                guid = fileItem.FileGuid.ToString(),
                                parentid = parentid,
                                value = fileItem.FileContentGuid.ToString(),
                                hasChildren = fileItem.hasChildren,
                                querytext = queryText,
                                tag = fileItem.RelServerPath
                            };
                            // value normally holds the content guid; when that is empty but the
                            // file guid is set, the file guid is used instead.
                            if (fileItem.FileContentGuid == Guid.Empty && fileItem.FileGuid != Guid.Empty)
                            {
                                docItem.value = docItem.guid;
                            }
                            docs.Add(docItem);
                            id = id + 1;
                        }
                    }
                }
            }
            if (docs != null && docs.Count > 0)
                items.AddRange(docs);

            if (rootItem != null)
            {
                if (items != null && items.Count > 0)
                {
                    rootItem.children = items;
                }
                List<ComboTreeQueryFolderTreeViewItem> rootItems = new List<ComboTreeQueryFolderTreeViewItem>();
                rootItems.Add(rootItem);
                DebugLogger.LogEnd("CommonController", "GetQueryFolderEjTreeGridViewItemCollection");
                return rootItems;
            }

            DebugLogger.LogEnd("CommonController", "GetQueryFolderEjTreeGridViewItemCollection");
            return items;
        }

        /// <summary>
        /// Builds a flat list for the jqx tree grid in which each node names its parent by
        /// ParentId, using ids supplied by the service; the ref counter is advanced per node but
        /// its value is never stored in a node.
        /// </summary>
        private List<BaselineCollectionComboGridModel> GetQueryFolderJqxTreeViewItemCollection(WIQueryFolderCollection folderCollection, ref int id,
            string parentid, List<BaselineCollectionComboGridModel> items)
        {
            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): Start");

            if (items == null)
                items = new List<BaselineCollectionComboGridModel>();

            BaselineCollectionComboGridModel treeItem = null;
            BaselineCollectionComboGridModel childTreeItem = null;

            if (folderCollection != null)
            {
                foreach (WIQueryFolder folder in folderCollection)
                {
                    // Dashes fill the CreatedBy and CreatedDate columns, which have no value for
                    // query folders or queries.
                    treeItem = new BaselineCollectionComboGridModel()
                    {
                        BaselineLabel = folder.Name,
                        Id = folder.id,
                        CreatedBy = "----------",
                        CreatedDate = "----------",
                        ParentId = parentid,
                        IsFolder = true,
                        IsQuery = true
                    };
                    id = id + 1;

                    // When hasChildren is false, subfolders are still walked, but anything found
                    // is attached to this folder's parent rather than to the folder.
                    if (folder.hasChildren)
                    {
                        GetQueryFolderJqxTreeViewItemCollection(folder.SubFolders, ref id, treeItem.Id, items);
                    }
                    else
                    {
                        GetQueryFolderJqxTreeViewItemCollection(folder.SubFolders, ref id, treeItem.ParentId, items);
                    }

                    // A folder's entries appear in the list after those of its subfolders, and the
                    // folder itself after its own queries, so children precede parents.
                    foreach (WIQueryItem item in folder.Queries)
                    {
                        childTreeItem = new BaselineCollectionComboGridModel()
                        {
                            BaselineLabel = item.Name,
                            Id = item.id,
                            ParentId = treeItem.Id,
                            CreatedBy = "----------",
                            CreatedDate = "----------",
                            IsQuery = true
                        };
                        id = id + 1;
                        items.Add(childTreeItem);
                    }

                    items.Add(treeItem);
                }
            }

            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): End");

            return items;
        }

        /// <summary>
        /// Requests the whole query folder tree from BaselineService; onlyFlat is sent as "True" or
        /// "False", the text bool.ToString produces. Returns null when the request or parsing
        /// fails.
        /// </summary>
        private async Task<WIQueryFolderCollection> GetAllQueriesFromService(bool onlyFlat = false)
        {
            DebugLogger.LogDebug("CommonController.GetAllQueriesFromService(): Start");

            WIQueryFolderCollection folderCollection = null;
            try
            {
                string serviceBaseUri = System.Configuration.ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceBaseUri);

                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(00, 10, 00);

                    // GetAsync is blocked on with Result while the body read below is awaited;
                    // callers in turn wait on this task's Result.
                    HttpResponseMessage response = client.GetAsync(serviceBaseUri + "/Services/BaselineService.svc/queries?onlyFlat=" + onlyFlat.ToString()).Result;
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        // ReadAsAsync picks a formatter from the reply's content type to build the
                        // folder collection.
                        folderCollection = await response.Content.ReadAsAsync<WIQueryFolderCollection>();
                        // Runs SetHasChildrenProperty on the parsed collection before it reaches
                        // the tree builders, which branch on each folder's hasChildren.
                        SetHasChildrenProperty(folderCollection);
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException != null ? ex.InnerException : ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.GetAllQueriesFromService(): End");

            return folderCollection;
        }

        /// <summary>
        /// Builds a flat combo-tree list linked by integer parentid, numbering folders and queries
        /// from the ref counter. For example, with counter 0 and parent -1, a folder "Shared" with
        /// hasChildren set, holding subfolder "Team" with query Q and its own query P, yields Q (3,
        /// parent 2), Team (2, parent 1), P (4, parent 1), Shared (1, parent -1) in that list
        /// order.
        /// </summary>
        private List<ComboTreeQueryFolderTreeViewItem> GetQueryFolderTreeViewItemCollection(WIQueryFolderCollection folderCollection, ref int id,
            int parentid, List<ComboTreeQueryFolderTreeViewItem> items)
        {
            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): Start");

            if (items == null)
                items = new List<ComboTreeQueryFolderTreeViewItem>();

            ComboTreeQueryFolderTreeViewItem treeItem = null;
            ComboTreeQueryFolderTreeViewItem childTreeItem = null;

            if (folderCollection != null)
            {
                foreach (WIQueryFolder folder in folderCollection)
                {
                    // Ids are pre-incremented, so each node takes counter+1 and the counter then
                    // equals the last id used.
                    treeItem = new ComboTreeQueryFolderTreeViewItem() { text = folder.Name, id = id + 1, parentid = parentid, hasChildren = folder.hasChildren, value = "Folder" };
                    id = id + 1;

                    if (folder.hasChildren)
                    {
                        GetQueryFolderTreeViewItemCollection(folder.SubFolders, ref id, treeItem.id, items);
                    }
                    else
                    {
                        GetQueryFolderTreeViewItemCollection(folder.SubFolders, ref id, treeItem.parentid, items);
                    }

                    // children is always an empty list here, since nodes are linked only through
                    // parentid.
                    if (treeItem.children == null)
                        treeItem.children = new List<ComboTreeQueryFolderTreeViewItem>();

                    foreach (WIQueryItem item in folder.Queries)
                    {
                        // A query node carries the service's query id in value and its text in
                        // querytext, while folder nodes carry "Folder" in value.
                        childTreeItem = new ComboTreeQueryFolderTreeViewItem() { text = item.Name, id = id + 1, parentid = treeItem.id, value = item.id, hasChildren = item.hasChildren, querytext = item.QueryText };
                        id = id + 1;
                        items.Add(childTreeItem);
                    }
                    items.Add(treeItem);
                }
            }

            DebugLogger.LogDebug("CommonController.GetQueryFolderTreeViewItemCollection(): End");
            return items;
        }
    }
}
