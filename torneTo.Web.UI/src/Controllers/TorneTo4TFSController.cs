/*
 * Forwards two entry points to another controller, builds sorted work-item-type data for a menu
 * partial view, and runs typeahead search across several search modules. SearchForTorneTo parses
 * the module list, starts one SearchForTypeahead task per module, then awaits them in order and
 * merges the completed results into one JSON response. SearchForTypeahead resolves a searchable
 * component by type, normalizes whitespace, queries by title and, except for the work-item type,
 * stamps each hit with a container id and URL taken from the WebAccessAreas app setting.
 * Exceptions are logged and yield empty or partial results instead of propagating.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.SessionState;

namespace torneTo.Web.UI.Controllers
{
    public class TorneTo4TFSController : BaseController
    {
        #region MainEntryPoints

        public ActionResult Index()
        {
            return RedirectToAction("Index", "PeldaDex4TFS", new { projectId = "" });
        }

        public ActionResult IgExternalCommand(string sUrl, string cName, string pName, string tName, string id)
        {
            // The query values pass through unchanged, with projectId sent as an empty string.
            return RedirectToAction("IgExternalCommand", "PeldaDex4TFS", new { projectId = "", sUrl = sUrl, cName = cName, pName = pName, tName = tName, id = id });
        }

        public ActionResult NewWorkItemMenu()
        {
            DebugLogger.LogDebug("TorneTo4TFSController.NewWorkItemMenu(): Start");

            DashboardConfigData dashboardConfigData = new DashboardConfigData();
            dashboardConfigData.ServerName = TfsServerURL;
            dashboardConfigData.ProjectName = ProjectName;
            dashboardConfigData.CollectionName = ProjectCollectionName;
            // A null team name becomes an empty string, so the view never receives null here.
            dashboardConfigData.TeamName = string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName;
            // WorkItemTypes stays unset when either the project info or its type list is missing.
            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                // ToList makes a new list, so the in-place Sort below does not reorder the
                // project's own collection.
                dashboardConfigData.WorkItemTypes = TfsProjectInfo.WorkItemTypes.ToList();
                dashboardConfigData.WorkItemTypes.Sort();
            }
            ViewData["WorkItemsConfigData"] = dashboardConfigData;

            DebugLogger.LogDebug("TorneTo4TFSController.NewWorkItemMenu(): End");
            return PartialView();
        }
        #endregion MainEntryPoints

        /// <summary>
        /// Search for SearchItemCollection and asign corresponding subNav containerId and controller url 
        /// </summary>
        /// <param name="searchItem">Search item</param>
        /// <returns>list of SearchItemCollection with containerId nad controller url</returns>
        public async Task<JsonResult> SearchForTorneTo(string searchItem, string modules)
        {
            DebugLogger.LogDebug("TorneTo4TFSController.SearchForTorneTo() :: Start");

            IDictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            SearchItemCollection searchResults = new SearchItemCollection();
            try
            {
                // modules is a comma-separated list of "key/map" pairs, e.g.
                // "ALM/almMap,Test/testMap" yields two entries. A null string, an item without
                // '/', or a repeated key throws before any search starts, and the catch below
                // leaves the result empty.
                foreach (string item in modules.Split(','))
                {
                    string[] temp = item.Split('/');
                    keyValuePairs.Add(temp[0], temp[1]);
                }
                // Every search is started here, before any is awaited, so the module searches can
                // overlap.
                List<Task<SearchItemCollection>> tasks = keyValuePairs.Select(task => SearchForTypeahead(searchItem, task.Key, task.Value)).ToList();
                foreach (var task in tasks)
                {
                    // If an awaited task faults, the exception jumps to the catch and the results
                    // of the tasks after it are not added.
                    await task;
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        searchResults.AddRange(task.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("TorneTo4TFSController.SearchForTorneTo() :: End");
            return Json(searchResults, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Search for a given item service name only
        /// </summary>
        /// <param name="searchItem">Search text</param>
        /// <param name="searchType">service type (ALM, SecurityManagement, UserManagement, TestManagement, Test, TorneTo)</param>
        /// <param name="searchTypeMap">Type of the search map.</param>
        /// <returns>collection of search result items</returns>
        public async Task<SearchItemCollection> SearchForTypeahead(string searchItem, string searchType, string searchTypeMap)
        {
            DebugLogger.LogDebug("TorneTo4TFSController.SearchForTypeahead() :: Start");

            ISearchableComponent component = UIUtility.GetSearchableComponent(searchType, ControllerContext);
            SearchItemCollection searchItems = new SearchItemCollection();
            try
            {
                if (component != null)
                {
                    // Empty search text returns an empty collection without querying the
                    // component.
                    if (string.IsNullOrEmpty(searchItem))
                    {
                        return searchItems;
                    }
                    else
                    {
                        // Runs of whitespace collapse to one space, e.g. "bug \t  fix" becomes
                        // "bug fix".
                        searchItem = System.Text.RegularExpressions.Regex.Replace(searchItem, @"\s+", " ");
                    }
                    searchItems = await component.SearchByTitle(searchItem, searchType) ?? new SearchItemCollection();

                    // Work-item results keep their own container and URL; other types get the area
                    // metadata mapped from searchTypeMap.
                    if (searchType != "torneToWebTfsWorkItem")
                    {
                        searchItems = addMetaDataToCollection(searchItems, searchTypeMap);
                    }
                }
                // SearchByTitle may yield null, in which case an empty collection is used instead.
                if (searchItems == null || searchItems.Count == 0)
                {
                    DebugLogger.LogDebug("TorneTo4TFSController.SearchForTypeahead() :: Not found from service");
                }
            }
            catch (AggregateException ae)
            {
                // Logs the first inner exception when there is one, since that holds the actual
                // failure.
                DebugLogger.LogError(ae.InnerException ?? ae);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("TorneTo4TFSController.SearchForTypeahead() :: End"); ;
            return searchItems;
        }

        /// <summary>
        /// Scans the nodes in order and stops at the first id equal to teamGuid, copying its Name
        /// into tName; without a match, tName keeps its incoming value and false is returned.
        /// </summary>
        private bool TeamFound(ProjectNodeCollection teamNodeCollection, string teamGuid, ref string tName)
        {
            bool found = false;
            if (teamNodeCollection != null)
            {
                for (int i = 0; i < teamNodeCollection.Count; i++)
                {
                    if (teamNodeCollection[i].id == teamGuid)
                    {
                        tName = teamNodeCollection[i].Name;
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// WebAccessAreas holds '#'-separated groups of '|'-separated fields: index 1 is the
        /// project id, 2 the controller, 3 the action, 4 the container id and 5 the key compared
        /// with searchType. The first matching group wins, so with "x|p1|Ctrl|Act|c1|almMap" and
        /// searchType "almMap" every item gets container "c1" and the Ctrl/Act URL for project p1.
        /// Each group needs at least six fields.
        /// </summary>
        private SearchItemCollection addMetaDataToCollection(SearchItemCollection itemCollection, string searchType)
        {
            string scheme = this.Url.RequestContext.HttpContext.Request.Url.Scheme;
            string settingsString = WebConfigurationManager.AppSettings["WebAccessAreas"];
            string accessAreaId = string.Empty;
            string accessAreaUrl = string.Empty;
            string[] settingGroups = settingsString.Split('#');
            if (settingGroups != null && settingGroups.Length > 0)
            {
                foreach (string settingGroup in settingGroups)
                {
                    string[] settings = settingGroup.Split('|');
                    if (searchType == settings[5])
                    {
                        accessAreaId = settings[4];
                        // Passing the request's scheme makes Url.Action return an absolute URL
                        // rather than a relative path.
                        accessAreaUrl = this.Url.Action(settings[3], settings[2], new { projectId = settings[1] }, scheme);
                        break;
                    }
                }
            }
            // Items are changed in place, and when no group matched, both fields are set to empty
            // strings.
            foreach (SearchItem item in itemCollection)
            {
                item.ComponentContainerId = accessAreaId;
                item.ComponentUrl = accessAreaUrl;
            }
            return itemCollection;
        }
    }
}
