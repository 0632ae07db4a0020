/*
 * Runs work-item searches against the project, diagram and Alice services and returns their
 * results. Each search resolves an IWIManagment component by name, calls its Before hook, calls
 * the service through Get or Post, calls the After hook on the answer, and returns the answer
 * serialized as JSON. All service calls go through Send, which returns null on any failure.
 * Deserialize turns that null into a null object, the hooks receive it as it is, and JsonConvert
 * writes it as the string "null". The search and suggestion members read those strings back
 * through Found, where "null" becomes an empty result list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Work-item searches (by query, title, ids, creation date) through the project service, run
    /// around the calling module's work-item hooks. The searches answer the found items as a JSON
    /// string; the caller creates it with its own controller context. As the work-item component
    /// it also serves the work-item suggestions and the workspace search.
    /// </summary>
    public class WorkItemManagementController : BaseController, ISearchableComponent, ISuggestionComponent
    {
        /// <summary>
        /// The booleans go into the URL as bool.ToString() gives them, "True" or "False".
        /// </summary>
        public string GetWorkItemsByQuery(string query, string componentName, bool isCheckForModules, string[] supportedFileTypes, bool transformToList = true,
            bool getAssignedToDisplayNames = true, bool shouldGetUpdateId = true, bool useCacheUpdates = true)
        {
            // The ?. calls below skip the hooks when no component is found, and the search still
            // runs.
            IWIManagment component = UIUtility.GetWIManagementComponent(componentName, ControllerContext);
            component?.BeforeGetWorkItemsByQuery(query);
            // A null query is sent as an empty queryGuid; FileTypesParam sends the file types as
            // an escaped JSON array.
            WorkItemInfoCollection workItems = Get<WorkItemInfoCollection>("/Services/ProjectService.svc/queries?queryGuid=" + Uri.EscapeDataString(query ?? string.Empty)
                + "&isCheckForModules=" + isCheckForModules + "&supportedfiletypes=" + FileTypesParam(supportedFileTypes) + "&transformToList=" + transformToList
                + "&getAssignedToDisplayNames=" + getAssignedToDisplayNames + "&shouldGetUpdateId=" + shouldGetUpdateId + "&useCacheUpdates=" + useCacheUpdates);
            // When the call failed, the hook receives null.
            component?.AfterGetWorkItemsByQuery(workItems);
            return JsonConvert.SerializeObject(workItems);
        }

        public string GetWorkItemByTitle(string title, string componentName, bool isCheckForModules, string[] supportedFileTypes, bool useCacheUpdates = true)
        {
            IWIManagment component = UIUtility.GetWIManagementComponent(componentName, ControllerContext);
            component?.BeforeGetWorkItemByTitle(title);
            // A null title is sent as an empty string.
            WorkItemInfoCollection workItems = Get<WorkItemInfoCollection>("/Services/ProjectService.svc/workitemsbytitle?title=" + Uri.EscapeDataString(title ?? string.Empty)
                + "&isCheckForModules=" + isCheckForModules + "&supportedfiletypes=" + FileTypesParam(supportedFileTypes) + "&useCacheUpdates=" + useCacheUpdates);
            component?.AfterGetWorkItemByTitle(workItems);
            return JsonConvert.SerializeObject(workItems);
        }

        /// <summary>The items at their latest revisions, or at the given ones when revisions are named.</summary>
        public string GetWorkItemByIds(List<int> workItemIds, string componentName, string customData = "", bool isCheckForModules = false, string[] supportedFileTypes = null,
            List<int> revisions = null, bool useCacheUpdates = true)
        {
            IWIManagment component = UIUtility.GetWIManagementComponent(componentName, ControllerContext);
            // Whether revisions is null chooses both the hook pair and the endpoint below.
            if (revisions == null)
                component?.BeforeGetWorkItemByIds(workItemIds, customData);
            else
                component?.BeforeGetWorkItemByRevisions(workItemIds, revisions, customData);
            // The body is a list of { WorkItemId } objects, serialized by PostAsJsonAsync;
            // workItemIds must not be null.
            WorkItemInfoCollection workItems = revisions == null
                ? Post<WorkItemInfoCollection>("/Services/ProjectService.svc/GetWorkItemInfoCollection?isCheckForModules=" + isCheckForModules + "&supportedfiletypes=" + FileTypesParam(supportedFileTypes)
                    + "&withPagesInfo=false&shouldGetUpdateId=false&useCacheUpdates=" + useCacheUpdates + "&unsortedWorkItem=false", workItemIds.Select(id => new { WorkItemId = id }))
                : Post<WorkItemInfoCollection>("/Services/ProjectService.svc/GetWorkItemsInfoCollectionByRevisions?fetchLevel=" + ServerElementFetchLevel.BasicProps
                    + "&doNotGetAssignedToDetails=false&withPagesInfo=false&setWorkItemUpdateIdProp=true&setUpdateIdRevisedDate=false",
                    workItemIds.Select((id, i) => new { WorkItemId = id, RevisionNumber = revisions[i] }));
            if (revisions == null)
                component?.AfterGetWorkItemByIds(workItems, customData);
            else
                component?.AfterGetWorkItemByRevisions(workItems, customData);
            return JsonConvert.SerializeObject(workItems);
        }

        public string GetWorkItemByCreatedDate(int year, int month, int day, string componentName, bool isCheckForModules, string[] supportedFileTypes)
        {
            IWIManagment component = UIUtility.GetWIManagementComponent(componentName, ControllerContext);
            component?.BeforeGetWorkItemByCreateDate();
            // The date parts are sent unchecked, and the service decides what an impossible date
            // yields.
            WorkItemInfoCollection workItems = Get<WorkItemInfoCollection>("/Services/ProjectService.svc/workitemsbycreatDate?year=" + year + "&month=" + month + "&day=" + day
                + "&isCheckForModules=" + isCheckForModules + "&supportedfiletypes=" + FileTypesParam(supportedFileTypes));
            component?.AfterGetWorkItemByCreateDate(workItems);
            return JsonConvert.SerializeObject(workItems);
        }

        /// <summary>The named fields of each item; the service takes the reference names joined by ", ".</summary>
        public UpdateWorkItemCollection GetWorkItemsDetails(List<int> workItemIds, List<string> fieldReferenceNames)
        {
            // For example, ["System.Title", "System.State"] is sent as "System.Title,
            // System.State", escaped; null names send an empty refName, and a failed call returns
            // an empty collection.
            return Post<UpdateWorkItemCollection>("/Services/ProjectService.svc/workitem/workitemsdetails?refName="
                + Uri.EscapeDataString(string.Join(", ", fieldReferenceNames ?? new List<string>())), workItemIds) ?? new UpdateWorkItemCollection();
        }

        /// <summary>A query's items with the named fields and the query's type, for the dynamic prompts (AliceService queriesDP).</summary>
        public string GetWorkItemsByQueryDP(string query, string queryText, WorkItemPropertiesCollection fieldRefNames, string componentName, bool isCheckForModules,
            string[] supportedFileTypes, bool transformToList = true, bool getAssignedToDisplayNames = true)
        {
            // The field names travel as a JSON string inside the posted object, not as a nested
            // object.
            var queryInfo = new QueryDPInfo
            {
                QueryGuid = query,
                QueryText = queryText,
                FieldRefNames = JsonConvert.SerializeObject(fieldRefNames),
                IsCheckForModules = isCheckForModules,
                SupportedFileTypes = FileTypesParam(supportedFileTypes),
                TransformToList = transformToList,
                GetAssignedToDisplayNames = getAssignedToDisplayNames
            };
            // The service's JSON is returned untouched, or null when the call fails.
            return Send("/Services/AliceService.svc/queriesDP", queryInfo, true);
        }

        /// <summary>
        /// The items linked to a work item (DiagramService GetAllLinks, for the component's file kind),
        /// as the links list shows them; the data is null when the call fails.
        /// </summary>
        public JsonResult GetAllLinkedWorkItems(string workItemId, string componentName, bool getLinksFromWorkitem)
        {
            IWIManagment component = UIUtility.GetWIManagementComponent(componentName, ControllerContext);
            component?.BeforeGetAllLinkedWorkItemsWithPage(workItemId);
            // A component with no file type sends FileType.None by name.
            string fileType = UIUtility.GetFileTypesByComponent(componentName);
            AllLinkInfoParam allLinks = Get<AllLinkInfoParam>("/Services/DiagramService.svc/Diagram/" + Uri.EscapeDataString(workItemId ?? string.Empty)
                + "/GetAllLinks?isDescImage=false&fileType=" + (string.IsNullOrEmpty(fileType) ? FileType.None.ToString() : fileType) + "&getLinksFromWorkItem=" + getLinksFromWorkitem);
            LinkedWorkItemCollectionModel linkedWorkItems = null;
            // When the call fails, the After hook is skipped and the JSON data is null.
            if (allLinks != null)
            {
                component?.AfterGetAllLinkedWorkItemsWithPage(allLinks);
                linkedWorkItems = new LinkedWorkItemCollectionModel();
                foreach (LinkInfo link in allLinks.LinkInfoCollection ?? new LinkInfoCollection())
                {
                    // A link without item info is still listed, with the item fields left at their
                    // defaults.
                    WorkItemInfo item = link.LinkedWorkItemInfo ?? new WorkItemInfo();
                    linkedWorkItems.Add(new LinkedWorkItemModel
                    {
                        RelatedWorkItemId = link.RelatedWorkItemId,
                        LinkType = link.LinkType,
                        WorkItemId = item.WorkItemId,
                        RevisionNumber = item.RevisionNumber,
                        WorkItemTitle = item.WorkItemTitle,
                        WorkItemType = item.WorkItemType,
                        WorkItemColorCode = item.WorkItemColorCode,
                        State = item.State,
                        RevisedDate = item.RevisedDate,
                        AreaPath = item.AreaPath,
                        Iteration = item.Iteration
                    });
                }
            }
            return Json(linkedWorkItems, JsonRequestBehavior.AllowGet);
        }

        /// <summary>The workspace search: the items whose title holds the text.</summary>
        public Task<SearchItemCollection> SearchByTitle(string searchItem, string searchableComponemtName)
        {
            // The search passes no component name and ignores searchableComponemtName.
            return Found<SearchItemCollection>(GetWorkItemByTitle(searchItem, null, false, null));
        }

        public Task<WorkItemSearchResultCollection> SuggestByTitle(string searchItem)
        {
            return Found<WorkItemSearchResultCollection>(GetWorkItemByTitle(searchItem, null, false, null));
        }

        public Task<WorkItemSearchResultCollection> SuggestById(string searchItem)
        {
            // int.Parse throws on text that is not a whole number, so the exception leaves this
            // method instead of becoming a faulted task.
            return Found<WorkItemSearchResultCollection>(GetWorkItemByIds(new List<int> { int.Parse(searchItem) }, null));
        }

        /// <summary>The found items as search results (each its id, title and type), in the collection the caller answers.</summary>
        private static Task<T> Found<T>(string workItems) where T : List<SearchItem>, new()
        {
            // T must be a List<SearchItem> with a parameterless constructor, so both result
            // collection types can be filled here.
            var found = new T();
            // The "null" string from a failed search gives an empty list; Id and ItemUrl both hold
            // the work item id.
            found.AddRange((JsonConvert.DeserializeObject<WorkItemInfoCollection>(workItems) ?? new WorkItemInfoCollection())
                .Select(item => new SearchItem { Id = item.WorkItemId.ToString(), ItemUrl = item.WorkItemId.ToString(), Title = item.WorkItemTitle, SubTitle = item.WorkItemType }));
            // The work is already done synchronously, and the task is returned completed.
            return Task.FromResult(found);
        }

        private static string FileTypesParam(string[] supportedFileTypes)
        {
            // Null sends an empty parameter; ["a", "b"] becomes the escaped JSON array
            // %5B%22a%22%2C%22b%22%5D.
            return supportedFileTypes == null ? string.Empty : Uri.EscapeDataString(JsonConvert.SerializeObject(supportedFileTypes));
        }

        private T Get<T>(string path) where T : class => Deserialize<T>(Send(path, null, false));

        private T Post<T>(string path, object body) where T : class => Deserialize<T>(Send(path, body, true));

        /// <summary>
        /// An empty or null answer yields null without calling the JSON parser.
        /// </summary>
        private static T Deserialize<T>(string json) where T : class => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);

        /// <summary>The service's JSON answer; null when the call fails (logged).</summary>
        private string Send(string path, object body, bool post)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every call carries the current session's TokenKey.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // A ten-minute timeout allows for long searches over large projects.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // The base address is read from the ServiceAddress app setting on each call.
                    string url = ConfigurationManager.AppSettings["ServiceAddress"] + path;
                    HttpResponseMessage response = post ? client.PostAsJsonAsync(url, body).Result : client.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                        return response.Content.ReadAsStringAsync().Result;
                    // A non-success status is logged with its path and falls through to return
                    // null.
                    DebugLogger.LogError("WorkItemManagementController: " + path + " answered " + response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return null;
        }
    }
}
