/*
 * Serves the "all links" panel for a work item. ViewAllLinks renders the AllLinks partial view,
 * passing caller settings and per-action permission flags through ViewBag.
 * PopulateAllLinksControlListView fetches the item's links through WorkItemManagementController,
 * removes excluded ids, aligns work item type casing with the project's type names, and returns
 * the result as Kendo DataSourceResult JSON.
 */
#region [Using directives...]
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
#endregion


namespace torneTo.Web.UI.Controllers
{
    public class AllLinksController : BaseController
    {
        /// <summary>
        /// This will get called from Client (torneTo.js) to populate all linnks of a workitem into All Links Control
        /// </summary>
        /// <param name="workItemId">Work item id for which links should be fetch</param>
        /// <param name="workItemIdsToExclude">List of work item ids which are selected and should not be in list of links</param>
        /// <returns>Ajax call respose</returns>
        public ActionResult ViewAllLinks(int workItemId, string workItemIdsToExclude, bool isHideItemSelfDetails, bool isShowLinkType, bool adjustListViewHeightAuto, string containerId, string componentName, bool convertListViewToTableView, string[] linkToolbarOptions)
        {
            DebugLogger.LogDebug("AllLinksController.ViewAllLinks(): Start");
            ViewBag.MockUpWorkItemId = workItemId;
            ViewBag.ControlId = containerId;
            ViewBag.ComponentName = componentName;
            ViewBag.workItemIdsToExclude = workItemIdsToExclude;
            ViewBag.isHideItemSelfDetails = isHideItemSelfDetails;
            ViewBag.isShowLinkType = isShowLinkType;
            ViewBag.adjustListViewHeightAuto = adjustListViewHeightAuto;

            // Every link action starts enabled, so a null license or any non-stakeholder license
            // sees all actions; ListViewToggle simply follows the caller's flag.
            ViewBag.LinkNew = true; ViewBag.LinkExisting = true; ViewBag.LinkRefresh = true; ViewBag.LinkOpen = true; ViewBag.LinkDelete = true; ViewBag.LinkAnalyzeWorkItem = true; ViewBag.ListViewToggle = convertListViewToTableView; ;
            // Restrictions apply only to a StakeHolder license whose StakeHolderOperations is set;
            // a stakeholder with null operations keeps every action enabled.
            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.StakeHolder && LicenseInformation.StakeHolderOperations != null)
            {
                // Deny first, then allow: each flag is switched back on only when its feature
                // string is granted below, so a null sfo leaves these actions off.
                ViewBag.LinkNew = false; ViewBag.LinkExisting = false; ViewBag.LinkRefresh = false;
                ViewBag.LinkOpen = false; ViewBag.LinkDelete = false; ViewBag.LinkAnalyzeWorkItem = false;

                StakeHolderFeaturesAndOperations sfo = GetStakeHolderOperations("torneTo.Web.AllLinkPlugin");

                if (sfo != null)
                {
                    // Feature names are matched with case-sensitive string.Equals, so a grant that
                    // differs only in casing does not enable the action.
                    if (sfo.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.AllLinkPlugin.New"))) ViewBag.LinkNew = true;
                    if (sfo.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.AllLinkPlugin.Existing"))) ViewBag.LinkExisting = true;
                    if (sfo.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.AllLinkPlugin.Refresh"))) ViewBag.LinkRefresh = true;
                    if (sfo.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.AllLinkPlugin.Open"))) ViewBag.LinkOpen = true;
                    if (sfo.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.AllLinkPlugin.Delete"))) ViewBag.LinkDelete = true;
                    if (sfo.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.AllLinkPlugin.AnalyzeWorkItem"))) ViewBag.LinkAnalyzeWorkItem = true;
                }

                // The analyze flag is only ever set to true here, so granting it under either the
                // AllLinkPlugin feature or the ImpactAnalyzer feature is enough.
                StakeHolderFeaturesAndOperations impactanalysisStakeHolder = GetStakeHolderOperations("torneTo.Web.ImpactAnalyzer");

                if (impactanalysisStakeHolder != null)
                {
                    if (impactanalysisStakeHolder.AllowedFeatures.Any(x => x.Equals(@"torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem"))) ViewBag.LinkAnalyzeWorkItem = true;
                }
            }
            DebugLogger.LogDebug("AllLinksController.ViewAllLinks(): End");

            return PartialView("AllLinks");
        }

        /// <summary>
        /// This function will read all links of given work item and populate in kendo listview control
        /// </summary>
        /// <param name="workItemId">Work Item id whose links should be fetched</param>
        /// <param name="componentName">Name of the calling component</param>
        /// <returns>Kendo Json result</returns>
        public ActionResult PopulateAllLinksControlListView([DataSourceRequest] DataSourceRequest dataSourceRequest, string workItemId, string workItemsToExclude, string componentName, bool getLinksFromWorkitem)
        {
            DebugLogger.LogDebug("AllLinksController.PopulateAllLinksControlListView() :: Start");

            LinkedWorkItemCollectionModel LinkedWorkItemCollectionObject = new LinkedWorkItemCollectionModel();

            // With no id, an empty collection still goes through ToDataSourceResult, so the list
            // view gets a well-formed empty result instead of an error.
            if (string.IsNullOrEmpty(workItemId))
            {
                DataSourceResult dataObject = LinkedWorkItemCollectionObject.ToDataSourceResult(dataSourceRequest);
                JsonResult result = Json(dataObject);

                // Raising MaxJsonLength keeps JavaScriptSerializer from rejecting responses larger
                // than its default limit when an item has many links.
                result.MaxJsonLength = int.MaxValue;
                DebugLogger.LogDebug("AllLinksController.PopulateAllLinksControlListView() :: End");

                return result;
            }

            WorkItemManagementController wc = new WorkItemManagementController();

            // The borrowed controller gets this request's context, so it works on the same HTTP
            // request as this action.
            wc.ControllerContext = this.ControllerContext;

            // The as cast yields null if Data is not a LinkedWorkItemCollectionModel; in that case
            // the exclusion and casing steps below are skipped.
            LinkedWorkItemCollectionObject = wc.GetAllLinkedWorkItems(workItemId, componentName, getLinksFromWorkitem).Data as LinkedWorkItemCollectionModel;

            if (LinkedWorkItemCollectionObject != null && !String.IsNullOrEmpty(workItemsToExclude))
            {
                // The ids are comma-separated, for example "12,40". Convert.ToInt32 throws
                // FormatException on an empty or non-numeric entry, such as the middle entry of
                // "12,,40".
                List<string> workItemIdList = new List<string>(workItemsToExclude.Split(','));
                for (int idx = 0; idx < workItemIdList.Count; idx++)
                {
                    int workItemIdToRemove = Convert.ToInt32(workItemIdList[idx]);
                    // FindIndex returns only the first match, so each listed id removes at most
                    // one entry; "5,5" removes up to two entries with id 5.
                    int linkedWorkItemToRemove = LinkedWorkItemCollectionObject.FindIndex(0,
                       delegate (LinkedWorkItemModel x) { return x.WorkItemId == workItemIdToRemove; });

                    if (linkedWorkItemToRemove >= 0)
                    {
                        LinkedWorkItemCollectionObject.RemoveAt(linkedWorkItemToRemove);
                    }
                }
            }

            if (LinkedWorkItemCollectionObject != null && LinkedWorkItemCollectionObject.Count > 0)
            {
                List<string> workItemTypeList = new List<string>();
                // Without project info the type list stays empty, and the loop below changes
                // nothing.
                if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
                {
                    workItemTypeList = TfsProjectInfo.WorkItemTypes.ToList();
                }

                // Each linked item's type is replaced by the project's spelling when the two match
                // only if case is ignored. For example, "user story" becomes "User Story". An
                // exact match is left as it is.
                for (int idx = 0; idx < LinkedWorkItemCollectionObject.Count; idx++)
                {
                    for (int witIdx = 0; witIdx < workItemTypeList.Count; witIdx++)
                    {
                        var linkedWorkItemType = LinkedWorkItemCollectionObject[idx].WorkItemType;
                        var wit = workItemTypeList[witIdx];
                        if (string.Compare(linkedWorkItemType, wit, StringComparison.CurrentCultureIgnoreCase) == 0 && string.Compare(linkedWorkItemType, wit, StringComparison.CurrentCulture) != 0)
                        {
                            LinkedWorkItemCollectionObject[idx].WorkItemType = workItemTypeList[witIdx];
                            break;
                        }
                    }
                }
            }

            // Kendo applies the request's paging, sorting and filtering to the remaining items.
            DataSourceResult dataSourceResult = LinkedWorkItemCollectionObject.ToDataSourceResult(dataSourceRequest);
            JsonResult jsonResult = Json(dataSourceResult);

            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug("AllLinksController.PopulateAllLinksControlListView() :: End");

            return jsonResult;
        }


    }
}
