/*
 * Serves the review management tree and a work item's response history as JSON. GetReviewNodeFiles
 * reads the browse-page session values, loads review collections on background tasks and blocks on
 * their results. It then returns the one named group that matches the requested tree path.
 * PopulateAllResponsesAgainstWorkItem fetches a work item's responses and flattens them through
 * UpdateReviewResponseListItemProperties. It stores the last incomplete approver and reviewer
 * update id or revision in session, then sorts and groups the list. setReviewFileToolTip maps a
 * closed-review status sprite class to tooltip text.
 */
namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers {
    using torneTo.Web.Common;
    using torneTo.Web.UI.Areas.ReviewMngt.Models;
    using torneTo.Web.UI.Controllers;
    using torneTo.Web.UI.Models;
    using Kendo.Mvc.UI;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.UI;

    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable {

        /// <summary>
        /// Get information about the review file
        /// </summary>
        /// <param name="relServerPath">The server path of the current folder</param>
        /// <returns>JSON with the result status, the review items of the selected node and the selected node path.</returns>
        public ActionResult GetReviewNodeFiles(string relServerPath) {
            // Builds one JSON response from the tree path. Each known path sets response once, and
            // any other path falls through to a resultStatus false reply at the end.
            DebugLogger.LogDebug("ReviewMngtController.GetReviewNodeFiles() :: Start");

            JsonResult response = null;
            bool showSynopsisFilter = false;

            string areaPathOperator = null;

            string areaPath = null;

            // The dictionary indexer throws KeyNotFoundException if "forceToRefresh" is absent,
            // and bool.Parse throws on anything but "True" or "False" (case-insensitive). The two
            // area filter keys are optional and are read only when both are present.
            Dictionary<string, string> dictionary = this.GetUpdateBrowsePageInfoSession();
            string foreceTorefreshString = dictionary["forceToRefresh"];
            bool foreceTorefresh = bool.Parse(foreceTorefreshString);
            if (dictionary.ContainsKey("areaPathOperator") && dictionary.ContainsKey("areaPath")) {
                areaPathOperator = dictionary["areaPathOperator"];

                areaPath = dictionary["areaPath"];
            }

            List<ReviewRequestInfo> assigToMyReviews = null;
            Task<List<ReviewRequestInfo>> assignedtoMeCollection = null;

            List<ReviewRequestInfo> myReviews = null;

            // The closed-reviews node under the user's own requests loads the request collection
            // without refresh or area filter. It blocks on Result, then groups the reviews and
            // keeps only the "Closed Reviews" entry. Exceptions from either task surface here
            // wrapped in an AggregateException.
            if (relServerPath == COST_MY_REQUEST_REVIEW_CLOSED_REVIEW_PATH) {
                Task<List<ReviewRequestInfo>> myReviewCollection = Task.Run(() => {
                    return this.GetMyRequestReviewCollection(false, null, null);
                });

                myReviews = myReviewCollection.Result;
                ScItemCollection closedReviews = Task.Run(() => {
                    return this.GetMyRequestNodeReviews(myReviews);
                }).Result["Closed Reviews"];

                response = this.Json(new {
                    resultStatus = true,
                    result = closedReviews
                    ,
                    selectedTreeNode = relServerPath
                });
            }
            else {
                // This runs after the session values were copied into locals above, so the branch
                // below uses this request's force flag and area filter whatever this call stores.
                this.SetBrowsePageInfoSession(false, null, null);

                // A complete area filter, with both values non-null and non-empty, always loads
                // with refresh forced to true. Otherwise the session's forceToRefresh decides,
                // with no filter. For example, operator "=" with an empty areaPath takes the else
                // branch.
                if ((areaPathOperator != null) && (areaPath != null) && (areaPathOperator != "") && (areaPath != "")) {
                    assignedtoMeCollection = Task.Run(() => {
                        return this.GetAssignedToMeReviewCollection(true, areaPathOperator, areaPath);
                    });
                }
                else {
                    assignedtoMeCollection = Task.Run(() => {
                        return this.GetAssignedToMeReviewCollection(foreceTorefresh, null, null);
                    });
                }

                // For the assigned-to-me root node only the status and path are returned, with no
                // result items. The wait on the collection still lets the load finish before the
                // action returns. The following chain is a separate if, so none of its branches
                // match this path and the response stays as set.
                if (relServerPath == COST_ASSIGN_TO_ME_PATH) {
                    showSynopsisFilter = true;

                    response = this.Json(new {
                        resultStatus = showSynopsisFilter,
                        selectedTreeNode = relServerPath,
                    });

                    assigToMyReviews = assignedtoMeCollection.Result;
                }

                // Each assigned-to-me child path blocks on the same loaded collection and groups
                // it with GetAssignToNodeReviews. It then returns only the group keyed for that
                // node: active requests, active approvals, complete reviews or closed reviews.
                if (relServerPath == COST_REVIEW_ASSIGN_TO_ME_ACTIVE_REQUEST_PATH) {
                    assigToMyReviews = assignedtoMeCollection.Result;

                    ScItemCollection activeRequestReviews = Task.Run(() => {
                        return this.GetAssignToNodeReviews(assigToMyReviews);
                    }).Result["Active Requests"];

                    response = this.Json(new {
                        resultStatus = true,
                        result = activeRequestReviews
                        ,
                        selectedTreeNode = relServerPath
                    });
                }
                else if (relServerPath == COST_REVIEW_ASSIGN_TO_ME_ACTIVE_APPROVAL_PATH) {
                    assigToMyReviews = assignedtoMeCollection.Result;

                    ScItemCollection activeApprovalReviews = Task.Run(() => {
                        return this.GetAssignToNodeReviews(assigToMyReviews);
                    }).Result[ReviewMngtController.CONST_ASSIGNED_TO_ACTIVE_APPROVALS_TEXT];

                    response = this.Json(new {
                        resultStatus = true,
                        result = activeApprovalReviews
                        ,
                        selectedTreeNode = relServerPath
                    });
                }
                else if (relServerPath == COST_REVIEW_ASSIGN_TO_ME_COMPLETE_REVIEW_PATH) {
                    assigToMyReviews = assignedtoMeCollection.Result;
                    ScItemCollection completeReviews = Task.Run(() => {
                        return this.GetAssignToNodeReviews(assigToMyReviews);
                    }).Result[ReviewMngtController.CONST_ASSIGNED_TO_COMPLETE_REVIEWS_TEXT];

                    response = this.Json(new {
                        resultStatus = true,
                        result = completeReviews
                        ,
                        selectedTreeNode = relServerPath
                    });
                }
                else if (relServerPath == COST_REVIEW_ASSIGN_TO_ME_CLOSED_REVIEW_PATH) {
                    assigToMyReviews = assignedtoMeCollection.Result;
                    ScItemCollection closedReviews = Task.Run(() => {
                        return this.GetAssignToNodeReviews(assigToMyReviews);
                    }).Result["Closed Reviews"];

                    response = this.Json(new {
                        resultStatus = true,
                        result = closedReviews
                        ,
                        selectedTreeNode = relServerPath
                    });
                }
            }

            // Reached only when relServerPath matched none of the known paths. In that case the
            // assigned-to-me task started above is not waited on before returning.
            if (response == null) {
                response = this.Json(new {
                    resultStatus = false,
                    selectedTreeNode = relServerPath
                });
            }

            // Raises the serializer's length limit so that large review collections are not
            // rejected when the result is written.
            response.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("ReviewMngtController.GetReviewNodeFiles() :: End");
            return response;
        }

        /// <summary>
        /// Matches the sprite class by exact, case-sensitive string comparison against the
        /// closed-review status classes. Any other value, including null, returns fileName as the
        /// tooltip. If an exception is caught it is only logged, and the value assigned so far is
        /// returned.
        /// </summary>
        private string setReviewFileToolTip(string spriteCssClass, string fileName) {
            string tooltip = null;
            DebugLogger.LogStart("ReviewMngtController", "setReviewFileToolTip");
            try {
                if (spriteCssClass == "rvm-unabletofindstatus-icon-pos") {
                    tooltip = "Closed - Unable to find status";
                }
                else if (spriteCssClass == "rvm-allrejected-icon-pos") {
                    tooltip = "Closed - All Rejected";
                }
                else if (spriteCssClass == "rvm-allapproved-icon-pos") {
                    tooltip = "Closed - All Approved";
                }
                else if (spriteCssClass == "rvm-allnotresponded-icon-pos") {
                    tooltip = "Closed - All not responded or incomplete";
                }
                else if (spriteCssClass == "rvm-someapprovedsomerejected-icon-pos") {
                    tooltip = "Closed - Some approved, some rejected";
                }
                else if (spriteCssClass == "rvm-someApprovedsomerejectedsomenotresponded-icon-pos") {
                    tooltip = "Closed - Some approved, some rejected, some not responded";
                }
                else if (spriteCssClass == "rvm-someapprovedsomenotrespondd-icon-pos") {
                    tooltip = "Closed - Some approved, some not responded";
                }
                else if (spriteCssClass == "rvm-somerejectedsomeNotrespondd-icon-pos") {
                    tooltip = "Closed - Some rejected, some not responded";
                }
                else if (spriteCssClass == "rvm-stakeholderallresponded-icon-pos") {
                    tooltip = "Closed - All Responded";
                }
                else if (spriteCssClass == "rvm-stakeHolderallnotresponded-icon-pos") {
                    tooltip = "Closed - All not responded";
                }
                else if (spriteCssClass == "rvm-stakeholdersomerespondedsomeNot-icon-pos") {
                    tooltip = "Closed - Some responded, some not responded";
                }
                else {
                    tooltip = fileName;
                }
            }
            catch (Exception e) {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewMngtController", "setReviewFileToolTip");
            return tooltip;
        }

        /// <summary>
        /// Returns the work item's responses and comments as one flat JSON list ordered by update
        /// id or by revision, depending on filterVal. It also records in session the last
        /// incomplete approver and reviewer positions for that work item.
        /// </summary>
        public ActionResult PopulateAllResponsesAgainstWorkItem(string workitemID, ReviewResponseFeedBackHistoryFilter filterVal) {
            DebugLogger.LogStart("ReviewMngtController", "PopulateAllResponsesAgainstWorkItem");
            // An empty or null id returns null rather than JSON. Convert.ToInt32 below throws on
            // non-numeric or out-of-range text, for example "12a" or "99999999999".
            if (string.IsNullOrEmpty(workitemID) || string.IsNullOrEmpty(workitemID)) {
                DebugLogger.LogDebug("Workitem id is null for getting responses");
                DebugLogger.LogEnd("ReviewMngtController", "PopulateAllResponsesAgainstWorkItem");
                return null;
            }
            int workItemId = Convert.ToInt32(workitemID);
            List<ReviewResponseListItem> reviewResponeItemCollection = new List<ReviewResponseListItem>();

            // Blocks on the server fetch. A null list marks failure, and the error text comes from
            // mLastExceptionOccured when one was recorded, else it is empty. That text is returned
            // in a Kendo DataSourceResult.
            List<ReviewResponseListItem> reviewInitialResponeCollection = this.GetAllReviewResponsesAgainstWorkItemFromServer(workItemId).Result;

            if (reviewInitialResponeCollection == null) {
                string errMessage = string.Empty;
                if (this.mLastExceptionOccured != null) {
                    errMessage = ExceptionHelper.ReportException(this.mLastExceptionOccured);
                }
                DebugLogger.LogEnd("ReviewMngtController", "PopulateAllResponsesAgainstWorkItem");
                return this.Json(new DataSourceResult { Errors = errMessage });
            }
            // Fills the new list from the fetched one: comments become separate items and only
            // incomplete or completed responses are kept.
            this.UpdateReviewResponseListItemProperties(reviewInitialResponeCollection, reviewResponeItemCollection);

            // Session tracking is updated only when the flattened list has items, so an empty
            // result leaves any stored info untouched.
            if (reviewResponeItemCollection != null && reviewResponeItemCollection.Count > 0) {
                if (filterVal == ReviewResponseFeedBackHistoryFilter.UpdateId) {
                    // A stored record is reused only if it belongs to this work item; otherwise a
                    // fresh record replaces it.
                    RequirementToolKit.Models.UpdateResponseStatusInfo updateInfo = GetUpdateResponseInfoSession(workItemId);
                    if (updateInfo == null || updateInfo.WorkitemId != workItemId) {
                        updateInfo = new RequirementToolKit.Models.UpdateResponseStatusInfo();
                    }

                    int lastApprovedUpdateId = 0;
                    int lastReviewedUpdateId = 0;

                    // FirstOrDefault takes the first match in flattening order, since sorting
                    // happens only later. An id stays 0 when there is no incomplete approver
                    // response or its update id is not positive.
                    ReviewResponseListItem lastItemApprovedResponse = reviewResponeItemCollection.FirstOrDefault(x => x.ResponderIsApprover
                        && x.ResponseState == ResponseState.Incomplete);
                    if (lastItemApprovedResponse != null && lastItemApprovedResponse.ReviewRequestUpdateId > 0) {
                        lastApprovedUpdateId = lastItemApprovedResponse.ReviewRequestUpdateId;
                    }
                    // Same search for a non-approver responder, giving the last reviewed update
                    // id.
                    ReviewResponseListItem lastItemReviwResponse = reviewResponeItemCollection.FirstOrDefault(x => !x.ResponderIsApprover
                        && x.ResponseState == ResponseState.Incomplete);
                    if (lastItemReviwResponse != null && lastItemReviwResponse.ReviewRequestUpdateId > 0) {
                        lastReviewedUpdateId = lastItemReviwResponse.ReviewRequestUpdateId;
                    }

                    updateInfo.LastReviewedUpdateId = lastReviewedUpdateId;

                    updateInfo.LastApprovedUpdateId = lastApprovedUpdateId;

                    updateInfo.WorkitemId = workItemId;

                    this.SetUpdateResponseInfoSession(workItemId, updateInfo);
                }
                else {
                    // Revision counterpart of the update id branch: the same session reuse rule
                    // and the same first-incomplete-match search, but on
                    // ReviewRequestRevisionNumber.
                    RequirementToolKit.Models.RevisionResponseStatusInfo revisionInfo = GetRevisionResponseInfoSession(workItemId);
                    if (revisionInfo == null || revisionInfo.WorkitemId != workItemId) {
                        revisionInfo = new RequirementToolKit.Models.RevisionResponseStatusInfo();
                    }

                    int lastApprovedRevision = 0;

                    int lastReviewedRevision = 0;

                    ReviewResponseListItem lastItemApprovedResponse = reviewResponeItemCollection.FirstOrDefault(x => x.ResponderIsApprover
                        && x.ResponseState == ResponseState.Incomplete);
                    if (lastItemApprovedResponse != null && lastItemApprovedResponse.ReviewRequestRevisionNumber > 0) {
                        lastApprovedRevision = lastItemApprovedResponse.ReviewRequestRevisionNumber;
                    }

                    ReviewResponseListItem lastItemReviwResponse = reviewResponeItemCollection.FirstOrDefault(x => !x.ResponderIsApprover
                        && x.ResponseState == ResponseState.Incomplete);
                    if (lastItemReviwResponse != null && lastItemReviwResponse.ReviewRequestRevisionNumber > 0) {
                        lastReviewedRevision = lastItemReviwResponse.ReviewRequestRevisionNumber;
                    }

                    revisionInfo.LastReviewedRevision = lastReviewedRevision;

                    revisionInfo.LastApprovedRevision = lastApprovedRevision;

                    revisionInfo.WorkitemId = workItemId;

                    this.SetRevisionResponseInfoSession(workItemId, revisionInfo);
                }
            }

            // sort all responses
            reviewResponeItemCollection.Sort((wi1, wi2) => {
                // Puts a higher ReviewId ahead of a lower one.
                return (wi2).ReviewId.CompareTo((wi1).ReviewId);
            });

            if (filterVal == ReviewResponseFeedBackHistoryFilter.UpdateId) {
                reviewResponeItemCollection.Sort((wi1, wi2) => {
                    // Orders by update id descending before grouping. This makes groups appear
                    // from the newest update to the oldest.
                    return (wi2).ReviewRequestUpdateId.CompareTo((wi1).ReviewRequestUpdateId);
                });

                // GroupBy keeps the order in which keys first appear, so group order follows the
                // sort above. Each group is then reordered by ResponseItemId descending and the
                // groups are concatenated. For example, (update 3, item 5), (3, 9), (1, 2) becomes
                // 9, 5, then 2.
                reviewResponeItemCollection = reviewResponeItemCollection
                    .GroupBy(s => s.ReviewRequestUpdateId).Select(grp => grp.OrderByDescending(x => x.ResponseItemId).ToList()).ToList()
                        .SelectMany(t => t).ToList();
            }
            else {
                // Revision counterpart: sort by revision descending, then within each revision
                // order by ResponseItemId descending.
                reviewResponeItemCollection.Sort((wi1, wi2) => {
                    return (wi2).ReviewRequestRevisionNumber.CompareTo((wi1).ReviewRequestRevisionNumber);
                });

                reviewResponeItemCollection = reviewResponeItemCollection
                    .GroupBy(s => s.ReviewRequestRevisionNumber).Select(grp => grp.OrderByDescending(x => x.ResponseItemId).ToList()).ToList()
                        .SelectMany(t => t).ToList();
            }

            // AllowGet lets the list be returned to GET requests, and the raised length limit
            // allows long histories.
            JsonResult jsonResult = this.Json(reviewResponeItemCollection, JsonRequestBehavior.AllowGet);
            jsonResult.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("ReviewMngtController", "PopulateAllResponsesAgainstWorkItem");
            return jsonResult;
        }

        /// <summary>
        /// Appends to the second list, which the caller passes in empty. Each response's comments
        /// come first in reverse order, then the response itself if its state is Incomplete or
        /// Completed. A response without comments is added only under the same state rule. If an
        /// exception is caught, it is logged and the items added so far stay in the output.
        /// </summary>
        private void UpdateReviewResponseListItemProperties(List<ReviewResponseListItem> reviewResponeItemCollection, List<ReviewResponseListItem> reviewResponeCommentsCollection) {
            DebugLogger.LogStart("ReviewMngtController", "UpdateReviewResponseListItemProperties");
            try {
                // The date pattern, time zone offset and show-time setting are read once and
                // reused for every item and comment.
                string format = this.GetDateTimePattern();
                float offset = this.GetTimeZoneOffsetByUtcSetting();
                bool showTimeSetting = this.GetTimeStampShowSetting();
                foreach (ReviewResponseListItem item in reviewResponeItemCollection) {
                    if (item == null) {
                        continue;
                    }

                    if (item.ResponseComments != null && item.ResponseComments.Count > 0) {
                        // Walks the comments from last to first, so comments [a, b, c] are added
                        // as c, b, a, ahead of their parent response.
                        for (int i = item.ResponseComments.Count - 1; i >= 0; i--) {
                            ReviewResponseItem commentItem = item.ResponseComments[i];

                            ReviewResponseListItem commentListItem = new ReviewResponseListItem();

                            // Each comment becomes a new list item holding only the copied fields.
                            // The profile image URL points to the Base controller's
                            // GetTfsUserProfileImage action for the responder's account name.
                            commentListItem.ResponderImageUrl = this.Url.Action("GetTfsUserProfileImage", "Base", new { photoSource = string.Empty, userName = UIUtility.GetValidUserAccountName(commentItem.Responder), uiKey = this.GetCurrentUiGuid(true) });

                            DateTime responseTime;
                            // The tooltip comes from the raw time string before ResponseTime is
                            // replaced by a relative phrase below. Invariant-culture text that
                            // parses is shown with the user's format and offset; anything else
                            // goes to GetTimePeriodToolTip.
                            if (DateTime.TryParse(commentItem.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseTime)) {
                                commentListItem.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseTime, format, offset, false, showTimeSetting);
                            }
                            else {
                                commentListItem.TimePhraseTootip = GetTimePeriodToolTip(commentItem.ResponseTime, false);
                            }

                            // Replaces the raw time with the relative text built by
                            // TimePeriodCalculator from "commented" and "ago". Any later reader
                            // sees only this phrase.
                            commentListItem.ResponseTime = TimePeriodCalculator(commentItem.ResponseTime, "commented", "ago", " ");

                            commentListItem.ResponseContent = commentItem.ResponseContent;

                            commentListItem.ReviewRequestRevisionNumber = commentItem.ReviewRequestRevisionNumber;
                            commentListItem.ReviewRequestUpdateId = commentItem.ReviewRequestUpdateId;
                            commentListItem.ResponderIsApprover = commentItem.ResponderIsApprover;
                            commentListItem.ResponseState = commentItem.ResponseState;

                            commentListItem.Responder = commentItem.Responder;

                            // The link is built from the comment's ReviewId, but that id is not
                            // copied onto the new item.
                            commentListItem.ReviewUrl = GetLinkForReview(commentItem.ReviewId);

                            reviewResponeCommentsCollection.Add(commentListItem);
                        }

                        // With comments present, the parent response itself is still added only
                        // when it is Incomplete or Completed. Otherwise only its comments appear.
                        if (item.ResponseState == ResponseState.Incomplete || item.ResponseState == ResponseState.Completed) {
                            item.ResponderImageUrl = this.Url.Action("GetTfsUserProfileImage", "Base", new { photoSource = string.Empty, userName = UIUtility.GetValidUserAccountName(item.Responder), uiKey = this.GetCurrentUiGuid(true) });

                            DateTime responseTime;
                            if (DateTime.TryParse(item.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseTime)) {
                                item.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseTime, format, offset, false, showTimeSetting);
                            }
                            else {
                                item.TimePhraseTootip = GetTimePeriodToolTip(item.ResponseTime, false);
                            }

                            // Must follow the tooltip step above, which still needs the original
                            // time string.
                            item.ResponseTime = TimePeriodCalculator(item.ResponseTime, "commented", "ago", " ");

                            // Compares Responder with the logged-in user's display name by exact,
                            // case-sensitive equality.
                            item.CurrentUserResponded = item.Responder == this.LoginUserInfo.DisplayName && !string.IsNullOrEmpty(item.ResponseState.ToString()) ? true : false;

                            // An empty or null custom state is replaced with
                            // CONST_REVIEW_ACTION_NOTDECIDED, so the view always has a value to
                            // show.
                            item.ResponseCustomState = string.IsNullOrEmpty(item.ResponseCustomState) ? CONST_REVIEW_ACTION_NOTDECIDED : item.ResponseCustomState;

                            item.ReviewUrl = GetLinkForReview(item.ReviewId);

                            // The original item is added as is rather than copied. The changes
                            // above therefore also appear in the caller's fetched list.
                            reviewResponeCommentsCollection.Add(item);
                        }
                    }
                    else if (item.ResponseState == ResponseState.Incomplete || item.ResponseState == ResponseState.Completed) {
                        item.ResponderImageUrl = this.Url.Action("GetTfsUserProfileImage", "Base", new { photoSource = string.Empty, userName = UIUtility.GetValidUserAccountName(item.Responder), uiKey = this.GetCurrentUiGuid(true) });

                        DateTime responseTime;
                        if (DateTime.TryParse(item.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseTime)) {
                            item.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseTime, format, offset, false, showTimeSetting);
                        }
                        else {
                            item.TimePhraseTootip = GetTimePeriodToolTip(item.ResponseTime, false);
                        }

                        item.ResponseTime = TimePeriodCalculator(item.ResponseTime, "commented", "ago", " ");

                        item.CurrentUserResponded = item.Responder == this.LoginUserInfo.DisplayName && !string.IsNullOrEmpty(item.ResponseState.ToString()) ? true : false;

                        item.ResponseCustomState = string.IsNullOrEmpty(item.ResponseCustomState) ? CONST_REVIEW_ACTION_NOTDECIDED : item.ResponseCustomState;

                        item.ReviewUrl = GetLinkForReview(item.ReviewId);

                        reviewResponeCommentsCollection.Add(item);
                    }
                }
            }
            catch (Exception e) {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("ReviewMngtController", "UpdateReviewResponseListItemProperties");
        }
    }
}
