/*
 * Keeps per-user review lists for the current server collection, project and team in nested
 * dictionaries reached through controller properties, and turns those reviews into tree nodes and
 * related view data. The Set…Session methods store a list under an outer key built from
 * TfsServerURL and ProjectCollectionName and an inner key built from ProjectUri and TeamName. The
 * Get…Session and Remove… methods rebuild the same two keys, so all of them must agree on that
 * format. SetExpiredReviews and SetAssignedToMeCurrentUserRespondedAllProp change flags on review
 * objects in place and keep matching entries in the requested and assigned lists in step. The last
 * two methods fetch responded users from a remote review service over HTTP and hand them back as
 * JSON.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Models.JQX_QueryDropDown;
using System.Web;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Sets the expired reviews.
        /// </summary>
        /// <param name="listAssifnedToMeReviews">The list assifned to me reviews.</param>
        /// <param name="listMyReviews">The list my reviews.</param>
        private void SetExpiredReviews(List<ReviewRequestInfo> listAssifnedToMeReviews
                                      , List<ReviewRequestInfo> listMyReviews)
        {
            // Collects each expired review id once, so the single UpdateExpiredReviews call at the
            // end gets no duplicates even when a review appears in both lists.
            var expiredReviewIds = new List<int>();
            if (listMyReviews != null)
            {
                foreach (var myReviews in listMyReviews)
                {
                    // An expired review is shown as closed and its Expired flag is cleared, so a
                    // later call over the same objects finds nothing new to report for it.
                    if (myReviews.Expired)
                    {
                        myReviews.ReviewState = ReviewStates.Closed;
                        myReviews.Expired = false;
                        if (!expiredReviewIds.Exists(id => id == myReviews.ReviewId))
                        {
                            expiredReviewIds.Add(myReviews.ReviewId);
                        }

                        // The same review can sit in both lists. The assigned copy is closed too
                        // and takes this entry's CloseReviewStatus, so both views show the same
                        // closing reason. Its own Expired flag is left as it was, so the second
                        // loop still visits it.
                        if (listAssifnedToMeReviews != null)
                        {
                            var assignedReview = listAssifnedToMeReviews.Find(review => review.ReviewId == myReviews.ReviewId);
                            if (assignedReview != null)
                            {
                                assignedReview.ReviewState = ReviewStates.Closed;
                                assignedReview.CloseReviewStatus = myReviews.CloseReviewStatus;
                            }
                        }
                    }
                }
            }

            // Second pass, mirroring the first from the assigned side. Example: review 7, expired
            // in both lists, is closed and recorded in the first pass. Here its assigned copy has
            // its flag cleared, 7 is not added again, and the requested copy receives the assigned
            // copy's CloseReviewStatus. A review expired only in the assigned list is handled
            // wholly here.
            if (listAssifnedToMeReviews != null)
            {
                foreach (var assigneToMeReview in listAssifnedToMeReviews)
                {
                    if (assigneToMeReview.Expired)
                    {
                        assigneToMeReview.ReviewState = ReviewStates.Closed;
                        assigneToMeReview.Expired = false;
                        if (!expiredReviewIds.Exists(id => id == assigneToMeReview.ReviewId))
                        {
                            expiredReviewIds.Add(assigneToMeReview.ReviewId);
                        }

                        if (listMyReviews != null)
                        {
                            var myReview = listMyReviews.Find(review => review.ReviewId == assigneToMeReview.ReviewId);
                            if (myReview != null)
                            {
                                myReview.ReviewState = ReviewStates.Closed;
                                myReview.CloseReviewStatus = assigneToMeReview.CloseReviewStatus;
                            }
                        }
                    }
                }
            }

            // The store is only updated when at least one review expired. With both lists null or
            // nothing expired, no call is made.
            if (expiredReviewIds.Count > 0)
            {
                UpdateExpiredReviews(expiredReviewIds);
            }
        }


        /// <summary>
        /// Sets the current user responded all property.
        /// </summary>
        /// <param name="reqReviewItemId">The req review item identifier.</param>
        public void SetAssignedToMeCurrentUserRespondedAllProp(string reqReviewItemId)
        {
            DebugLogger.LogDebug("ReviewMngtController.SetAssignedToMeCurrentUserRespondedAllProp(): start");
            #region Defensive code
            // A null or empty id leaves both collections untouched.
            if (string.IsNullOrEmpty(reqReviewItemId))
            {
                DebugLogger.LogDebug("Request Review item id is null or empty.");
                DebugLogger.LogDebug("ReviewMngtController.SetAssignedToMeCurrentUserRespondedAllProp(): End");
                return;
            }
            #endregion Defensive code 
            // Convert.ToInt32 throws a FormatException for text that is not a whole number, and
            // nothing here catches it, so the caller sees the exception.
            int reqReviewrWorkItemId = Convert.ToInt32(reqReviewItemId);
            var assignedToMeReviewRequestInfoCollection = this.AssignToMeReviewRequestInfoCollection;

            if (assignedToMeReviewRequestInfoCollection != null)
            {
                // Only the first review with this id is flagged. The changed collection is then
                // assigned back through the property setter, so whatever lies behind the setter
                // receives the update.
                var assignedToMeReviewRequestInfo = assignedToMeReviewRequestInfoCollection.FirstOrDefault<ReviewRequestInfo>(item => item.ReviewId == reqReviewrWorkItemId);
                if (assignedToMeReviewRequestInfo != null)
                {
                    assignedToMeReviewRequestInfo.CurrentUserRespondedAll = true;
                    AssignToMeReviewRequestInfoCollection = assignedToMeReviewRequestInfoCollection;
                }
            }

            // The requested-reviews collection is checked independently, so a review the user both
            // requested and was assigned ends up flagged in both.
            var myReviewRequestInfoCollection = this.MyReviewRequestInfoCollection;

            if (myReviewRequestInfoCollection != null)
            {
                var myReviewRequestInfo = myReviewRequestInfoCollection.FirstOrDefault<ReviewRequestInfo>(item => item.ReviewId == reqReviewrWorkItemId);
                if (myReviewRequestInfo != null)
                {
                    myReviewRequestInfo.CurrentUserRespondedAll = true;
                    MyReviewRequestInfoCollection = myReviewRequestInfoCollection;
                }
            }
            DebugLogger.LogDebug("ReviewMngtController.SetAssignedToMeCurrentUserRespondedAllProp(): End");
        }

        /// <summary>
        /// Befores the get query work items count.
        /// </summary>
        /// <returns></returns>
        public OperationResult BeforeGetQueryWorkItemsCount()
        {
            // Hook with no side effects that always reports success, so the count workflow can
            // call it unconditionally.
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Afters the get query work items count.
        /// </summary>
        /// <returns></returns>
        public OperationResult AfterGetQueryWorkItemsCount()
        {
            // Matching after-hook, which also always returns success without doing anything else.
            return new OperationResult(OperationStatusTypes.Success);
        }

        /// <summary>
        /// Applies the HTML decode to user information collection name.
        /// </summary>
        /// <param name="userInfos">The user information.</param>
        /// <returns></returns>
        private List<UserInfo> ApplyHtmlDecodeToUserInfoCollectionName(List<UserInfo> userInfos)
        {
            DebugLogger.LogDebug("ReviewMngtController.ApplyHtmlDecodeToUserInfoCollectionName() : START");
            // Names are decoded in place, so the returned list is the same object as the argument.
            // If a step throws, the error is logged and the list comes back with only the names
            // before the failure decoded. A null argument fails in the loop, is logged, and null
            // is returned.
            try
            {
                foreach (var user in userInfos)
                {
                    // Null or empty names are skipped. A decoded name such as "A &amp; B" becomes
                    // "A & B".
                    if (!string.IsNullOrEmpty(user.Name))
                    {
                        user.Name = WebUtility.HtmlDecode(user.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.ApplyHtmlDecodeToUserInfoCollectionName() : END");
            return userInfos;
        }

        /// <summary>
        /// Gets the ej tree grid view item information list.
        /// </summary>
        /// <param name="parentId">The parent identifier.</param>
        /// <param name="reviewsCollection">The reviews collection.</param>
        /// <returns></returns>
        private List<JQXTreeItemInfoForScItems> GetEjTreeGridViewItemInfoList(string parentId, List<ReviewRequestInfo> reviewsCollection)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetEjTreeGridViewItemInfoList() : START");
            // Every review becomes one flat leaf node under parentId. Its id is the review id as
            // text, its label is the title, and its value is the fixed marker "Review". On an
            // exception, the nodes built so far are returned, and the inner exception is logged
            // when there is one, otherwise the exception itself.
            var jqxTreeItemInfoList = new List<JQXTreeItemInfoForScItems>();
            try
            {
                JQXTreeItemInfoForScItems jqxTreeItemInfo = null;
                foreach (var reviewInfo in reviewsCollection)
                {
                    jqxTreeItemInfo = new JQXTreeItemInfoForScItems
                    {
                        id = reviewInfo.ReviewId.ToString(),
                        text = reviewInfo.ReviewTitle,
                        parentid = parentId,
                        value = "Review",
                        componentname = ComponentName.torneToWebReviewManagement.ToString(),
                        hasChildren = false,
                        children = null
                    };
                    jqxTreeItemInfoList.Add(jqxTreeItemInfo);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.GetEjTreeGridViewItemInfoList() : END");
            return jqxTreeItemInfoList;
        }
        /// <summary>
        /// Gets the JQX tree item information list.
        /// </summary>
        /// <param name="parentId">The parent identifier.</param>
        /// <param name="reviewsCollection">The reviews collection.</param>
        /// <returns></returns>
        private List<JQXTreeItemInfoForScItems> GetJQXTreeItemInfoList(string parentId
                                                                          , List<ReviewRequestInfo> reviewsCollection
                                                                          , List<JQXTreeItemInfoForScItems> jqxTreeItemInfoList)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetJQXTreeItemInfoList() : START");
            try
            {
                // Unlike the tree-grid variant, nodes are appended to the list the caller passes
                // in, so a folder node added first stays at the head. hasChildren and children
                // keep their default values. A null reviewsCollection fails in the loop and is
                // logged, and the caller's list comes back unchanged.
                JQXTreeItemInfoForScItems jqxTreeItemInfo = null;
                foreach (var reviewInfo in reviewsCollection)
                {
                    jqxTreeItemInfo = new JQXTreeItemInfoForScItems
                    {
                        id = reviewInfo.ReviewId.ToString(),
                        text = reviewInfo.ReviewTitle,
                        parentid = parentId,
                        value = "Review",
                        componentname = ComponentName.torneToWebReviewManagement.ToString()
                    };
                    jqxTreeItemInfoList.Add(jqxTreeItemInfo);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            DebugLogger.LogDebug("ReviewMngtController.GetJQXTreeItemInfoList() : END");
            return jqxTreeItemInfoList;
        }


        /// <summary>
        /// Gets my reviews for JQX drop down widget.
        /// </summary>
        /// <returns></returns>
        private List<JQXTreeItemInfoForScItems> GetMyReviewsForJqxDropDownWidget()
        {
            DebugLogger.LogDebug("ReviewMngtController.GetMyReviewsForJqxDropDownWidget() : START");
            var jqxTreeItemInfoList = new List<JQXTreeItemInfoForScItems>();
            // The folder node is the parent of every requested review. Its id "/My_Reviews"
            // becomes each child's parentid, and the folder itself hangs under "/" plus the
            // component name.
            var parentTeamExplorerFolderJqxTreeItemInfo = new JQXTreeItemInfoForScItems
            {
                id = "/My_Reviews",
                text = CONST_MY_REQUESTED_REVIEWS_TEXT,
                parentid = "/" + ComponentName.torneToWebReviewManagement.ToString(),
                value = "IsFolder",
                componentname = ComponentName.torneToWebReviewManagement.ToString()
            };
            jqxTreeItemInfoList.Add(parentTeamExplorerFolderJqxTreeItemInfo);
            // Blocks on the asynchronous fetch with Result, since this method is synchronous. If
            // the collection is null, GetJQXTreeItemInfoList logs the failure and only the folder
            // node is returned.
            var reviewCollection = (GetMyRequestReviewCollection(false, null, null)).Result;
            DebugLogger.LogDebug("ReviewMngtController.GetMyReviewsForJqxDropDownWidget() : END");
            // The end message is logged before the child nodes are built, so it does not mark the
            // real end of the work.
            return GetJQXTreeItemInfoList(parentTeamExplorerFolderJqxTreeItemInfo.id, reviewCollection, jqxTreeItemInfoList);
        }

        /// <summary>
        /// Gets the reviews assigned to me for JQX drop down widget.
        /// </summary>
        /// <returns></returns>
        private List<JQXTreeItemInfoForScItems> GetAssignedToReviewsForJqxDropDownWidget()
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAssignedToReviewsForJqxDropDownWidget() : START");
            var jqxTreeItemInfoList = new List<JQXTreeItemInfoForScItems>();
            // Same shape as the requested-reviews widget, with the folder id "/AssignedTo_Reviews"
            // as the parent of each assigned review.
            var parentTeamExplorerFolderJqxTreeItemInfo = new JQXTreeItemInfoForScItems
            {
                id = "/AssignedTo_Reviews",
                text = CONST_ASSIGNED_TO_REVIEWS_TEXT,
                parentid = "/" + ComponentName.torneToWebReviewManagement.ToString(),
                value = "IsFolder",
                componentname = ComponentName.torneToWebReviewManagement.ToString()
            };
            jqxTreeItemInfoList.Add(parentTeamExplorerFolderJqxTreeItemInfo);
            // Also blocks on Result. A null result leaves only the folder node in the returned
            // list.
            var reviewCollection = (GetAssignedToMeReviewCollection(false, null, null)).Result;
            DebugLogger.LogDebug("ReviewMngtController.GetAssignedToReviewsForJqxDropDownWidget() : END");
            return GetJQXTreeItemInfoList(parentTeamExplorerFolderJqxTreeItemInfo.id, reviewCollection, jqxTreeItemInfoList);
        }

        /// <summary>
        /// Removes my reviews session information of team.
        /// </summary>
        private void RemoveMyReviewsSessionInfoOfTeam()
        {
            DebugLogger.LogDebug("ReviewMngtController.RemoveMyReviewsSessionInfoOfTeam() : START");
            // Outer key for the current server and collection. Example: with TfsServerURL "S" and
            // ProjectCollectionName "C", the key is "S/C".
            string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;
            if (this.MyReviewItemsInfo != null && this.MyReviewItemsInfo.ContainsKey(tfsCollectionKey))
            {
                var tfsCollectionReviewsInfoList = this.MyReviewItemsInfo[tfsCollectionKey];
                // The inner key is ProjectUri followed directly by TeamName, with no separator.
                // With ProjectUri "P", the key is "PT" for team "T" and just "P" when TeamName is
                // null or empty.
                string teamExplorerProjectNameKey = ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName);
                if (tfsCollectionReviewsInfoList.ContainsKey(teamExplorerProjectNameKey))
                {
                    // Only the entry for the current project and team is dropped. The outer entry
                    // stays, even if it is now empty, and other projects and teams under the same
                    // collection are kept. Writing the dictionary back through the indexer stores
                    // the same instance again.
                    tfsCollectionReviewsInfoList.Remove(teamExplorerProjectNameKey);
                    this.MyReviewItemsInfo[tfsCollectionKey] = tfsCollectionReviewsInfoList;
                }
            }
            DebugLogger.LogDebug("ReviewMngtController.RemoveMyReviewsSessionInfoOfTeam() : END");
        }

        /// <summary>
        /// Removes the assigned to me reviews session information of team.
        /// </summary>
        private void RemoveAssignedToMeReviewsSessionInfoOfTeam()
        {
            DebugLogger.LogDebug("ReviewMngtController.RemoveAssignedToMeReviewsSessionInfoOfTeam() : START");
            string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;
            // Same removal as for requested reviews, applied to the assigned-to-me store with the
            // same two keys.
            if (this.AssignedToMeItemsInfo != null && this.AssignedToMeItemsInfo.ContainsKey(tfsCollectionKey))
            {
                var tfsCollectionReviewsInfoList = this.AssignedToMeItemsInfo[tfsCollectionKey];
                string teamExplorerProjectNameKey = ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName);
                if (tfsCollectionReviewsInfoList.ContainsKey(teamExplorerProjectNameKey))
                {
                    tfsCollectionReviewsInfoList.Remove(teamExplorerProjectNameKey);
                    this.AssignedToMeItemsInfo[tfsCollectionKey] = tfsCollectionReviewsInfoList;
                }
            }
            DebugLogger.LogDebug("ReviewMngtController.RemoveAssignedToMeReviewsSessionInfoOfTeam() : END");
        }

        /// <summary>
        /// Sets the request review items information session.
        /// </summary>
        /// <param name="requestRevieItemInfoCollection">The request reviewi tem information collection.</param>
        private void SetRequestReviewItemsInfoSession(List<ReviewRequestInfo> requestRevieItemInfoCollection)
        {
            // A null list is ignored, so null is never stored. A later Get…Session call for these
            // keys returns either an earlier list or null.
            if (requestRevieItemInfoCollection != null)
            {
                string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;

                // With no store yet, a new two-level dictionary holding only this list is built
                // and assigned through the property, and the method returns.
                if (this.MyReviewItemsInfo == null)
                {
                    var reviewInfoCollectionTable = new Dictionary<string, List<ReviewRequestInfo>>();
                    reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);

                    var reviewInfoTfsCollectionTable = new Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>();
                    reviewInfoTfsCollectionTable.Add(tfsCollectionKey, reviewInfoCollectionTable);

                    this.MyReviewItemsInfo = reviewInfoTfsCollectionTable;
                    return;
                }

                // With an existing store, changes are made in place on the dictionary the property
                // returns, without assigning it back. The inner entry is replaced if present or
                // added if not, so a second call for the same keys overwrites the first list.
                if (this.MyReviewItemsInfo.ContainsKey(tfsCollectionKey))
                {
                    var reviewInfoCollectionTable = this.MyReviewItemsInfo[tfsCollectionKey];
                    if (reviewInfoCollectionTable.ContainsKey(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName)))
                    {
                        reviewInfoCollectionTable[ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName)] = requestRevieItemInfoCollection;
                    }
                    else
                    {
                        reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);
                    }
                }
                else
                {
                    // A collection not seen before gets its own inner table holding just this
                    // list.
                    var reviewInfoCollectionTable = new Dictionary<string, List<ReviewRequestInfo>>();
                    reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);
                    this.MyReviewItemsInfo.Add(tfsCollectionKey, reviewInfoCollectionTable);
                }
            }
        }

        /// <summary>
        /// Sets my expired review items information session.
        /// </summary>
        /// <param name="requestRevieItemInfoCollection">The request reviewi tem information collection.</param>
        private void SetMyExpiredReviewItemsInfoSession(List<ReviewRequestInfo> requestRevieItemInfoCollection)
        {
            // Same store logic as SetRequestReviewItemsInfoSession, applied to the expired-reviews
            // store. Null is ignored, a missing store is created, and an existing entry for the
            // same keys is overwritten.
            if (requestRevieItemInfoCollection != null)
            {
                string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;

                if (this.MyExpiredReviewItemsInfo == null)
                {
                    var reviewInfoCollectionTable = new Dictionary<string, List<ReviewRequestInfo>>();
                    reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);

                    var reviewInfoTfsCollectionTable = new Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>();
                    reviewInfoTfsCollectionTable.Add(tfsCollectionKey, reviewInfoCollectionTable);

                    this.MyExpiredReviewItemsInfo = reviewInfoTfsCollectionTable;
                    return;
                }

                if (this.MyExpiredReviewItemsInfo.ContainsKey(tfsCollectionKey))
                {
                    var reviewInfoCollectionTable = this.MyExpiredReviewItemsInfo[tfsCollectionKey];
                    if (reviewInfoCollectionTable.ContainsKey(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName)))
                    {
                        reviewInfoCollectionTable[ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName)] = requestRevieItemInfoCollection;
                    }
                    else
                    {
                        reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);
                    }
                }
                else
                {
                    var reviewInfoCollectionTable = new Dictionary<string, List<ReviewRequestInfo>>();
                    reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);
                    this.MyExpiredReviewItemsInfo.Add(tfsCollectionKey, reviewInfoCollectionTable);
                }
            }
        }

        /// <summary>
        /// Returns the stored expired list for the current collection, project and team. It returns
        /// null when the store, the collection entry or the project-and-team entry is missing. The
        /// list returned is the stored instance, so changes made to it show up in later reads.
        /// </summary>
        private List<ReviewRequestInfo> GetMyExpiredReviewItemsInfoSession()
        {
            string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;

            if (this.MyExpiredReviewItemsInfo != null && this.MyExpiredReviewItemsInfo.ContainsKey(tfsCollectionKey))
            {
                var reviewInfoCollectionTable = this.MyExpiredReviewItemsInfo[tfsCollectionKey];
                string teamExplorerProjectNameKey = ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName);
                if (reviewInfoCollectionTable.ContainsKey(teamExplorerProjectNameKey))
                {
                    return reviewInfoCollectionTable[teamExplorerProjectNameKey];
                }
            }

            return null;
        }



        /// <summary>
        /// Gets the request review items information session.
        /// </summary>
        /// <returns></returns>
        private List<ReviewRequestInfo> GetRequestReviewItemsInfoSession()
        {
            // Same lookup against the requested-reviews store. Null means nothing has been stored
            // yet for these keys.
            string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;

            if (this.MyReviewItemsInfo != null && this.MyReviewItemsInfo.ContainsKey(tfsCollectionKey))
            {
                var reviewInfoCollectionTable = this.MyReviewItemsInfo[tfsCollectionKey];
                string teamExplorerProjectNameKey = ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName);
                if (reviewInfoCollectionTable.ContainsKey(teamExplorerProjectNameKey))
                {
                    return reviewInfoCollectionTable[teamExplorerProjectNameKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the assigned to me items information session.
        /// </summary>
        /// <param name="requestRevieItemInfoCollection">The request reviewi tem information collection.</param>
        private void SetAssignedToMeItemsInfoSession(List<ReviewRequestInfo> requestRevieItemInfoCollection)
        {
            // Assigned-to-me counterpart of SetRequestReviewItemsInfoSession, with the same rules
            // for null, creating the store, adding an entry and replacing one.
            if (requestRevieItemInfoCollection != null)
            {
                string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;

                if (this.AssignedToMeItemsInfo == null)
                {
                    var reviewInfoCollectionTable = new Dictionary<string, List<ReviewRequestInfo>>();
                    reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);

                    var reviewInfoTfsCollectionTable = new Dictionary<string, Dictionary<string, List<ReviewRequestInfo>>>();
                    reviewInfoTfsCollectionTable.Add(tfsCollectionKey, reviewInfoCollectionTable);


                    this.AssignedToMeItemsInfo = reviewInfoTfsCollectionTable;
                    return;
                }

                if (this.AssignedToMeItemsInfo.ContainsKey(tfsCollectionKey))
                {
                    var reviewInfoCollectionTable = this.AssignedToMeItemsInfo[tfsCollectionKey];
                    if (reviewInfoCollectionTable.ContainsKey(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName)))
                    {
                        reviewInfoCollectionTable[ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName)] = requestRevieItemInfoCollection;
                    }
                    else
                    {
                        reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);
                    }
                }
                else
                {
                    var reviewInfoCollectionTable = new Dictionary<string, List<ReviewRequestInfo>>();
                    reviewInfoCollectionTable.Add(ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName), requestRevieItemInfoCollection);
                    this.AssignedToMeItemsInfo.Add(tfsCollectionKey, reviewInfoCollectionTable);
                }
            }
        }

        /// <summary>
        /// Gets the assigned to me items information session.
        /// </summary>
        /// <returns></returns>
        private List<ReviewRequestInfo> GetAssignedToMeItemsInfoSession()
        {
            // Returns the stored assigned-to-me list for the current keys, or null if any level of
            // the lookup is missing.
            string tfsCollectionKey = TfsServerURL + "/" + ProjectCollectionName;

            if (this.AssignedToMeItemsInfo != null && this.AssignedToMeItemsInfo.ContainsKey(tfsCollectionKey))
            {
                var reviewInfoCollectionTable = this.AssignedToMeItemsInfo[tfsCollectionKey];
                string teamExplorerProjectNameKey = ProjectUri + (String.IsNullOrEmpty(TeamName) ? String.Empty : TeamName);
                if (reviewInfoCollectionTable.ContainsKey(teamExplorerProjectNameKey))
                {
                    return reviewInfoCollectionTable[teamExplorerProjectNameKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the work items list.
        /// </summary>
        /// <param name="rviewItemInfos">The rview item information.</param>
        /// <returns></returns>
        private List<WorkItemInfo> GetWorkItemsList(List<ReviewItemInfo> rviewItemInfos)
        {
            // Maps each review item to its cached work item by ItemId, in input order. Ids not
            // found in WorkItemsInfo are skipped, and a repeated id yields the same work item
            // twice. Example: items 3, 9, 3 with only 3 cached give the work items for 3 and 3.
            var workItems = new List<WorkItemInfo>();
            for (int i = 0; i < rviewItemInfos.Count; i++)
            {
                int workItemId = rviewItemInfos[i].ItemId;
                if (WorkItemsInfo != null && WorkItemsInfo.ContainsKey(workItemId))
                {
                    WorkItemInfo workItemInfo = WorkItemsInfo[workItemId];
                    workItems.Add(workItemInfo);
                }
            }
            return workItems;
        }

        private List<WorkItemInfo> GetWorkItemsList(List<int> workItemIds)
        {
            // Same lookup for plain ids. A null WorkItemsInfo gives an empty list, while a null
            // workItemIds throws.
            var workItems = new List<WorkItemInfo>();
            for (int i = 0; i < workItemIds.Count; i++)
            {
                int workItemId = workItemIds[i];
                if (WorkItemsInfo != null && WorkItemsInfo.ContainsKey(workItemId))
                {
                    WorkItemInfo workItemInfo = WorkItemsInfo[workItemId];
                    workItems.Add(workItemInfo);
                }
            }
            return workItems;
        }

        private List<StakeHolderInfo> GetStackHolders(List<UserInfo> reviewers)
        {
            // A null or empty reviewer list gives null, not an empty list, so callers must check
            // for null.
            List<StakeHolderInfo> stakeHolderInfoList = null;
            if (reviewers != null && reviewers.Count > 0)
            {
                stakeHolderInfoList = new List<StakeHolderInfo>();
                for (int i = 0; i < reviewers.Count; i++)
                {
                    UserInfo reviewer = reviewers[i];
                    // Each reviewer maps field by field to one stakeholder, in the same order. The
                    // name becomes DisplayName and EmailId becomes EmailAddress.
                    stakeHolderInfoList.Add(new StakeHolderInfo
                    {
                        Id = reviewer.Id,
                        DisplayName = reviewer.Name,
                        EmailAddress = reviewer.EmailId,
                        ImageUrl = reviewer.ImageUrl,
                        AccountName = reviewer.AccountName,
                        DomainName = reviewer.DomainName,
                        Role = reviewer.Role,
                        StakeholderAssociatedGroup = reviewer.StakeholderAssociatedGroup
                    }
                    );
                }
            }
            return stakeHolderInfoList;
        }


        public async Task<ReviewRespondedUser> GetRespondedUsersFromMetaInfo(string reqId, ReviewRespondedUser respondedUsers)
        {
            DebugLogger.LogStart("ReviewMngtController", "GetRespondedUsersFromMetaInfo");
            // Starts as an empty object, so the error paths below return this rather than null.
            ReviewRespondedUser lstResponses = new ReviewRespondedUser();
            try
            {
                // The service root comes from the ServiceAddress app setting. A missing setting
                // makes the Uri constructor throw, and the catch below logs that.
                string serviceBaseURL = ConfigurationManager.AppSettings["ServiceAddress"];
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceBaseURL);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every request asks for JSON and carries the controller's TokenKey in a
                    // tokenkey header. The timeout is ten minutes.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The POST is waited on by blocking on Result, while the body reads below are
                    // awaited. The review id goes into the query string, and respondedUsers is
                    // sent as the JSON body.
                    var response = client.PostAsJsonAsync<ReviewRespondedUser>(serviceBaseURL + "/Services/ReviewManagementService.svc/reviews/getreviewrespondedusers"
                                                + "?reviewId=" + reqId, respondedUsers).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        lstResponses = await response.Content.ReadAsAsync<ReviewRespondedUser>();
                        // A success status whose body deserializes to null makes the method return
                        // null, because EnsureSuccessStatusCode does not throw for a success
                        // status.
                        if (lstResponses == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // On an error status, the body is read as ExceptionDetails and kept in
                        // mLastExceptionOccured. If that is null, EnsureSuccessStatusCode throws
                        // an HttpRequestException, which the catch below logs. Either way, the
                        // empty object is returned.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (this.mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewMngtController", "GetRespondedUsersFromMetaInfo");
            return lstResponses;
        }

        public async Task<System.Web.Mvc.ActionResult> GetReviewRespondedUsers(string reviewId, ReviewRespondedUser respondedUsers)
        {
           
            DebugLogger.LogStart("ReviewMngtController", "GetReviewRespondedUsers");
            ReviewRespondedUser lstResponses = null;
            try
            {
                // Errors inside GetRespondedUsersFromMetaInfo are already logged there. This catch
                // covers anything that still escapes, and in that case lstResponses stays null.
                lstResponses = await GetRespondedUsersFromMetaInfo(reviewId, respondedUsers);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // AllowGet lets the action answer GET requests with JSON. A null lstResponses is
            // serialized as JSON null.
            var result = Json(lstResponses, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("ReviewMngtController", "GetReviewRespondedUsers");
            return result;
        }
    }
}
