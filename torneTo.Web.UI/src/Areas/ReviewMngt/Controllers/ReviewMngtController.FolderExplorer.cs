/*
 * Builds the review-management folder tree for the browse page and finds a single review by id.
 * CompleteFolderModel fetches the current user's requested reviews and groups them into named
 * nodes. FolderModel then wraps those nodes into two top-level sections, "my requested" and
 * "assigned to me", and each leaf folder carries the comma-joined ids of its reviews.
 * PopulateReviewFolderExplorer hangs that tree under one root node, and
 * RefreshReviewFolderFileCollection rebuilds it with a forced refresh and can decorate items
 * through AddUserImageUrlAndEmptyFolder. GetOpenByUrlFile searches the grouped reviews for one id.
 * Filter and refresh state travel through the browse-page session values written by
 * SetBrowsePageInfoSession.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    /// <summary>
    /// Specific implementation to Deal with Review Management
    /// </summary>
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {

        /// <summary>
        /// Adds the user image URL and empty folder.
        /// </summary>
        /// <param name="childrens">The childrens.</param>
        /// <param name="withUserImageUrl">if set to <c>true</c> [with user image URL].</param>
        /// <param name="timeZoneOffset">The time zone offset.</param>
        /// <param name="isTimeStampShow">if set to <c>true</c> [is time stamp show].</param>
        /// <param name="dateFormat">The date format.</param>
        private void AddUserImageUrlAndEmptyFolder(ScItemCollection childrens, bool withUserImageUrl, float timeZoneOffset, bool isTimeStampShow, string dateFormat)
        {

            // Walks the item tree depth first and prepares each item for the client. It gives
            // every folder a non-null Children collection, sets or clears the modifier's
            // profile-image URL, and rewrites ModifiedDate into the requested display format.
            // Items are changed in place, and nothing is returned.
            DebugLogger.LogDebug("ReviewMngtController.AddUserImageUrlAndEmptyFolder() :: Start");
            // An exception is logged and not rethrown, so processing stops at the failing item and
            // later siblings keep their unformatted values.
            try
            {
                foreach (var children in childrens)
                {
                    // Folder handling applies only to items that are both marked IsFolder and
                    // actually of type ScFolderItem; any other item skips straight to the URL and
                    // date steps.
                    if (children.IsFolder)
                    {
                        var folder = children as ScFolderItem;

                        if (folder != null)
                        {
                            // A folder reported as having children but arriving with a null or
                            // empty collection gets an empty one instead of a recursive call. Only
                            // populated child collections are descended into, which is what ends
                            // the recursion.
                            if (folder.hasChildren)
                            {
                                if ((folder.Children == null || folder.Children.Count == 0))
                                {
                                    folder.Children = new ScItemCollection();
                                }
                                else
                                {
                                    // The recursive call passes the same flags, offset and format,
                                    // so every level of the tree is formatted the same way.
                                    this.AddUserImageUrlAndEmptyFolder(folder.Children, withUserImageUrl, timeZoneOffset, isTimeStampShow, dateFormat);
                                }
                            }
                            else
                            {
                                // Leaf folders also get an empty collection, so no folder leaves
                                // this method with Children set to null.
                                folder.Children = new ScItemCollection();
                            }
                        }
                    }



                    // The URL is built only when the caller asks for it and the item has a
                    // ModifiedBy value. Every other item has its URL set to null, so a stale value
                    // from an earlier pass does not survive.
                    if (withUserImageUrl && (!string.IsNullOrEmpty(children.ModifiedBy)))
                    {
                        // Points to the Base controller's GetTfsUserProfileImage action, with an
                        // empty project name, the account name derived from ModifiedByName, and
                        // the current UI guid as route values.
                        children.ModifiedUserImageUrl = Url.Action("GetTfsUserProfileImage", "Base",
                            new { projName = "", modifiedBy = UIUtility.GetValidUserAccountName(children.ModifiedByName), currentUiGuid = GetCurrentUiGuid(true) });
                    }
                    else
                    {
                        children.ModifiedUserImageUrl = null;
                    }

                    DateTime postTime;
                    // Parsing uses the invariant culture. If ModifiedDate does not parse, for
                    // example when it is empty, the string is left exactly as it was.
                    if (DateTime.TryParse(children.ModifiedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out postTime))
                    {
                        // The parsed time is shifted by timeZoneOffset and rendered in dateFormat,
                        // with the time part shown only when isTimeStampShow is true.
                        children.ModifiedDate = CommonUtility.GetFormattedDateTimePattern(postTime, dateFormat, timeZoneOffset, false, isTimeStampShow);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.AddUserImageUrlAndEmptyFolder() :: End");
        }

        /// <summary>
        /// Refreshes the review requested folder file collection.
        /// </summary>
        public async Task<JsonResult> RefreshReviewFolderFileCollection(string fileType,string componentName, bool withCreatedInfo = false, bool withWorkItem = true, bool withModifiedInfo = false, bool withUserImageUrl = false)
        {
            // Rebuilds the whole review tree with a forced refresh and returns it as JSON under
            // the key refreshedRequestfolderCollection. The other parameters do not affect the
            // result.
            DebugLogger.LogDebug("ReviewMngtController.RefreshReviewFolderFileCollection() :: Start");
            ScItemCollection refreshFolderCollection = null;
            try
            {
                // Passing true forces CompleteFolderModel to reload both review collections
                // instead of reusing session state.
                refreshFolderCollection = CompleteFolderModel(true);
                if (withUserImageUrl)
                {
                    // Decoration runs only when the caller requests user image URLs; otherwise the
                    // tree is returned as CompleteFolderModel built it.
                    this.AddUserImageUrlAndEmptyFolder(refreshFolderCollection, withUserImageUrl);
                }
            }
            catch (Exception ex)
            {
                // If an exception escapes, it is logged and the JSON is still returned with
                // whatever collection was assigned, possibly null.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngtController.RefreshReviewFolderFileCollection() :: End");
            return Json(new { refreshedRequestfolderCollection = refreshFolderCollection }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Populates the review requested folder explorer.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public ActionResult PopulateReviewFolderExplorer(string id, string componentName, bool withUserImageUrl = false)
        {
            // Returns the explorer's root node as a JSON array. Only a request without an id gets
            // the root; any non-empty id yields an empty array.
            DebugLogger.LogDebug("ReviewMngtController.PopulateReviewFolderExplorer() :: Start");
            ScItemCollection scItemCollection = new ScItemCollection();

            if (string.IsNullOrEmpty(id))
            {
                // The single root node is named from the component's display name and sits at path
                // "/", so the two review sections appear beneath it.
                var scFolderItem = new ScFolderItem();
                scFolderItem.Name = UIUtility.GetComponentDisplayName(componentName);
                scFolderItem.RelServerPath = "/";
                scFolderItem.Children = new ScItemCollection();
                scItemCollection.Add(scFolderItem);

                // Built without a forced refresh, so the review collections may come from session
                // state set by earlier requests.
                scFolderItem.Children = this.CompleteFolderModel(false);

            }

            var output = Json(scItemCollection, JsonRequestBehavior.AllowGet);
            // Lifts the serializer's length limit so a large review tree does not fail to
            // serialize.
            output.MaxJsonLength = Int32.MaxValue;
            DebugLogger.LogDebug("ReviewMngtController.PopulateReviewFolderExplorer() :: End");
            return output;
        }

        /// <summary>
        /// Completes the folder model.
        /// </summary>
        /// <returns></returns>
        private ScItemCollection CompleteFolderModel(bool foreceTorefresh, string areaPathOperator = null, string areaPath = null)
        {
            // Builds the two-section tree: "my requested reviews" holds Active Requests and Closed
            // Reviews, and "assigned to me" holds four status folders. All items are added to
            // rootFolder only at the very end, so any exception before then returns an empty
            // collection instead of a partial tree.
            DebugLogger.LogDebug("ReviewMngtController.CompleteFolderModel() :: Start");
            ScItemCollection rootFolder = new ScItemCollection();
            try
            {

                ScItemCollection myRequestedReviewFolderSection = new ScItemCollection();
                ScItemCollection assignToMeReviewFolderSection = new ScItemCollection();


                Task<List<ReviewRequestInfo>> myReviewsTask;
                List<ReviewRequestInfo> myReviews = null;

                // The area-path filter is used only when both operator and path are non-null and
                // non-empty. Supplying only one of them falls back to the unfiltered branch.
                if (areaPathOperator != null && areaPath != null && areaPathOperator != "" && areaPath != "")
                {
                    // A filtered request always forces a refresh and records the filter in the
                    // session, so later calls such as GetOpenByUrlFile can reapply it.
                    SetBrowsePageInfoSession(true, areaPathOperator, areaPath);
                    // Task.Run runs the async fetches off the request context. Blocking on Result
                    // afterwards therefore waits for them without resuming on the request thread.
                    myReviewsTask = Task.Run(async () => { return await GetMyRequestReviewCollection(true, areaPathOperator, areaPath); });
                    // The assigned-to-me fetch is started, but its task is not kept or awaited.
                    Task.Run(async () => { return await GetAssignedToMeReviewCollection(true, areaPathOperator, areaPath); });
                }
                else
                {
                    SetBrowsePageInfoSession(foreceTorefresh);
                    myReviewsTask = Task.Run(async () => { return await GetMyRequestReviewCollection(foreceTorefresh); });
                    Task.Run(async () => { return await GetAssignedToMeReviewCollection(foreceTorefresh); });
                }

                // Blocks until the requested-review list is available, because the grouping below
                // needs it.
                myReviews = myReviewsTask.Result;

                // GetMyRequestNodeReviews groups the reviews into collections keyed by node name.
                // A missing key throws KeyNotFoundException, which the catch below turns into an
                // empty result.
                var reviewMngtMyReviewItems = Task.Run(() => this.GetMyRequestNodeReviews(myReviews)).Result;

                ScItemCollection currentApprovalPathItems = reviewMngtMyReviewItems["Active Requests"];
                ScItemCollection closeApprovalPathItems = new ScItemCollection();

                // Joins the review ids of the tree items into one comma-separated string, for
                // example ids "12" and "15" give "12,15". An empty collection gives an empty
                // string.
                string activeRequestIdies = string.Join(",", currentApprovalPathItems.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => { return c.ReviewId; }));
                string closedRequestIdies = string.Join(",", closeApprovalPathItems.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => { return c.ReviewId; }));

                ScItemCollection assigToMyCurrentApprovalPathItems = new ScItemCollection();
                ScItemCollection assigToMyCurrentAtivePathItems = new ScItemCollection();
                ScItemCollection assigToMyClosedReviewPathItemse = new ScItemCollection();
                ScItemCollection assigToMyCompletedReviewPathItems = new ScItemCollection();
                string asigtoMeActiveReqIdies = string.Join(",", assigToMyCurrentAtivePathItems.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => { return c.ReviewId; }));
                string asigtoMeActiveApprovalReqIdies = string.Join(",", assigToMyCurrentApprovalPathItems.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => { return c.ReviewId; }));
                string asigtoMeCompletedReqIdies = string.Join(",", assigToMyCompletedReviewPathItems.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => { return c.ReviewId; }));
                string asigtoMeClosedReqIdies = string.Join(",", assigToMyClosedReviewPathItemse.OfType<ReviewMngtBrowsePageTreeItem>().Select(c => { return c.ReviewId; }));

                // Each status folder gets a display name, a path constant, its items and its
                // joined ids. The two sections reuse the same "Active Requests" and "Closed
                // Reviews" names, so their paths are what tell them apart.
                ReviewWrapperFolderItem currentApprovalPath = FolderModel("Active Requests", COST_MY_REQUEST_REVIEW_ACTIVE_REQUEST_PATH, currentApprovalPathItems, true, activeRequestIdies);
                ReviewWrapperFolderItem closeApprovalPath = FolderModel("Closed Reviews", COST_MY_REQUEST_REVIEW_CLOSED_REVIEW_PATH, closeApprovalPathItems, true, closedRequestIdies);
                ReviewWrapperFolderItem assigToMecurrentApprovalPath = FolderModel("Active Requests", COST_REVIEW_ASSIGN_TO_ME_ACTIVE_REQUEST_PATH, assigToMyCurrentAtivePathItems, true, asigtoMeActiveReqIdies);
                ReviewWrapperFolderItem assigToMeActiveApprovalPath = FolderModel(CONST_ASSIGNED_TO_ACTIVE_APPROVALS_TEXT, COST_REVIEW_ASSIGN_TO_ME_ACTIVE_APPROVAL_PATH, assigToMyCurrentApprovalPathItems, true, asigtoMeActiveApprovalReqIdies);
                ReviewWrapperFolderItem assigToMeCompleteApprovalPath = FolderModel(CONST_ASSIGNED_TO_COMPLETE_REVIEWS_TEXT, COST_REVIEW_ASSIGN_TO_ME_COMPLETE_REVIEW_PATH, assigToMyCompletedReviewPathItems, true, asigtoMeCompletedReqIdies);
                ReviewWrapperFolderItem assigToMeCloseApprovalPath = FolderModel("Closed Reviews", COST_REVIEW_ASSIGN_TO_ME_CLOSED_REVIEW_PATH, assigToMyClosedReviewPathItemse, true, asigtoMeClosedReqIdies);


                myRequestedReviewFolderSection.Add(currentApprovalPath);
                myRequestedReviewFolderSection.Add(closeApprovalPath);

                assignToMeReviewFolderSection.Add(assigToMecurrentApprovalPath);
                assignToMeReviewFolderSection.Add(assigToMeActiveApprovalPath);
                assignToMeReviewFolderSection.Add(assigToMeCompleteApprovalPath);
                assignToMeReviewFolderSection.Add(assigToMeCloseApprovalPath);


                // The section folders carry null ids, because their children are folders rather
                // than reviews.
                ReviewWrapperFolderItem myRequestedReviewFolder = FolderModel(CONST_MY_REQUESTED_REVIEWS_TEXT, "/" + CONST_MY_REQUESTED_REVIEWS_TEXT, myRequestedReviewFolderSection, true, null);
                ReviewWrapperFolderItem assignToMeReviewFolder = FolderModel(CONST_ASSIGNED_TO_REVIEWS_TEXT, COST_ASSIGN_TO_ME_PATH, assignToMeReviewFolderSection, true, null);

                rootFolder.Add(myRequestedReviewFolder);
                rootFolder.Add(assignToMeReviewFolder);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.CompleteFolderModel() :: End");
            return rootFolder;
        }

        /// <summary>
        /// Converts the review list to tree items.
        /// </summary>
        /// <param name="reviewList">The review list.</param>
        /// <param name="relServerPath">The relative server path.</param>
        /// <param name="treeBit">if set to <c>true</c> [tree bit].</param>
        /// <returns></returns>
        private ScItemCollection ConvertFileReviewModel(List<ReviewMngtTreeItem> reviewList, string relServerPath, bool treeBit, bool otherNodeBit = false)
        {
            // Maps each review tree item into a browse-page tree item. It copies the review's own
            // fields, sets a fixed icon and file type, and derives the creator, modifier and path
            // fields from nested user info.
            DebugLogger.LogDebug("ReviewMngtController.ConvertFileReviewModel() :: Start");
            ScItemCollection scFiles = new ScItemCollection();
            try
            {
                // Reading InitiatorUserInfo or LastModifiedBy of an item where they are null
                // throws. The catch then returns the items converted so far.
                foreach (var item in reviewList)
                {

                    ReviewMngtBrowsePageTreeItem scItem = new ReviewMngtBrowsePageTreeItem();
                    scItem.Approvers = item.Approvers;
                    scItem.AreaPath = item.AreaPth;
                    scItem.AuditReportsAttachedStatus = item.AuditReportsAttachedStatus;
                    scItem.AutoClosed = item.AutoClosed;
                    scItem.ChangeState = item.ChangeState;
                    scItem.CurrentUserRespondAll = item.CurrentUserRespondAll;
                    scItem.ExistsInMongo = item.ExistsInMongo;
                    scItem.InitiatorEmailId = item.InitiatorEmailId;
                    scItem.InitiatorUserInfo = item.InitiatorUserInfo;
                    scItem.IsFolder = item.IsFolder;
                    scItem.LinkComponentData = item.LinkComponentData;
                    scItem.PostState = item.PostState;
                    scItem.ReviewState = item.ReviewState;
                    scItem.StakeHolders = item.StakeHolders;
                    scItem.Tag = item.Tag;
                    scItem.TeamId = item.TeamId;
                    scItem.TeamName = item.TeamName;
                    scItem.WorkIremHistoryInProcess = item.WorkIremHistoryInProcess;
                    scItem.approveAsPackage = item.approveAsPackage;
                    scItem.autoCloseRuleApplied = item.autoCloseRuleApplied;
                    scItem.createdBy = item.createdBy;
                    scItem.createdDate = item.createdDate;
                    scItem.currentUserIsApprover = item.currentUserIsApprover;
                    scItem.currentUserIsInitiator = item.currentUserIsInitiator;
                    scItem.dueDate = item.dueDate;
                    scItem.errorMessage = item.errorMessage;
                    scItem.formattedCreatedDate = item.formattedCreatedDate;
                    scItem.hasChildren = item.hasChildren;
                    scItem.id = item.id;
                    scItem.isReviewAssignedToMe = item.isReviewAssignedToMe;
                    scItem.reAuthenticationRequired = item.reAuthenticationRequired;
                    scItem.reqReviewDescription = item.reqReviewDescription;
                    scItem.BaselineRelServerPath = item.RelServerPath;
                    scItem.imageUrl = "../Content/Icons/smartdocs.ico";
                    scItem.FileType = "document-template";
                    scItem.Name = item.text;
                    scItem.text = item.text;
                    scItem.CreatedBy = item.InitiatorEmailId;
                    scItem.CreatedByName = item.InitiatorUserInfo.DisplayName;
                    scItem.CreatedDate = item.createdDate;
                    scItem.ModifiedBy = item.LastModifiedBy.AccountName;
                    scItem.ModifiedByName = item.LastModifiedBy.DisplayName;
                    scItem.ModifiedDate = item.LastModifiedDate;
                    // Each item's path is the parent path plus its text, for example "/Active" and
                    // "Spec" give "/Active/Spec".
                    scItem.RelServerPath = relServerPath + "/" + item.text;
                    // ReviewId is the field that the id joins in CompleteFolderModel and the
                    // lookup in GetOpenByUrlFile compare against.
                    scItem.ReviewId = item.id;
                    scItem.spriteCssClass = item.spriteCssClass;
                    scItem.ReviewFileToolTip = setReviewFileToolTip(item.spriteCssClass, item.text);
                    // treeBit and otherNodeBit tag which tree section the item belongs to.
                    scItem.MyRequestedReviews = treeBit;
                    scItem.OtherReviews = otherNodeBit;
                    scItem.CreatedOn = item.createdOn;
                    scFiles.Add(scItem);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.ConvertFileReviewModel() :: Start");
            return scFiles;
        }

        /// <summary>
        /// Folders the model.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="relServerPath">The relative server path.</param>
        /// <param name="children">The child items.</param>
        /// <returns></returns>
        private ReviewWrapperFolderItem FolderModel(string name, string relServerPath, ScItemCollection children, bool isRoot, string filesIdies)
        {
            // Wraps a set of children into a folder item and derives a DOM-friendly folder id from
            // the path.
            DebugLogger.LogDebug("ReviewMngtController.FolderModel() :: Start");
            ReviewWrapperFolderItem folderItem = new ReviewWrapperFolderItem();
            try
            {
                // Both slashes and spaces become hyphens, for example "/My Reviews" gives
                // "-My-Reviews". Paths differing only in those characters therefore share an id.
                var folderId = relServerPath.Replace("/", "-").Replace(" ", "-");
                folderItem.Name = name;
                folderItem.RelServerPath = relServerPath;
                folderItem.Children = children;
                folderItem.isRoot = isRoot;
                folderItem.fileIdies = filesIdies;
                folderItem.folderId = folderId;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.FolderModel() :: End");
            return folderItem;
        }


        /// <summary>
        /// Finds one review by id for opening from a URL. It looks first in the user's closed
        /// requested reviews, then in the four assigned-to-me groups, and returns the first match
        /// as JSON. There is no try/catch here, so fetch or session errors propagate to the caller.
        /// </summary>
        [HttpGet]
        public ActionResult GetOpenByUrlFile(int reviewId)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetOpenByUrlFile() :: Start");
            JsonResult jsonAction = null;
            // The first lookup never forces a refresh.
            var myReviewsTask = Task.Run(async () => { return await GetMyRequestReviewCollection(false); });
            List<ReviewRequestInfo> myReviews = myReviewsTask.Result;

            ScItemCollection myClosedReviewNodeReviews = Task.Run(() => this.GetMyRequestNodeReviews(myReviews)).Result["Closed Reviews"];

            // Ids are compared as strings, so reviewId 42 matches only a ReviewId of exactly "42".
            ReviewMngtBrowsePageTreeItem reviewMngtItem = myClosedReviewNodeReviews.OfType<ReviewMngtBrowsePageTreeItem>().FirstOrDefault(item => item.ReviewId == reviewId.ToString());

            if (reviewMngtItem == null)
            {

                // The session dictionary must contain "forceToRefresh" holding a value bool.Parse
                // accepts, such as "True" or "false"; otherwise this request throws.
                var updateSessionInfo = GetUpdateBrowsePageInfoSession();
                var forceToRefreshStr = updateSessionInfo["forceToRefresh"];
                bool foreceTorefresh = bool.Parse(forceToRefreshStr);
                string areaOperator = null, areaPath = null;
                // The stored filter is reused only when both the operator and path keys exist.
                if (updateSessionInfo.ContainsKey("areaOperator") && updateSessionInfo.ContainsKey("areaPath"))
                {
                    areaOperator = updateSessionInfo["areaOperator"];
                    areaPath = updateSessionInfo["areaPath"];
                }
                // The session is reset to a non-forced state before the fetch below, which uses
                // the values read above.
                SetBrowsePageInfoSession(false);

                Task<List<ReviewRequestInfo>> assigToMyReviewsTask;

                // With a stored filter, the fetch is always forced and filtered, matching the
                // filtered branch of CompleteFolderModel.
                if (areaOperator != null && areaPath != null && areaOperator != "" && areaPath != "")
                {
                    assigToMyReviewsTask = Task.Run(async () => { return await GetAssignedToMeReviewCollection(true, areaOperator, areaPath); });
                }
                else
                {
                    assigToMyReviewsTask = Task.Run(async () => { return await GetAssignedToMeReviewCollection(foreceTorefresh); });
                }

                List<ReviewRequestInfo> assigToMyReviews = assigToMyReviewsTask.Result;
                var assignToItemsTask = Task.Run(() => this.GetAssignToNodeReviews(assigToMyReviews));
                Dictionary<string, ScItemCollection> assignToMyNodeReviewItems = assignToItemsTask.Result;


                // Each group key must exist in the dictionary, or the indexer throws.
                List<ReviewMngtBrowsePageTreeItem> currentRequestItems = assignToMyNodeReviewItems["Active Requests"].OfType<ReviewMngtBrowsePageTreeItem>().ToList();
                List<ReviewMngtBrowsePageTreeItem> activeApprovalItems = assignToMyNodeReviewItems[CONST_ASSIGNED_TO_ACTIVE_APPROVALS_TEXT].OfType<ReviewMngtBrowsePageTreeItem>().ToList();
                List<ReviewMngtBrowsePageTreeItem> completeReviewItems = assignToMyNodeReviewItems[CONST_ASSIGNED_TO_COMPLETE_REVIEWS_TEXT].OfType<ReviewMngtBrowsePageTreeItem>().ToList();
                List<ReviewMngtBrowsePageTreeItem> closeReviewItems = assignToMyNodeReviewItems["Closed Reviews"].OfType<ReviewMngtBrowsePageTreeItem>().ToList();

                // The groups are searched in the order active requests, active approvals,
                // completed reviews, closed reviews, so the first group containing the id wins.
                reviewMngtItem = new List<List<ReviewMngtBrowsePageTreeItem>> { currentRequestItems, activeApprovalItems, completeReviewItems, closeReviewItems }
                                    .SelectMany(list => list).FirstOrDefault(item => item.ReviewId == reviewId.ToString());

                if (reviewMngtItem == null)
                {
                    // When nothing matches, the response has neither a success flag nor a myReview
                    // member.
                    jsonAction = Json(new { failed = false });

                }
                else
                {
                    jsonAction = Json(new { success = true, myReview = reviewMngtItem });
                }

            }
            else
            {
                jsonAction = Json(new { success = true, myReview = reviewMngtItem });
            }

            // Set on the result after creation because the action is served over GET and the
            // review payload can be large.
            jsonAction.MaxJsonLength = Int32.MaxValue;
            jsonAction.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            DebugLogger.LogDebug("ReviewMngtController.GetOpenByUrlFile() :: End");
            return jsonAction;
        }
    }

}
