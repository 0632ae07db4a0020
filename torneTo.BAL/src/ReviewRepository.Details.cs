/*
 * Builds the per-item review view for a feedback request and resolves the SmartDocs and
 * version-package content bound to it. GetReviewDetails loads the request work item and its meta
 * info from Mongo, rejects missing or canceled reviews, refreshes user display names, and turns
 * each reviewed item's responses into a ReviewResponseItemInfo with summary, layout, current-user
 * response and progress. The GetBinded* methods each read the collectionId setting and fetch the
 * bound version package, its file structure, or the first matching SmartDocs meta file.
 * GetVersionPackageSections picks between version-package sections and stored or newly built
 * SmartDocs meta infos. It saves newly built infos onto the review meta info so later calls reuse
 * them. Failures in GetReviewDetails leave it as WebFaultException<ExceptionDetails>, and the
 * faults it raises itself use HTTP 500 with a status code naming the cause.
 */
using HtmlAgilityPack;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using Integration.Mongo.RevisionLink;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SFUtility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.ServiceModel.Web;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Both out values are assigned only once the request element is found; every other path
        /// throws, so a caller that gets a return value always has them set. The current user's own
        /// response is matched by the persistence server's logged-in identity id.
        /// </summary>
        public ReviewDetails GetReviewDetails(int requestId, string currentUser, string accessToken, bool loadSmartDocsViewData, out IServerElement requestSeverElement, out ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::Start");

            // Only negative ids are rejected here; zero goes on to the lookup. This throw sits
            // before the try block, so the generic catch below never rewraps it.
            if (requestId < 0)
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);

                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)ResourceStatusMessages.InvalidParams;
                DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                throw new WebFaultException<ExceptionDetails>(excp, System.Net.HttpStatusCode.InternalServerError);
            }

            List<ReviewResponseItemInfo> reviewResponseItemInfos = new List<ReviewResponseItemInfo>();
            ReviewDetails reviewDetails = new ReviewDetails();

            try
            {
                string currentUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;

                string query = CONST_VSTS_FEEDBACK_APP_LAUNCH_QUERY;

                // Only the first returned element is used, and only when it is an IServerElement;
                // a null or empty result, or a first element of another type, goes to the
                // FeedbackRequestDoesNotExist fault.
                IServerElementBase[] requestElements = mPersistenceServer.ServerElements.Get(new int[] { requestId }, true, true, true,
                    query, true, true);

                if (requestElements != null && requestElements.Length > 0 && requestElements[0] is IServerElement)
                {
                    requestSeverElement = requestElements[0] as IServerElement;
                    // The meta info (items, approvers, stakeholders, link data) is read by request
                    // id from Mongo, separately from the work item itself.
                    reviewMetaInfo = this.GetReviewMetaInfoFromMongo(requestId);
                    // Items and Approvers are dereferenced without further checks later on, so a
                    // review missing either is rejected here. StakeHolders is not checked; a missing
                    // list counts as zero reviewers below.
                    if ((reviewMetaInfo == null || reviewMetaInfo.Items == null || reviewMetaInfo.Approvers == null))
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + requestSeverElement.Id + " did not have valid meta info");

                        ExceptionDetails excp = new ExceptionDetails();
                        excp.Status = (int)ResourceStatusMessages.FeedbackRequestDidNotHaveValidState;
                        excp.Details = "Feedback Request with id: " + requestSeverElement.Id + " did not have valid meta info";
                        DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                        throw new WebFaultException<ExceptionDetails>(excp, System.Net.HttpStatusCode.InternalServerError); ;
                    }
                    // IsCancelled wins whenever it has a value; the work item state is the
                    // fallback only when it is unset. Example: IsCancelled null with the failed
                    // state is treated as canceled, but IsCancelled false with the same state is
                    // not.
                    if ((!reviewMetaInfo.IsCancelled.HasValue && requestSeverElement.State == CONST_REVIEW_FAILED_STATE_VALUE) || (reviewMetaInfo.IsCancelled.HasValue && reviewMetaInfo.IsCancelled.Value == true))
                    {
                        ExceptionDetails documentFailedError = new ExceptionDetails();
                        documentFailedError.Status = (int)ResourceStatusMessages.ReviewRequestCanceled;
                        DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::Review Request is canceled");
                        DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                        throw new WebFaultException<ExceptionDetails>(documentFailedError, System.Net.HttpStatusCode.InternalServerError);
                    }
                    // Names are refreshed in place on the same list objects that are then placed
                    // on reviewDetails, so the response carries current display names. A failed
                    // refresh is only logged and leaves the stored names.
                    this.UpdateReviewUsersInfo(reviewMetaInfo.Approvers);
                    reviewDetails.Approvers = reviewMetaInfo.Approvers;
                    this.UpdateReviewUsersInfo(reviewMetaInfo.StakeHolders);
                    reviewDetails.Reviewers = reviewMetaInfo.StakeHolders;

                    int approversCount = reviewMetaInfo.Approvers.Count;
                    // The approver list is known to be non-null from the check above, while a null
                    // stakeholder list counts as zero reviewers.
                    int reviewersCount = reviewMetaInfo.StakeHolders == null ? 0 : reviewMetaInfo.StakeHolders.Count;
                    List<ReviewersInfo> reviewersInfo = GetReviwersInfo(reviewMetaInfo);
                    // The two dictionaries are built from the same meta info, the second with the
                    // final flag set. They are paired per item by ItemId in the loop.
                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> reviewResponseMetaInfos = GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo);
                    Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> reviewResponseMetaInfosWithFinal = GetReviewResponseMetaInfosOfAllItems(reviewMetaInfo, null, true);
                    bool isReviewResponseRejected = false;
                    bool isReviewResponseStateSet = false;
                    foreach (KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> keyValuePair in reviewResponseMetaInfos)
                    {
                        ReviewItemInfo reviewingItemInfo = keyValuePair.Key;
                        List<ReviewResponseMetaInfo> reviewResponseMetaInfo = keyValuePair.Value;
                        // If the second dictionary has no key with this ItemId, FirstOrDefault
                        // yields the default pair, so the "with final" list passed to the summary
                        // is null.
                        var reviewingItemInfoWithResponses = reviewResponseMetaInfosWithFinal.FirstOrDefault(value => value.Key.ItemId == reviewingItemInfo.ItemId);
                        List<ReviewResponseMetaInfo> reviewResponseMetaInfoWithFinal = reviewingItemInfoWithResponses.Value;

                        if (reviewingItemInfo != null)
                        {
                            ReviewResponseItemInfo reviewResponseItemInfo = new ReviewResponseItemInfo();
                            isReviewResponseRejected = false;
                            isReviewResponseStateSet = false;

                            // Setting Review Response Item details
                            reviewResponseItemInfo.Id = reviewingItemInfo.ItemId;
                            reviewResponseItemInfo.Title = HttpUtility.HtmlDecode(reviewingItemInfo.ItemTitle);
                            reviewResponseItemInfo.RevisionNumber = reviewingItemInfo.ItemRevisionNumber;
                            // Only a positive update id is shown. Zero or a negative value is
                            // stored as 0 and hidden on the UI.
                            if (reviewingItemInfo.ItemUpdateId > 0)
                            {
                                reviewResponseItemInfo.UpdateId = reviewingItemInfo.ItemUpdateId;
                                reviewResponseItemInfo.IsUpdateIdVisibleOnUI = true;
                            }
                            else
                            {
                                reviewResponseItemInfo.UpdateId = 0;
                                reviewResponseItemInfo.IsUpdateIdVisibleOnUI = false;
                            }
                            reviewResponseItemInfo.WorkItemType = reviewingItemInfo.ItemType;
                            reviewResponseItemInfo.ReviewingWorkItemRevisionTime = reviewingItemInfo.ItemRevisionDateTime;
                            reviewResponseItemInfo.AssignedTo = reviewingItemInfo.ItemAssignedTo;
                            reviewResponseItemInfo.AccountName = reviewingItemInfo.ItemAccountName;
                            reviewResponseItemInfo.AccountEmailAddress = reviewingItemInfo.ItemAccountEmailAddress;
                            // Get current user responses for this work item
                            ReviewResponseMetaInfo currentUserMetaInfo = reviewResponseMetaInfo == null ? null : reviewResponseMetaInfo.FirstOrDefault(r => r.ResponderId == currentUserId && r.Responded);


                            #region Reviewers Summary information
                            // Receives both the plain and the "with final" response lists for this
                            // item, the latter possibly null as noted above.
                            reviewResponseItemInfo.WorkItemReviewersSummary = GetWorkItemReviewedStatusSummary(reviewMetaInfo, reviewResponseMetaInfo, reviewResponseMetaInfoWithFinal);
                            #endregion Reviewers Summary Information

                            #region ContentType Information
                            List<string> workItemTypes = new List<string>();
                            workItemTypes.Add(reviewingItemInfo.ItemType);

                            // The layout is fetched once per item with a one-element type list, so
                            // N items mean N layout calls even when they share a type.
                            reviewResponseItemInfo.WorkItemLayoutInfo = this.GetWorkItemLayoutinfo(workItemTypes, accessToken);
                            #endregion ContentType Information

                            if (currentUserMetaInfo != null)
                            {
                                reviewResponseItemInfo.CurrentUserResponded = true;
                                // UserIsApprover, the response state and the response revision are
                                // filled only when the current user has responded; otherwise they
                                // keep their defaults.
                                reviewResponseItemInfo.UserIsApprover = reviewMetaInfo.Approvers.Exists(user => user.Id == currentUserId);
                                reviewResponseItemInfo.ResponseState = currentUserMetaInfo.ResponderRating.ToString();
                                reviewResponseItemInfo.ReviewResponseRevisionNumber = currentUserMetaInfo.ReviewingItemResponseRev;
                                reviewResponseItemInfo.ReviewResponseUpdateId = currentUserMetaInfo.ReviewingItemResponseUpdateId;

                            }
                            else
                            {
                                reviewResponseItemInfo.CurrentUserResponded = false;
                            }

                            // isReviewResponseStateSet is reset for each item. An item with a Reject
                            // gets the rejected state; any other item gets the state computed from
                            // reviewersInfo.
                            if(isReviewResponseStateSet == false)
                            {
                                // A single Rejected response from anyone on this item is enough to
                                // mark the whole item rejected; the scan stops at the first one.
                                foreach (ReviewResponseMetaInfo metaInfo in reviewResponseMetaInfo)
                                {
                                    if (metaInfo != null && metaInfo.ResponderRating == ResponseState.Rejected)
                                    {
                                        isReviewResponseRejected = true;
                                        isReviewResponseStateSet = true;
                                        break;
                                    }
                                }
                                if (isReviewResponseRejected)
                                {
                                    reviewResponseItemInfo.ReviewResponseState = CONST_RESP_REJECTED_HISTORY_VALUE;
                                }
                                else
                                {
                                    // This state is computed from review-wide reviewer info and
                                    // counts, not from this item's responses, so every item
                                    // without a Reject gets the same value.
                                    reviewResponseItemInfo.ReviewResponseState = this.GetReviewResponseState(reviewersInfo, approversCount, reviewersCount);
                                }
                            }
                            // Shows the approver response count for this item over the total
                            // approvers. For example, 2 of 3 approvers gives "2/3", and a review
                            // with no approvers gives "x/0".
                            reviewResponseItemInfo.Progress = this.GetApproversResponseCount(reviewMetaInfo, reviewResponseMetaInfo) + "/" + approversCount + "";
                            reviewResponseItemInfos.Add(reviewResponseItemInfo);
                        }
                    }
                    reviewDetails.ReviewResponseItemInfos = reviewResponseItemInfos;
                    // The link component data is passed through as stored, as a raw string.
                    reviewDetails.LinkComponentData = reviewMetaInfo.LinkComponentData;
                }
                else
                {
                    DebugLogger.LogInfo("Failed to get request work item");

                    ExceptionDetails excp = new ExceptionDetails();
                    excp.Status = (int)ResourceStatusMessages.FeedbackRequestDoesNotExist;
                    DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                    throw new WebFaultException<ExceptionDetails>(excp, System.Net.HttpStatusCode.InternalServerError);
                }
            }
            catch (WebFaultException<ExceptionDetails> fex)
            {
                // Faults raised above are rethrown as they are, so their own status codes are kept
                // and are not replaced by GetDoumentsFailed.
                throw fex;
            }
            catch (Exception ex)
            {
                // Any other exception, including failures in the helper calls, becomes a
                // GetDoumentsFailed fault carrying the exception message in Details.
                DebugLogger.LogError(ex);

                ExceptionDetails excp = new ExceptionDetails();
                excp.Status = (int)ResourceStatusMessages.GetDoumentsFailed;
                excp.Details = ex.Message;
                DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                throw new WebFaultException<ExceptionDetails>(excp, System.Net.HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
            return reviewDetails;
        }

        /// <summary>
        /// Updates the Name of each listed user in place from one batched identity lookup. A null
        /// or empty list does nothing, and any exception is logged and swallowed, so callers always
        /// continue with the names they had.
        /// </summary>
        private void UpdateReviewUsersInfo(List<UserInfo> userInfoList)
        {
            DebugLogger.LogStart("ReviewRepository", "UpdateReviewUsersInfo");
            try
            {
                if (userInfoList != null && userInfoList.Count > 0)
                {
                    List<Guid> ids = new List<Guid>();
                    foreach (UserInfo userinfo in userInfoList)
                    {
                        if (userinfo != null && !string.IsNullOrEmpty(userinfo.Id))
                        {
                            // An Id that is not GUID text makes the Guid constructor throw. The
                            // catch below then ends the whole refresh, so no names in this list
                            // are updated.
                            ids.Add(new Guid(userinfo.Id));
                        }
                    }
                    // One call resolves all collected ids. Entries with a null or empty Id are
                    // simply not looked up and keep their names.
                    var latestTfsUserInfos = this.mPersistenceServer.GetTfsIdentities(ids.ToArray());
                    if(latestTfsUserInfos != null && latestTfsUserInfos.Count > 0)
                    {
                        foreach (TfsUserInfo tfsUserInfo in latestTfsUserInfos)
                        {
                            if (tfsUserInfo != null)
                            {
                                // Find returns the first user with a matching Id, so if the list
                                // holds the same user twice only the first entry gets the new
                                // name.
                                UserInfo userInfo = userInfoList.Find(u => u.Id == tfsUserInfo.Id);
                                // The name is assigned only when it differs from the identity's
                                // current display name.
                                if (userInfo != null && tfsUserInfo.DisplayName != userInfo.Name)
                                {
                                    userInfo.Name = tfsUserInfo.DisplayName;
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
            DebugLogger.LogEnd("ReviewRepository", "UpdateReviewUsersInfo");
        }
        /// <summary>
        /// Returns the file structure for the given content ids through a RevModelController bound
        /// to the configured collection. Only the first structure in the result is returned.
        /// </summary>
        public RevVersionPackageFile GetBindedVersionPackageContentAssociatedStructure(List<Guid> ids)
        {
            DebugLogger.LogStart("ReviewRepository", "GetBindedVersionPackageContentAssociatedStructure");
            // The collectionId setting must hold GUID text. A missing or malformed value makes the
            // Guid constructor throw, and this method does not catch it.
            string sCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
            RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, new Guid(sCollectionId), "", "", "", "");
            List<RevVersionPackageFile> bindedVersionPackageFileStructureMetaCollection = revModelController.GetAssociatedFileStructureByContentId(ids);
            DebugLogger.LogEnd("ReviewRepository", "GetBindedVersionPackageContentAssociatedStructure");
            // With an empty result this indexer throws ArgumentOutOfRangeException, which reaches
            // the caller unhandled.
            return bindedVersionPackageFileStructureMetaCollection[0];
        }
        /// <summary>
        /// Looks up the version package bound to this review request under the review component
        /// name, using the same collection-scoped controller setup as the structure lookup.
        /// </summary>
        public RevVersionPackage GetBindedVersionPackageContent(int requestId)
        {
            DebugLogger.LogStart("ReviewRepository", "GetBindedVPMMetaFile");

            string sCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;

            // Get Binded Version Package
            RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo, new Guid(sCollectionId), "", "", "", "");
            RevVersionPackage resultVersionPackage = revModelController.GetReviewBindedVersionPackage(requestId, CONST_REVIEW_COMPONENT_NAME);

            DebugLogger.LogStart("ReviewRepository", "GetBindedSmartDocsMetaFile");
            return resultVersionPackage;
        }

        /// <summary>
        /// Finds the SmartDocs meta file that is not deleted, is in the configured collection, and
        /// has a review link module whose link entry for this request id has the key "versionId".
        /// </summary>
        public MetaFile<SmartDocsFile> GetBindedSmartDocsMetaFile(int requestId)
        {
            #region Get Binded Smart Docs
            DebugLogger.LogStart("ReviewRepository", "GetBindedSmartDocsMetaFile");

            string sCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
            
            // The request id is part of the field path itself. For request 42 the path is
            // "metaModel.LinkModules.ModuleList.LinkInfo.42.Key".
            string linkKeyPath = "metaModel.LinkModules.ModuleList.LinkInfo." + requestId.ToString() + ".Key";
            List<ISearchPart> searchComponents = new List<ISearchPart>();
            // The search list alternates parameters and AND operators, so all four conditions must
            // hold together.
            searchComponents.Add(new SearchParam()
            {
                Name = "isDeleted",
                Value = false,
                Operator = OperatorInParam.Equals,
                TypeofValue = typeof(bool)
            });
            searchComponents.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            searchComponents.Add(new SearchParam()
            {
                Name = "collectionId",
                Value = new Guid(sCollectionId),
                Operator = OperatorInParam.Equals,
                TypeofValue = typeof(Guid)
            });
            searchComponents.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            searchComponents.Add(new SearchParam()
            {
                Name = linkKeyPath,
                Value = "versionId",
                Operator = OperatorInParam.Equals,
                TypeofValue = typeof(string)
            });
            searchComponents.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            searchComponents.Add(new SearchParam()
            {
                Name = "metaModel.LinkModules.ModuleList.ModuleName",
                Value = CONST_REVIEW_COMPONENT_NAME,
                Operator = OperatorInParam.Equals,
                TypeofValue = typeof(string)
            });

            // FirstOrDefault gives null when no meta file matches. When several match, only the
            // first in the returned order is used.
            MetaFile<SmartDocsFile> bindedSmartDocsMetaFiles = MongoSearchHelper.FindMetaFiles<MetaFile<SmartDocsFile>>
                ("SmartDocsMetaFiles", searchComponents).FirstOrDefault();
            #endregion Get Binded Generated Smart Docs

            DebugLogger.LogStart("ReviewRepository", "GetBindedSmartDocsMetaFile");
            return bindedSmartDocsMetaFiles;
        }

        /// <summary>
        /// Walks a SmartReport parameter tree depth-first and sets each node's RevisionId from the
        /// review item with the same work item id. Nodes with no matching item keep their existing
        /// RevisionId. The tree is changed in place, and the same root object is returned; a null
        /// root returns null.
        /// </summary>
        private ReviewMngtSmartReportParam SetSmartReportHirarchyRevision(List<ReviewResponseItemInfo> lstReviews, ReviewMngtSmartReportParam reviewMngtSmartReportParam)
        {
            DebugLogger.LogStart("ReviewRepository", "SetSmartReportHirarchyRevision");
            if (reviewMngtSmartReportParam != null)
            {
                ReviewResponseItemInfo reviewItemInfo = lstReviews.Find(item => item.Id == reviewMngtSmartReportParam.WorkItemId);
                if (reviewItemInfo != null)
                {
                    reviewMngtSmartReportParam.RevisionId = reviewItemInfo.RevisionNumber;
                }
                if ((reviewMngtSmartReportParam.Links != null) && (reviewMngtSmartReportParam.Links.Count > 0))
                {
                    for (int newIndex = 0; newIndex < reviewMngtSmartReportParam.Links.Count; newIndex++)
                    {
                        // The recursive result is not needed, because each child is updated in
                        // place.
                        SetSmartReportHirarchyRevision(lstReviews, reviewMngtSmartReportParam.Links[newIndex]);
                    }
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "SetSmartReportHirarchyRevision");
            return reviewMngtSmartReportParam;
        }

        /// <summary>
        /// Returns true only when the link data is a JSON object whose componentName equals the
        /// given name and whose indirectBinding is true. For example,
        /// {"componentName":"X","indirectBinding":true} checked against "X" gives true. Null,
        /// non-object or malformed JSON, or a missing componentName, throws inside the try; that
        /// error is logged and the result is false.
        /// </summary>
        private bool IsReviewIndirectlyBinded(string linkComponentData, string componentName)
        {
            DebugLogger.LogStart("ReviewRepository", "IsReviewIndirectlyBinded");
            bool isReviewIndirectlyBinded = false;
            try
            {
                JObject linkCompMeta = JsonConvert.DeserializeObject(linkComponentData) as JObject;
                string compName = linkCompMeta["componentName"].Value<string>();
                // The comparison is culture-based and case-sensitive, so names that differ only in
                // case do not match.
                if (!string.IsNullOrEmpty(compName) && (string.Compare(compName, componentName, StringComparison.CurrentCulture) == 0))
                {
                    // A missing indirectBinding property gives null through the null-conditional
                    // operator, which counts as not indirect.
                    bool? isIndirectBinding = linkCompMeta["indirectBinding"]?.Value<bool>();
                    if (isIndirectBinding != null && isIndirectBinding == true)
                    {
                        isReviewIndirectlyBinded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "IsReviewIndirectlyBinded");
            return isReviewIndirectlyBinded;
        }

        /// <summary>
        /// Produces the sections shown for a review. Version-package sections are used when the
        /// review has no stored SmartDocs meta infos and a package is given. Otherwise the stored
        /// or newly built meta infos are converted into flat SmartDocs sections. The result is null
        /// when neither source yields anything. reviewDetails always receives the smart report
        /// parameters.
        /// </summary>
        private SmartDocsSectionCollection GetVersionPackageSections(IServerElement requeServerElement, ReviewMetaInfo reviewMetaInfo, ReviewDetails reviewDetails,
            RevVersionPackage vpmContent, RevVersionPackageFile vpmStructure, float tzOffset = 0, bool isSmartDocsBindedReview = true)
        {
            DebugLogger.LogStart("ReviewRepository", "GetVersionPackageSections");
            VariantManagementRepository variantManagementRepo = new VariantManagementRepository(mPersistenceServer);
            SmartDocsSectionCollection linkedVersionPackageSections = null;
            // Computed once, this flag decides both whether link data is kept and which hierarchy
            // conversion is used below.
            bool isReviewIndirectlyBinded = this.IsReviewIndirectlyBinded(reviewMetaInfo.LinkComponentData, CONST_VERSION_PACKAGE_MANAGEMENT_COMPONENT);

            // Stored meta infos act as a cache. Once they are saved below, later calls skip this
            // whole block, including the version-package path.
            if ((reviewMetaInfo.SmartDocsMetaInfos == null) || (reviewMetaInfo.SmartDocsMetaInfos.Count <= 0))
            {
                if (vpmContent == null)
                {
                    // With no package and no indirect binding, the link data is cleared on the
                    // in-memory meta info. This sends the code into the build block below, and the
                    // save there receives the cleared value.
                    if (!isReviewIndirectlyBinded)
                        reviewMetaInfo.LinkComponentData = string.Empty;
                }
                else
                {
                    linkedVersionPackageSections = this.GetVersionPackageSectionsForReviewFromLinkComponentData(requeServerElement, reviewMetaInfo, variantManagementRepo, reviewDetails, vpmContent, vpmStructure, tzOffset);
                }

                if (isReviewIndirectlyBinded || string.IsNullOrEmpty(reviewMetaInfo.LinkComponentData))
                {
                    #region As Smart Docs attached
                    // The hierarchy is built only when the version-package path produced no
                    // sections.
                    if (linkedVersionPackageSections == null || linkedVersionPackageSections.Count <= 0)
                    {
                        SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
                        WorkItemHierarchyInfoCollection workItemsHierarchyInfos = reviewMetaInfo.WorkItemsDirectLinkInfoCollection;
                        VariantManagementRepository variantManagementRepos = new VariantManagementRepository(mPersistenceServer);
                        List<SmartReportParam> smartReportHierarchyInfos = null;
                        // Direct link info, when present, is flattened into a clone and then
                        // turned into a recursive hierarchy. Otherwise the hierarchy is built from
                        // the flat item list under a single root.
                        if ((workItemsHierarchyInfos != null) && (workItemsHierarchyInfos.Any()))
                        {
                            StringBuilder sbWorkItemsHierarchy = new StringBuilder();
                            WorkItemHierarchyInfoCollection workItemHierarchyInfoClone = new WorkItemHierarchyInfoCollection();
                            smartReportUtility.SetLinkStructureByDirectLinksHierarchy(workItemsHierarchyInfos,
                                workItemsHierarchyInfos, workItemHierarchyInfoClone, sbWorkItemsHierarchy, 0);
                            List<SmartReportParam> smartReportData = new List<SmartReportParam>();
                            smartReportHierarchyInfos = smartReportUtility.GetSmartReportHierarchyRecursive(workItemHierarchyInfoClone, smartReportData);
                        }
                        else
                        {
                            SmartReportParamCollection smartReportParamCollection = new SmartReportParamCollection();
                            List<int> allWorkItemIDs = smartReportParamCollection.AllWorkItemIDs = new List<int>();
                            List<int> allWorkItemRevisions = smartReportParamCollection.AllWorkItemRevisions = new List<int>();
                            smartReportParamCollection.WorkItemList = new List<SmartReportParam>();
                            // The creation time is formatted with the current culture, so its text
                            // depends on the server's culture settings.
                            string fileCreationDateTime = requeServerElement.CreatedDate.ToString(CultureInfo.CurrentCulture);
                            SmartReportParam sp = new SmartReportParam();
                            smartReportParamCollection.FileCreationDateTime = fileCreationDateTime;
                            foreach (ReviewItemInfo workItem in reviewMetaInfo.Items)
                            {
                                if (workItem != null)
                                {
                                    // Root items only set the root parameter's id and revision. If
                                    // several items are marked root, the last one wins; if none
                                    // is, the root keeps default ids.
                                    if (workItem.IsRoot)
                                    {
                                        sp.WorkItemId = workItem.ItemId;
                                        sp.WorkItemRevisionId = workItem.ItemRevisionNumber;
                                    }
                                    else
                                    {
                                        allWorkItemIDs.Add(workItem.ItemId);
                                        allWorkItemRevisions.Add(workItem.ItemRevisionNumber);

                                        SmartReportParam wiItem = new SmartReportParam();
                                        wiItem.WorkItemId = workItem.ItemId;
                                        wiItem.WorkItemRevisionId = workItem.ItemRevisionNumber;
                                        smartReportParamCollection.WorkItemList.Add(wiItem);
                                    }
                                }

                            }

                            // The link structure returned for the non-root items becomes the
                            // children of the root parameter.
                            smartReportHierarchyInfos = smartReportUtility.GetLinksStructurePoolAsync(smartReportParamCollection);
                            sp.Links = smartReportHierarchyInfos;

                            // The hierarchy is a one-element list holding that root.
                            smartReportHierarchyInfos = new List<SmartReportParam> { sp };
                        }
                        List<SmartDocsMetaInfo> hierarchicalSmartReportSections = new List<SmartDocsMetaInfo>();
                        // Indirectly bound reviews are converted with the SmartDocs hierarchy
                        // builder; all others use the SmartReport hierarchy builder.
                        if (isReviewIndirectlyBinded)
                        {
                            hierarchicalSmartReportSections = variantManagementRepos.CreateSmartDocsMetaInfosWithSmartDocsHierarchy(smartReportHierarchyInfos);
                        }
                        else
                        {
                            hierarchicalSmartReportSections = variantManagementRepos.CreateSmartDocsMetaInfosWithSmartReportHierarchy(smartReportHierarchyInfos);
                        }
                        reviewMetaInfo.SmartDocsMetaInfos = hierarchicalSmartReportSections;
                        // Persisting the new meta infos means the next call finds them stored and
                        // skips this build.
                        mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo);
                    }
                    #endregion As Smart Docs attached
                }
            }
                
            List<SmartDocsMetaInfo> smartDocsMetaInfos = reviewMetaInfo.SmartDocsMetaInfos;

            // Stored meta infos are converted only when the version-package path produced nothing,
            // so package sections take precedence whenever both are available.
            if (linkedVersionPackageSections == null && smartDocsMetaInfos != null && smartDocsMetaInfos.Count > 0)
            {
                linkedVersionPackageSections = new SmartDocsSectionCollection();
                // Ids are de-duplicated, while revisions keep only positive numbers, so the two
                // arrays are built by separate rules.
                int[] selectedWIIds = reviewMetaInfo.Items.Select(item => item.ItemId).Distinct().ToArray();
                int[] selectedWIsRevisionsList = (from meta in reviewMetaInfo.Items
                                                  where meta.ItemRevisionNumber > 0
                                                  select meta.ItemRevisionNumber).ToArray();
                List<ReviewItemInfo> revisionMetaInfo = reviewMetaInfo.Items;
                SmartDocsRepository smartDocsRepo = new SmartDocsRepository(mPersistenceServer);
                // Getting SmartDocsOfSmartReportInfo collection
                IServerElementBase[] serverElements = smartDocsRepo.GetMetaInfoToServerElementBase(selectedWIIds,
                    false, selectedWIsRevisionsList, false, true);
                // Work item types are fetched once and shared by every section conversion in the
                // loop.
                ICollection<string> workItemTypesOfSourceProject = mPersistenceServer.GetWorkitemTypes(null, false, false);
                foreach (SmartDocsMetaInfo smartDocsMetaInfo in smartDocsMetaInfos)
                {
                    string forDocumentVersionNumber = string.Empty; // Not used in this scenario
                    // Do the conversion to smartdocs sections
                    SmartDocsSectionCollection sections = smartDocsRepo.GetSmartDocsSectionFlatCollection(smartDocsMetaInfo,
                        serverElements, null, ref forDocumentVersionNumber, false, true, false, workItemTypesOfSourceProject,
                        tzOffset, revisionMetaInfo);
                    // Sections are appended in meta-info order, giving one flat collection across
                    // all meta infos.
                    linkedVersionPackageSections.AddRange(sections);
                }
            }

            // This runs on every path, including when the method returns null, so reviewDetails
            // always gets the smart report parameters for the direct link hierarchy.
            SetReviewSmartReportParamsInReviewDetails(reviewDetails, reviewMetaInfo.WorkItemsDirectLinkInfoCollection, isReviewIndirectlyBinded);
            DebugLogger.LogEnd("ReviewRepository", "GetVersionPackageSections");
            return linkedVersionPackageSections;
        }
    }
}
