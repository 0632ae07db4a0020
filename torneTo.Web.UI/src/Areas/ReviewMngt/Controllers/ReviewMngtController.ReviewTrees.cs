/*
 * Serves JSON for the review-management trees and a few view actions. The trees are reviews the
 * user requested, reviews assigned to the user, a single review under an "Other Review(s)" folder,
 * and one folder spanning all reviews. The lazy actions read sentinel ids: an empty id yields a
 * root node "-1", "-1" yields the child folders, and the folder ids yield review nodes grouped by
 * helper methods. Each refresh action first sets or clears the AreaPathFilterInfo property, then
 * fetches with true and its filter, and returns every group in one response. A failed fetch shows
 * up as a null collection plus mLastExceptionOccured. Lazy actions then report it and return null,
 * while refresh actions put the reported message in the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Lazy loader for the "my requested reviews" tree, driven by the id of the node being
        /// expanded. Ids "-2" and "-3" are the only ones that produce review nodes. Any other
        /// non-empty id except "-1" leaves output null, so the action returns null.
        /// </summary>
        public ActionResult PopulateMyReviews(string id)
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.PopulateMyReviews() :: Start"));
            JsonResult output = null;
            List<ReviewMngtTreeItem> treeCollection = new List<ReviewMngtTreeItem>();
            // An empty id means the tree is asking for its top level, so only the single root
            // folder is returned and nothing is fetched.
            if (String.IsNullOrEmpty(id))
            {
                // The root gets id "-1" and hasChildren true, and "-1" is exactly the value the
                // next branch handles, giving a three-step chain: root, then folders "-2" and
                // "-3", then reviews.
                treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = CONST_MY_REQUESTED_REVIEWS_TEXT, id = "-1", IsFolder = true });
                output = Json(treeCollection, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // The collection is fetched for every non-empty id, before the id is examined. It
                // blocks on Result. The refresh action passes true and its area filter here, while
                // this lazy path passes false and no filter.
                List<ReviewRequestInfo> reviewCollection = GetMyRequestReviewCollection(false, null, null).Result;
                // The two folder ids "-2" and "-3" must match the checks below, or expanding a
                // folder returns null.
                if (id == "-1")
                {
                    // Creating Folder(s).
                    treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = "Active Requests", id = "-2", IsFolder = true });
                    treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = "Closed Reviews", id = "-3", IsFolder = true });
                    output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                    // Raising MaxJsonLength to int.MaxValue lifts the JavaScriptSerializer length
                    // limit so long review lists can still be serialized.
                    output.MaxJsonLength = int.MaxValue;
                }

                // These are separate if blocks rather than else-if, but the id values differ, so
                // at most one of them sets output.
                if (id == "-2")
                {
                    if (reviewCollection != null)
                    {
                        // The helper receives the empty list and returns it filled with the active
                        // and completed reviews. The returned list replaces the local one.
                        treeCollection = GetActiveAndCompleteReviewItems(reviewCollection, treeCollection);
                        output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                        output.MaxJsonLength = int.MaxValue;
                    }
                    else if (mLastExceptionOccured != null)
                    {
                        // Runs only when the fetch returned null and an exception was recorded: it
                        // is reported and the action returns null. A null collection with no
                        // recorded exception also ends with output null.
                        ExceptionHelper.ReportException(mLastExceptionOccured);
                        return null;
                    }
                }

                if (id == "-3")
                {
                    if (reviewCollection != null)
                    {
                        // Same pattern as the active folder, but only closed reviews are selected
                        // into the list.
                        treeCollection = GetClosedReviewItems(reviewCollection, treeCollection);
                        output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                        output.MaxJsonLength = int.MaxValue;
                    }
                    else if (mLastExceptionOccured != null)
                    {
                        ExceptionHelper.ReportException(mLastExceptionOccured);
                        return null;
                    }
                }
            }
            DebugLogger.LogDebug(string.Format("ReviewMngtController.PopulateMyReviews():: End"));
            return output;
        }

        /// <summary>
        /// Builds the tree for one review given by reviewId, wrapped in an "Other Review(s)"
        /// folder. Only id "-1" produces a response; any other id returns null.
        /// </summary>
        public ActionResult PopulateReviewRequest(string id, int reviewId)
        {
            DebugLogger.LogStart("ReviewMngtController", "PopulateReviewRequest");
            JsonResult output = null;
            ScItemCollection folderCollection = new ScItemCollection();
            ScItemCollection treeCollection = new ScItemCollection();
            if (id == "-1")
            {
                // If the review cannot be loaded, no node is added, but the folder below is still
                // built around the empty collection.
                ReviewRequestInfo rrInfo = GetReviewRequestInfo(reviewId).Result;
                if (rrInfo != null)
                {
                    string spriteCssClass;
                    // A closed review takes its icon class from its close status. An open one gets
                    // the responded icon when the user responded to all items or the review is
                    // Completed, and the default icon otherwise.
                    if (rrInfo.CloseReviewStatus != ClosedReviewStatus.None)
                    {
                        spriteCssClass = GetClosedReviewCssClass(rrInfo.CloseReviewStatus);
                    }
                    else
                    {
                        spriteCssClass = rrInfo.CurrentUserRespondedAll || rrInfo.ReviewState == ReviewStates.Completed ? "rvm-review-responded-icon-pos" : "rvm-review-default-icon-pos";
                    }

                    string id1 = rrInfo.ReviewId.ToString();
                    string text = rrInfo.ReviewTitle;
                    string dueDate = rrInfo.DueDate;
                    string createdDate = rrInfo.CreatedDate;
                    // Starts as the raw created-date string, so a value that does not parse as a
                    // date is passed to the client unchanged.
                    string setFormattedCreatedDate = rrInfo.CreatedDate;
                    string errorMessage = "";

                    // The error text is derived from the post state together with the per-item
                    // state update results.
                    errorMessage = GetStateUpdationErrorMessage(rrInfo.PostState,rrInfo.ItemsStateUpdationResults);

                    // The offset, show-timestamp flag and date pattern come from settings with
                    // null arguments. They are used together only when the created date parses.
                    float offset = GetTimeZoneOffsetByUtcSetting(null, null);
                    bool showTimeStamp = GetTimeStampShowSetting();
                    string dateTimePattern = GetDateTimePattern(null);
                    DateTime dateTime;
                    // DateTime.TryParse without a provider parses with the current culture. The
                    // formatted value is also shifted by the offset, while createdDate itself
                    // keeps the raw string.
                    if (DateTime.TryParse(createdDate, out dateTime))
                    {
                        setFormattedCreatedDate = CommonUtility.GetFormattedDateTimePattern(dateTime, dateTimePattern, offset, false, showTimeStamp);
                    }

                    // Several values are sent twice under different property names (title as text
                    // and Name, id as id and ReviewId, created date as createdDate and
                    // CreatedDate). The flags mark the node as an other-review rather than a
                    // requested one.
                    treeCollection.Add(new ReviewMngtBrowsePageTreeItem()
                    {
                        hasChildren = false,
                        text = text,
                        id = id1,
                        IsFolder = false,
                        currentUserIsApprover = rrInfo.CurrentUserIsApprover,
                        reAuthenticationRequired = rrInfo.ReAuthenticationRequired,
                        approveAsPackage = rrInfo.ApproveAsPackage,
                        PostState = rrInfo.PostState,
                        ChangeState = rrInfo.ChangeState,
                        isReviewAssignedToMe = rrInfo.ReviewAssignedToMe,
                        reqReviewDescription = rrInfo.Description,
                        createdBy = rrInfo.CreatedBy,
                        createdDate = createdDate,
                        formattedCreatedDate = setFormattedCreatedDate,
                        dueDate = dueDate,
                        ReviewState = rrInfo.ReviewState,
                        spriteCssClass = spriteCssClass,
                        currentUserIsInitiator = rrInfo.CurrentUserIsInitiator,
                        errorMessage = errorMessage,
                        RelServerPath = "/Other Review(s)/" + text,
                        CurrentUserRespondAll = rrInfo.CurrentUserRespondedAll,
                        AreaPath = rrInfo.AreaPath,
                        StakeHolders = GetStackHolders(rrInfo.Stakeholders),
                        Approvers = GetStackHolders(rrInfo.Approvers),
                        AutoClosed = rrInfo.AutoClosed,
                        LinkComponentData = rrInfo.LinkComponentData,
                        ExistsInMongo = rrInfo.ExistsInMongo,
                        WorkIremHistoryInProcess = rrInfo.WorkItemHistoryInProcess,
                        Tag = rrInfo.Tag,
                        TeamId = rrInfo.TeamId,
                        TeamName = rrInfo.TeamName,
                        InitiatorEmailId = rrInfo.InitiatorEmailId,
                        InitiatorUserInfo = rrInfo.InitiatorUserInfo,
                        ModifiedBy = rrInfo.LastModifiedBy.AccountName,
                        ModifiedDate = rrInfo.LastModifiedDate,
                        AuditReportsAttachedStatus = rrInfo.AuditReportsAttachedStatus,
                        autoCloseRuleApplied = rrInfo.AutoCloseRuleApplied,
                        BaselineRelServerPath = rrInfo.RelServerPath,
                        Name = text,
                        CreatedBy = rrInfo.InitiatorEmailId,
                        CreatedByName = rrInfo.InitiatorUserInfo.DisplayName,
                        CreatedDate = createdDate,
                        ModifiedByName = rrInfo.LastModifiedBy.DisplayName,
                        ReviewId = id1,
                        ReviewFileToolTip = setReviewFileToolTip(spriteCssClass, text),
                        MyRequestedReviews = false,
                        OtherReviews = true,
                        CreatedOn = rrInfo.CreatedOn
                    });
                }

                string folderName = "Other Review(s)";
                // Joins the ReviewId of every browse-page item with commas; with the single node
                // above this is, for example, "42", or an empty string when the review was not
                // found.
                string reviewIdCollection = string.Join(",", treeCollection.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => c.ReviewId));
                // The folder wraps the same tree collection under the name "Other Review(s)" and
                // the constant COST_REVIEW_OTHER_REVIEWS, and also carries the joined ids.
                ReviewWrapperFolderItem folder = FolderModel(folderName, COST_REVIEW_OTHER_REVIEWS, treeCollection, true, reviewIdCollection);
                folderCollection.Add(folder);
                // Post-processes the folder's children with the flag true, the same call
                // GetAllAcrossReview makes when withUserImageUrl is set.
                AddUserImageUrlAndEmptyFolder(folder.Children,true);
                // The response carries the review nodes twice: flat as RRCollections and inside
                // the folder as FCollection. MaxJsonLength is not raised here.
                output = Json(new { RRCollections = treeCollection, FCollection = folderCollection }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd("ReviewMngtController", "PopulateReviewRequest");
            return output;
        }

        /// <summary>
        /// Returns one root folder for all reviews of the component, filtered by the optional area
        /// path. Thrown exceptions are only logged. Exceptions recorded by the helpers come back as
        /// lastExceptionMessage beside the collection.
        /// </summary>
        public ActionResult GetAllAcrossReview(bool forceToRefresh, string id, string componentName,
            string areaPathOperator, string areaPath,bool withUserImageUrl = false)
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.GetAllAcrossReview() :: Start"));
            ScItemCollection folderCollection = new ScItemCollection();
            string lastExceptionMessage = string.Empty;
            try
            {
                // The filter applies only when both the operator and the path are non-empty; if
                // either is missing, the filter is cleared rather than partly set.
                if (!string.IsNullOrEmpty(areaPathOperator) && !string.IsNullOrEmpty(areaPath))
                {
                    AreaPathFilter areaPathFilterInfo = new AreaPathFilter();
                    areaPathFilterInfo.AreaPathOperator = areaPathOperator;
                    areaPathFilterInfo.AreaPath = areaPath;
                    areaPathFilterInfo.AllReviewCheckBoxStatus = true;
                    AreaPathFilterInfo = areaPathFilterInfo;
                }
                else
                {
                    AreaPathFilterInfo = null;
                }

                if (String.IsNullOrEmpty(id))
                {
                    // The root folder is built only for an empty id; otherwise folderCollection
                    // stays empty and is returned as such.
                    ScFolderItem folder = new ScFolderItem();
                    folder.Name = UIUtility.GetComponentDisplayName(componentName);
                    folder.RelServerPath = "/";
                    folder.Children = new ScItemCollection();
                    // The folder is added before its children are filled. This is still correct
                    // because the collection holds a reference to the same object, so the
                    // assignment below is visible through folderCollection.
                    folderCollection.Add(folder);
                    // Replaces the empty collection assigned two lines above with the full folder
                    // model for the force flag and the area filter.
                    folder.Children = CompleteFolderModel(forceToRefresh,areaPathOperator,areaPath);
                }

                if (withUserImageUrl)
                {
                    ScFolderItem foldler = folderCollection[0] as ScFolderItem;
                    AddUserImageUrlAndEmptyFolder(foldler.Children, withUserImageUrl);
                }

                // The exception check runs after the folder model is built, so a failure recorded
                // by any helper there ends up in the response message.
                if (mLastExceptionOccured != null)
                {
                    lastExceptionMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is only logged. The action still returns whatever folders
                // were built so far, with lastExceptionMessage left empty.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug(string.Format("ReviewMngtController.GetAllAcrossReview():: End"));

            return Json(new { Collection = folderCollection, lastExceptionMessage = lastExceptionMessage }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Refresh My Reviews:: Populate Active And Closed Review(s). 
        /// </summary>
        /// <returns></returns>
        public ActionResult RefreshMyReviewTreeCollection(string areaPathOperator,
            string areaPath)
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.RefreshMyReviewTreeCollection() :: Start"));
            string lastExceptionMessage = string.Empty;
            // The same filter rule as in GetAllAcrossReview: both values are needed, otherwise
            // AreaPathFilterInfo is cleared.
            if (!string.IsNullOrEmpty(areaPathOperator) && !string.IsNullOrEmpty(areaPath))
            {
                AreaPathFilter areaPathFilterInfo = new AreaPathFilter();
                areaPathFilterInfo.AreaPathOperator = areaPathOperator;
                areaPathFilterInfo.AreaPath = areaPath;
                areaPathFilterInfo.AllReviewCheckBoxStatus = true;
                AreaPathFilterInfo = areaPathFilterInfo;
            }
            else
            {
                AreaPathFilterInfo = null;
            }

            List<ReviewMngtTreeItem> treeCollection = new List<ReviewMngtTreeItem>();
            List<ReviewMngtTreeItem> closedTreeCollection = new List<ReviewMngtTreeItem>();
            // Both groups come from one fetch with true and the area filter. On failure both lists
            // stay empty and only the message is filled.
            List<ReviewRequestInfo> reviewCollection = GetMyRequestReviewCollection(true, areaPathOperator, areaPath).Result;
            if (reviewCollection != null)
            {
                treeCollection = GetActiveAndCompleteReviewItems(reviewCollection, treeCollection);
                closedTreeCollection = GetClosedReviewItems(reviewCollection, closedTreeCollection);
            }
            else if (mLastExceptionOccured != null)
            {
                lastExceptionMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            // Key names treeColl and closeTreeColl are what the response exposes; the
            // active/completed and closed groups correspond to folders "-2" and "-3" of the lazy
            // tree.
            var output = Json(new { treeColl = treeCollection, closeTreeColl = closedTreeCollection, lastExceptionMessage = lastExceptionMessage }, JsonRequestBehavior.AllowGet);
            output.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug(string.Format("ReviewMngtController.RefreshMyReviewTreeCollection():: End"));
            return output;
        }

        /// <summary>
        /// Refresh My Expired Requirements Reviews, Populate Review Status are on My Expired Reviews.
        /// </summary>
        /// <returns></returns>
        public ActionResult RefreshMyExpiredReviewTreeCollection()
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.RefreshMyExpiredReviewTreeCollection() :: Start"));
            string lastExceptionMessage = string.Empty;
            List<ReviewMngtTreeItem> treeCollection = new List<ReviewMngtTreeItem>();
            // Fetches the expired reviews with true. Each fresh entry then overwrites the matching
            // stored entry in the two cached review lists, so those lists reflect the latest
            // state.
            List<ReviewRequestInfo> reviewCollection = GetMyExpiredRequestReviewCollection(true).Result;
            if (reviewCollection != null)
            {
                foreach (var reviewRequest in reviewCollection)
                {
                    // Null entries in the fetched list are skipped entirely; they neither update
                    // the stores nor produce a node.
                    if (reviewRequest != null)
                    {
                        List<ReviewRequestInfo> rrInfoStore = MyReviewRequestInfoCollection;
                        ReviewRequestInfo storeRRInfo = null;
                        if (rrInfoStore != null)
                        {
                            // Only the first stored entry with the same ReviewId is replaced, and
                            // the loop stops there. Example: with stored ids 5 and 7 and a fresh
                            // review 7, index 1 is replaced and index 0 is untouched. A review
                            // absent from the store is not added.
                            for (int i = 0; i < rrInfoStore.Count; i++)
                            {
                                storeRRInfo = rrInfoStore[i];
                                if (storeRRInfo != null && storeRRInfo.ReviewId == reviewRequest.ReviewId)
                                {
                                    rrInfoStore[i] = reviewRequest;
                                    break;
                                }
                            }

                            // The list was changed in place, and it is assigned back through the
                            // property setter.
                            MyReviewRequestInfoCollection = rrInfoStore;
                        }

                        // The same replace-by-id step, applied to the assigned-to-me list so both
                        // caches hold the refreshed entry.
                        rrInfoStore = AssignToMeReviewRequestInfoCollection;
                        if (rrInfoStore != null)
                        {
                            for (int i = 0; i < rrInfoStore.Count; i++)
                            {
                                storeRRInfo = rrInfoStore[i];
                                if (storeRRInfo != null && storeRRInfo.ReviewId == reviewRequest.ReviewId)
                                {
                                    rrInfoStore[i] = reviewRequest;
                                    break;
                                }
                            }

                            AssignToMeReviewRequestInfoCollection = rrInfoStore;
                        }

                        string id = reviewRequest.ReviewId.ToString();

                        ClosedReviewStatus closedReviewStatus = reviewRequest.CloseReviewStatus;
                        string spriteCssClass = GetClosedReviewCssClass(closedReviewStatus);
                        // Each returned node carries only the review id and the icon class for its
                        // close status, with no text, folder flag or child information.
                        treeCollection.Add(new ReviewMngtTreeItem()
                        {
                            id = id,
                            spriteCssClass = spriteCssClass
                        });
                    }
                }
            }
            else if (mLastExceptionOccured != null)
            {
                lastExceptionMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            var output = Json(new { treeColl = treeCollection, lastExceptionMessage = lastExceptionMessage }, JsonRequestBehavior.AllowGet);
            output.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug(string.Format("ReviewMngtController.RefreshMyExpiredReviewTreeCollection():: End"));
            return output;
        }

        /// <summary>
        /// Clear the Review Status for My Expired Reviews.
        /// </summary>
        /// <returns></returns>
        public ActionResult ClearMyExpiredReviewTreeCollection()
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.ClearMyExpiredReviewTreeCollection() :: Start"));
            // Clearing sets the expired-review collection to null and always answers with msg
            // "success".
            MyExpiredReviewRequestInfoCollection = null;
            var output = Json(new { msg = "success" }, JsonRequestBehavior.AllowGet);
            output.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug(string.Format("ReviewMngtController.ClearMyExpiredReviewTreeCollection():: End"));
            return output;
        }

        /// <summary>
        /// Browse Review(s) Assigned To Me and Review Request's Infomration.
        /// </summary>
        /// <param name="id">Folder id value.</param>
        /// <returns></returns>
        public ActionResult PopulateAssignedTo(string id)
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.PopulateAssignedTo() :: Start"));
            JsonResult output = null;
            List<ReviewMngtTreeItem> treeCollection = new List<ReviewMngtTreeItem>();
            // Lazy loader for the assigned-to-me tree; it uses the same root and id scheme as
            // PopulateMyReviews, but with four child folders.
            if (String.IsNullOrEmpty(id))
            {
                treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = CONST_ASSIGNED_TO_REVIEWS_TEXT, id = "-1", IsFolder = true });
                output = Json(treeCollection, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Fetched with false and no filter for every non-empty id, before the id is
                // checked; the refresh action passes true and its filter.
                List<ReviewRequestInfo> reviewCollection = GetAssignedToMeReviewCollection(false, null, null).Result;
                if (id == "-1")
                {
                    // Creating Folder(s).
                    treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = "Active Requests", id = "-2", IsFolder = true });

                    treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = CONST_ASSIGNED_TO_ACTIVE_APPROVALS_TEXT, id = CONST_ASSIGNED_TO_ACTIVE_APPROVALS_ID, IsFolder = true });

                    treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = CONST_ASSIGNED_TO_COMPLETE_REVIEWS_TEXT, id = CONST_ASSIGNED_TO_COMPLETED_REVIEWS_ID, IsFolder = true });

                    treeCollection.Add(new ReviewMngtTreeItem() { hasChildren = true, text = "Closed Reviews", id = "-3", IsFolder = true });
                    output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                    output.MaxJsonLength = int.MaxValue;
                }

                if (id == "-2")
                {
                    if (reviewCollection != null)
                    {
                        // Unlike the requested-reviews tree, completed reviews are not mixed into
                        // the active folder here; they have their own folder, filled by
                        // GetCompleteReviewItems below.
                        treeCollection = GetActiveReviewItems(reviewCollection, treeCollection);
                        output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                        output.MaxJsonLength = int.MaxValue;
                    }
                    else if (mLastExceptionOccured != null)
                    {
                        // On a failed fetch with a recorded exception, the error is reported and
                        // null is returned, as in every folder branch.
                        ExceptionHelper.ReportException(mLastExceptionOccured);
                        return null;
                    }
                }

                if (id == "-3")
                {
                    if (reviewCollection != null)
                    {
                        treeCollection = GetClosedReviewItems(reviewCollection, treeCollection);
                        output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                        output.MaxJsonLength = int.MaxValue;
                    }
                    else if (mLastExceptionOccured != null)
                    {
                        ExceptionHelper.ReportException(mLastExceptionOccured);
                        return null;
                    }
                }

                if (id == CONST_ASSIGNED_TO_COMPLETED_REVIEWS_ID)
                {
                    if (reviewCollection != null)
                    {
                        treeCollection = GetCompleteReviewItems(reviewCollection, treeCollection);
                        output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                        output.MaxJsonLength = int.MaxValue;
                    }
                    else if (mLastExceptionOccured != null)
                    {
                        ExceptionHelper.ReportException(mLastExceptionOccured);
                        return null;
                    }
                }

                if (id == CONST_ASSIGNED_TO_ACTIVE_APPROVALS_ID)
                {
                    if (reviewCollection != null)
                    {
                        // The active-approvals folder is filled by its own selector over the same
                        // fetched collection.
                        treeCollection = GetActiveApprovals(reviewCollection, treeCollection);
                        output = Json(treeCollection, JsonRequestBehavior.AllowGet);
                        output.MaxJsonLength = int.MaxValue;
                    }
                    else if (mLastExceptionOccured != null)
                    {
                        ExceptionHelper.ReportException(mLastExceptionOccured);
                        return null;
                    }
                }
            }

            DebugLogger.LogDebug(string.Format("ReviewMngtController.PopulateAssignedTo():: End"));
            return output;
        }

        /// <summary>
        /// Refresh Assign To Me: Populate Active.Closed, Complete, and Active Approvals.
        /// </summary>
        /// <returns></returns>
        public ActionResult RefreshAssignToTreeCollection(string areaPathOperator,
            string areaPath)
        {
            DebugLogger.LogDebug(string.Format("ReviewMngtController.RefreshAssignToTreeCollection() :: Start"));
            string lastExceptionMessage = string.Empty;
            if (!string.IsNullOrEmpty(areaPathOperator) && !string.IsNullOrEmpty(areaPath))
            {
                AreaPathFilter areaPathFilterInfo = new AreaPathFilter();
                areaPathFilterInfo.AreaPathOperator = areaPathOperator;
                areaPathFilterInfo.AreaPath = areaPath;
                areaPathFilterInfo.AllReviewCheckBoxStatus = true;
                AreaPathFilterInfo = areaPathFilterInfo;
            }
            else
            {
                AreaPathFilterInfo = null;
            }

            List<ReviewMngtTreeItem> activeTreeCollection = new List<ReviewMngtTreeItem>();
            List<ReviewMngtTreeItem> completeReviewTreeCollection = new List<ReviewMngtTreeItem>();
            List<ReviewMngtTreeItem> closedTreeCollection = new List<ReviewMngtTreeItem>();
            List<ReviewMngtTreeItem> activeApprovalsReviewTreeCollection = new List<ReviewMngtTreeItem>();
            // One fetch with true and the area filter feeds all four groups. A null result leaves
            // all four lists empty and only sets the message.
            List<ReviewRequestInfo> reviewCollection = GetAssignedToMeReviewCollection(true,  areaPathOperator,
            areaPath).Result;
            if (reviewCollection != null)
            {
                activeTreeCollection = GetActiveReviewItems(reviewCollection, activeTreeCollection);
                closedTreeCollection = GetClosedReviewItems(reviewCollection, closedTreeCollection);
                completeReviewTreeCollection = GetCompleteReviewItems(reviewCollection, completeReviewTreeCollection);                
                activeApprovalsReviewTreeCollection = GetActiveApprovals(reviewCollection, activeApprovalsReviewTreeCollection);
            }
            else if (mLastExceptionOccured != null)
            {
                lastExceptionMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            // The response keys map to the four lazy folders: activeTreeColl to "-2",
            // activeApprovalsTreeColl and completeTreeColl to their constant ids, and
            // closeTreeColl to "-3".
            var output = Json(new
            {
                activeTreeColl = activeTreeCollection,
                activeApprovalsTreeColl = activeApprovalsReviewTreeCollection,
                closeTreeColl = closedTreeCollection,
                completeTreeColl = completeReviewTreeCollection,
                lastExceptionMessage = lastExceptionMessage
            }, JsonRequestBehavior.AllowGet);
            output.MaxJsonLength = int.MaxValue;
            DebugLogger.LogDebug(string.Format("ReviewMngtController.RefreshAssignToTreeCollection():: End"));
            return output;
        }

        /// <summary>
        /// Renders the default view for this action with no model.
        /// </summary>
        public ActionResult ReviewMngtMainPanel()
        {
            return View();
        }

        public ActionResult ReviewMacroPopUp(string containerId)
        {
            // The container id reaches the partial view only through ViewBag.ContainerId.
            ViewBag.ContainerId = containerId;
            return PartialView();
        }

        public ActionResult ReviewMacro()
        {
            // Renders the default view for this action with no model.
            return View();
        }
    }
}
