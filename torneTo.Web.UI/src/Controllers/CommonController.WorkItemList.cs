/*
 * Serves MVC actions behind the work item pickers and dialogs. Field metadata is fetched per work
 * item type, filtered for visibility, sorted by name and returned as a serialized dictionary. Work
 * item lists are fetched through a WorkItemManagementController that shares this controller's
 * context; its JSON string output is deserialized, stamped with an epoch-millisecond revised date,
 * and paged by Kendo. Approver and reviewer users are read from chosen work item fields into two
 * lists, with CheckForDublicateUser keeping each user in at most one. The remaining actions only
 * fill ViewBag and return partial views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR;
using System.Web.Configuration;
using System.Web.Mvc;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System.Web.Hosting;
using System.Security.Principal;
using System.Security;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// This action gets work item fields grouped with respect to work item types
        /// </summary>
        /// <param name="getHiddenFields">True to get hidden fields else false</param>
        /// <returns>Json containing work item types and respective fields</returns>
        public async Task<ActionResult> GetWorkItemFieldsWithWorkItemTypes(bool getHiddenFields, List<WorkItemFieldsInfo> lstHiddenFieldsToFetch, bool removeAllowedValues = false,bool getMultiValueControlBindingInfo = false)
        {
            DebugLogger.LogDebug("CommonController.GetWorkItemFieldsWithWorkItemTypes(): Start");
            // The core task is waited on through Result, so the field lookup finishes before any
            // filtering starts and the action runs synchronously.
            Dictionary<string, List<WorkItemFieldsInfo>> workItemTypesAndIDICFieldsInfo = GetWorkItemTypesAndFieldsInfoCore(getMultiValueControlBindingInfo).Result;
            // A missing setting counts as "false"; when the setting is true, hidden fields are
            // returned whatever the caller asked. A value that is not a boolean makes bool.Parse
            // throw.
            if (bool.Parse(WebConfigurationManager.AppSettings["EnableMetaTemplateWorkItemHiddenFields"] ?? "false"))
            {
                if (!getHiddenFields)
                {
                    getHiddenFields = true;
                    DebugLogger.LogDebug(" Enable the filter setting from Web.config to get Hidden Fields from WorkItemFieldsWithRespectToWorkItemType");
                }
            }

            Dictionary<string, List<WorkItemFieldsInfo>> workItemTypesAndIDICFields = new Dictionary<string, List<WorkItemFieldsInfo>>();
            if (workItemTypesAndIDICFieldsInfo != null)
            {
                foreach (KeyValuePair<string, List<WorkItemFieldsInfo>> item in workItemTypesAndIDICFieldsInfo)
                {
                    if (item.Value != null)
                    {
                        var originalFields = item.Value;
                        List<WorkItemFieldsInfo> fields = item.Value;
                        if (!getHiddenFields)
                        {
                            // Keeps fields shown on the UI plus those bound to a multi-value
                            // control, even when hidden.
                            fields = fields.FindAll(x => x.IsVisibleOnUI || x.isBindedWithMultiValueControl).ToList();
                            // Adds back requested hidden fields by reference name, skipping names
                            // absent from the type or already kept. For example, kept [A, B] with
                            // requested [C, B] and C hidden gives [A, B, C].
                            if (lstHiddenFieldsToFetch != null && lstHiddenFieldsToFetch.Count > 0)
                            {
                                for (int iStart = 0; iStart < lstHiddenFieldsToFetch.Count; iStart++)
                                {
                                    var fieldParam = lstHiddenFieldsToFetch[iStart];
                                    var field = originalFields.Find(f => String.Compare(f.ReferenceName, fieldParam.ReferenceName, StringComparison.CurrentCulture) == 0);
                                    if (field != null)
                                    {
                                        if (!fields.Exists(f => String.Compare(f.ReferenceName, field.ReferenceName, StringComparison.CurrentCulture) == 0))
                                        {
                                            fields.Add(field);
                                        }
                                    }
                                }
                            }
                        }
                        // Sorting always yields a new list, but its elements are the same field
                        // objects returned by the core lookup.
                        var sortedFields = fields.OrderBy(A => A.Name).ToList();
                        if (removeAllowedValues)
                        {
                            // remove allowed values since it is not required on client side
                            // There are some fields which have a lot of AllowedValues which are not required on client side
                            // At the end of the grid there is a dummy field with no WorkItemFieldInfo, hence this check is used.
                            for (int i = 0; i < sortedFields.Count - 1; i++)
                            {
                                // The Count - 1 bound clears indexes 0 to Count - 2. With 5
                                // fields, indexes 0–3 lose their allowed values and index 4 keeps
                                // them; with one field nothing is cleared.
                                WorkItemFieldsInfo field = sortedFields[i];
                                if (field != null)
                                {
                                    if (field.AllowedValues != null && field.AllowedValues.Count > 0)
                                    {
                                        // This replaces the list on the shared field object
                                        // itself, not on a copy.
                                        sortedFields[i].AllowedValues = new List<string>();
                                    }
                                }
                            }
                        }
                        // Types whose field list is null are left out of the response. Keys come
                        // from a dictionary, so Add never meets a duplicate.
                        workItemTypesAndIDICFields.Add(item.Key, sortedFields);
                    }
                }
            }
            // The dictionary is serialized to a string and then wrapped again by Json, so the
            // client must parse jsonResult a second time.
            var result = Json(new { jsonResult = CommonUtility.Serialize<Dictionary<string, List<WorkItemFieldsInfo>>>(workItemTypesAndIDICFields) }, JsonRequestBehavior.AllowGet);
            DebugLogger.LogDebug("CommonController.GetWorkItemFieldsWithWorkItemTypes(): End");
            return result;
        }

        /// <summary>
        /// Passes the container id and display flags to the dialog partial view through ViewBag.
        /// </summary>
        public ActionResult LinkToExistingWIDialogPlugin(string containerId, bool withWindow, bool showGridLabel, bool showPanelBar)
        {
            DebugLogger.LogDebug("CommonController.LinkToExistingWIDialogPlugin(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.withWindow = withWindow;
            ViewBag.showGridLabel = showGridLabel;
            ViewBag.showPanelBar = showPanelBar;
            DebugLogger.LogDebug("CommonController.LinkToExistingWIDialogPlugin(): End");
            return PartialView();
        }

        /// <summary>
        /// Like the dialog plugin, but also gives the view the tree grid code and the current date
        /// pattern.
        /// </summary>
        public ActionResult LinkToExistingWIPartialView(string containerId, bool withWindow, bool showGridLabel, bool showPanelBar)
        {
            DebugLogger.LogDebug("CommonController.LinkToExistingWIPartialView(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.withWindow = withWindow;
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            ViewBag.showGridLabel = showGridLabel;
            ViewBag.showPanelBar = showPanelBar;
            ViewBag.DateFormat = GetDatePattern();
            DebugLogger.LogDebug("CommonController.LinkToExistingWIPartialView(): End");
            return PartialView();
        }

        /// <summary>
        /// Only one search is run, picked in this order: query, then title, then ids, then a full
        /// created date. If none applies, the empty collection is paged and returned.
        /// </summary>
        public ActionResult GetWorkItemList([DataSourceRequest] DataSourceRequest dataSourceRequest, String query, List<int> workItemIds, String title, Int32 year, Int32 month, Int32 day, String componentName,
            bool isCheckForModules = false, string[] supportedFileTypes = null, bool transformToList = true, bool getAssignedToDisplayNames = true, bool shouldGetUpdateId = true, bool useCacheUpdates = true)
        {
            DebugLogger.LogDebug("CommonController.GetWorkItemList(): Start");
            string result = string.Empty;
            WorkItemInfoCollection workItems = new WorkItemInfoCollection();
            JsonResult jsonResult = new JsonResult();
            WorkItemManagementController workItemManagmentController = new WorkItemManagementController();
            // Sharing the context lets the helper controller see the same request and user as this
            // action.
            workItemManagmentController.ControllerContext = this.ControllerContext;

            //Epoch time definition
            //http://msdn.microsoft.com/en-in/library/system.datetime.subtract.aspx
            //http://en.wikipedia.org/wiki/Unix_time
            System.DateTime epochDatetime = new System.DateTime(1970, 1, 1);
            ulong result1 = 0;

            if (!String.IsNullOrEmpty(query))
            {
                workItems = JsonConvert.DeserializeObject<WorkItemInfoCollection>(workItemManagmentController.GetWorkItemsByQuery(query, componentName, isCheckForModules, supportedFileTypes, transformToList, getAssignedToDisplayNames, shouldGetUpdateId, useCacheUpdates));
            }
            else if (!string.IsNullOrEmpty(title))
            {
                workItems = JsonConvert.DeserializeObject<WorkItemInfoCollection>(workItemManagmentController.GetWorkItemByTitle(title, componentName, isCheckForModules, supportedFileTypes, useCacheUpdates));
            }
            else if (workItemIds != null && workItemIds.Count > 0)
            {
                workItems = JsonConvert.DeserializeObject<WorkItemInfoCollection>(workItemManagmentController.GetWorkItemByIds(workItemIds, componentName, String.Empty, isCheckForModules, supportedFileTypes, null, useCacheUpdates));
            }
            else if (year > 0 && month > 0 && day > 0)
            {
                workItems = JsonConvert.DeserializeObject<WorkItemInfoCollection>(workItemManagmentController.GetWorkItemByCreatedDate(year, month, day, componentName, isCheckForModules, supportedFileTypes));
            }

            if (workItems != null)
            {
                //setting epoch date time to the RevisedDate so that after sorting
                //kendo reads the epoch date and displayes it accordingly.
                foreach (WorkItemInfo workItemInfo in workItems)
                {
                    if (workItemInfo != null)
                    {
                        // The revised time is turned into UTC and measured from midnight on 1
                        // January 1970. For example, 2 January 1970 00:00 UTC gives 86,400,000 ms.
                        TimeSpan elapsedTime = workItemInfo.RevisedDateTime.ToUniversalTime().Subtract(epochDatetime);
                        // Convert.ToUInt64 rounds to the nearest integer and throws
                        // OverflowException for a negative value, which means any time before
                        // 1970.
                        result1 = Convert.ToUInt64(elapsedTime.TotalMilliseconds);
                        workItemInfo.RevisedDateTimeInt = result1;
                    }
                }

                // Kendo applies the request's paging, sorting, filtering and grouping to the
                // in-memory collection.
                DataSourceResult workItemsDataSourceResult = workItems.ToDataSourceResult(dataSourceRequest);
                // Because AllowGet is not passed, MVC serves this result only to non-GET requests.
                jsonResult = Json(workItemsDataSourceResult);
                // The limit is raised so that large lists do not exceed the serializer's default
                // size.
                jsonResult.MaxJsonLength = Int32.MaxValue;
            }
            DebugLogger.LogDebug("CommonController.GetWorkItemList(): End");
            return jsonResult;
        }

        /// <summary>
        /// Compares each user's Id, as a string, with userId. Any exception, for example from a
        /// null list, is logged and reported as "not found".
        /// </summary>
        public bool CheckForDublicateUser(List<UserInfo> userList, string userId)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(CheckForDublicateUser));
            bool blnValidUser = false;
            try
            {
                blnValidUser = userList.Any(user => user.Id.ToString() == userId);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(CommonController), nameof(CheckForDublicateUser));
            return blnValidUser;
        }

        /// <summary>
        /// Exceptions, including a null workItemIds, are logged, and whatever was collected so far
        /// is returned with success set to true.
        /// </summary>
        public ActionResult GetMacrosUserFromWIFields([DataSourceRequest] DataSourceRequest dataSourceRequest, List<int> workItemIds, ReviewMacroRequest reviewMacroData, List<string> fieldsForApprovers, List<string> fieldsForReviewers)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(GetMacrosUserFromWIFields));
            UpdateWorkItemCollection result = null;

            List<UserInfo> ApproverUserInfoList = new List<UserInfo>();
            List<UserInfo> ReviewerUserInfoList = new List<UserInfo>();
            try
            {
                WorkItemManagementController workItemManagmentController = new WorkItemManagementController();
                workItemManagmentController.ControllerContext = this.ControllerContext;
                if (workItemIds.Count > 0)
                {
                    if ((fieldsForApprovers != null && fieldsForApprovers.Count > 0) || (fieldsForReviewers != null && fieldsForReviewers.Count > 0))
                    {
                        List<string> fieldsForApproversAndReviewers = new List<string>();
                        if (fieldsForApprovers != null && fieldsForReviewers != null && fieldsForApprovers.Count > 0 && fieldsForReviewers.Count > 0)
                        {
                            // When both lists have entries, their concatenation is fetched in one
                            // call.
                            fieldsForApproversAndReviewers = fieldsForApprovers.Concat(fieldsForReviewers).ToList();
                        }
                        else if (fieldsForApprovers != null && fieldsForApprovers.Count > 0)
                        {
                            fieldsForApproversAndReviewers = fieldsForApprovers;
                        }
                        else if (fieldsForReviewers != null & fieldsForReviewers.Count > 0)
                        {
                            fieldsForApproversAndReviewers = fieldsForReviewers;
                        }
                        // Only the approver and reviewer fields are fetched for each listed work
                        // item.
                        result = workItemManagmentController.GetWorkItemsDetails(workItemIds, fieldsForApproversAndReviewers);

                        if (result.Count > 0)
                        {
                            for (int i = 0; i < result.Count; i++)
                            {
                                UpdateWorkItemInfo updateWorkItem = result[i];
                                if (updateWorkItem.WorkItemProperty.Count > 0)
                                {
                                    int workitemDetailLength = updateWorkItem.WorkItemProperty.Count;
                                    for (int detailsCounter = 0; detailsCounter < workitemDetailLength; detailsCounter++)
                                    {
                                        WorkItemProperties workitemDetails = updateWorkItem.WorkItemProperty[detailsCounter];
                                        string csvFieldValues = workitemDetails.PropertyValue;
                                        // Only the first stakeholder parsed from each field value
                                        // is used; further users in the same value are ignored.
                                        List<StakeHolderInfo> stakholderList = GetUserInfo(csvFieldValues, "");
                                        if (stakholderList.Count > 0)
                                        {
                                            UserInfo fetchedUserInfo = new UserInfo();
                                            fetchedUserInfo.Id = stakholderList[0].Id;
                                            fetchedUserInfo.Name = stakholderList[0].DisplayName;
                                            fetchedUserInfo.EmailId = stakholderList[0].EmailAddress;
                                            fetchedUserInfo.ImageUrl = stakholderList[0].ImageUrl;
                                            fetchedUserInfo.DomainName = stakholderList[0].DomainName;
                                            fetchedUserInfo.AccountName = stakholderList[0].AccountName;
                                            fetchedUserInfo.Status = stakholderList[0].Status;
                                            fetchedUserInfo.Role = stakholderList[0].Role;
                                            fetchedUserInfo.IsUserResponded = stakholderList[0].IsUserResponded;
                                            fetchedUserInfo.StakeholderAssociatedGroup = stakholderList[0].StakeholderAssociatedGroup;
                                            // A field named in both lists counts as an approver. A
                                            // user already in either list is skipped, so their
                                            // first occurrence sets their role. For example, a
                                            // user seen as approver on item 1 and as reviewer on
                                            // item 2 ends up only in the approver list.
                                            if (fieldsForApprovers != null && (fieldsForApprovers.Count > 0 && fieldsForApprovers.Contains(workitemDetails.ReferenceName)))
                                            {
                                                if (!CheckForDublicateUser(ApproverUserInfoList, fetchedUserInfo.Id) && !CheckForDublicateUser(ReviewerUserInfoList, fetchedUserInfo.Id))
                                                {
                                                    ApproverUserInfoList.Add(fetchedUserInfo);
                                                }
                                            }
                                            else if (fieldsForReviewers != null && fieldsForReviewers.Count > 0 && fieldsForReviewers.Contains(workitemDetails.ReferenceName))
                                            {
                                                if (!CheckForDublicateUser(ReviewerUserInfoList, fetchedUserInfo.Id) && !CheckForDublicateUser(ApproverUserInfoList, fetchedUserInfo.Id))
                                                {
                                                    ReviewerUserInfoList.Add(fetchedUserInfo);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            // Both lists go back together; a user never appears in both.
            return Json(new { success = true, approverUserInfoList = ApproverUserInfoList, reviewerUserInfoList = ReviewerUserInfoList }, JsonRequestBehavior.AllowGet);
        }
        public ActionResult SearchValueDialog(string containerId)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(SearchValueDialog));
            ViewBag.ControlId = containerId;
            DebugLogger.LogEnd(nameof(CommonController), nameof(SearchValueDialog));
            return PartialView();
        }

        public ActionResult CrossReferenceDailog(string containerId)
        {
            DebugLogger.LogStart(nameof(CommonController), nameof(CrossReferenceDailog));
            ViewBag.ControlId = containerId;
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            DebugLogger.LogEnd(nameof(CommonController), nameof(CrossReferenceDailog));
            return PartialView();
        }
    }
}
