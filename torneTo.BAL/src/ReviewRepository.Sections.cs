/*
 * Builds the document sections shown for a review and records which work item hierarchy they come
 * from. It also writes and reads the review's meta info on a request work item and collects
 * reviewer responses. Sections come either from a file bound through the JSON in
 * reviewMetaInfo.LinkComponentData or from SmartDocsMetaInfos rebuilt from the review's work items
 * and their links, which are then persisted. Both paths share mPersistenceServer and write into
 * reviewDetails.SmartDocsViewInfo. The bound-file helpers may clear LinkComponentData in memory,
 * and GetSmartDocsSections checks it again afterwards so that a cleared link leads to a rebuild.
 * The meta info property is chosen by the same configured-field rule when saving and when reading
 * responses.
 */
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using Integration.Mongo;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// get all smartdocs section for review
        /// </summary>
        /// <param name="requeServerElement"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="smartdocsMetaFile"></param>
        /// <param name="tzoffset"></param>
        /// <param name="isSmartDocsBindedReview"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection GetSmartDocsSections(IServerElement requeServerElement, ReviewMetaInfo reviewMetaInfo, ReviewDetails reviewDetails,
                                                                MetaFile<SmartDocsFile> smartdocsMetaFile, float tzoffset = 0, bool isSmartDocsBindedReview = true)
        {
            // Start and end log entries bracket the whole method; there is no early return, so
            // every path reaches the matching end entry before returning.
            DebugLogger.LogStart("ReviewRepository", "GetSmartDocsSections");
            // This repository instance serves both the bound-file lookup and the per-document
            // section flattening further down.
            SmartDocsRepository smartDocsRepository = new SmartDocsRepository(mPersistenceServer, FileType.SmartDocs.ToString());
            List<Tuple<int, int>> workItemIdUpdateIdTuples = new List<Tuple<int, int>>();
            SmartDocsSectionCollection smartDocsSectionCollection = null;
            // Computed once, before LinkComponentData can be cleared below, and reused for three
            // decisions: whether to rebuild, which hierarchy builder to call, and whether
            // SetReviewSmartReportParamsInReviewDetails fills the hierarchy view at the end.
            bool isReviewIndirectlyBinded = IsReviewIndirectlyBinded(reviewMetaInfo.LinkComponentData, CONST_SMART_DOCS_COMPONENT);
            // Nothing is rebuilt when the review already stores document meta infos; the stored
            // list is then used as is from the read at the end of this block.
            if (reviewMetaInfo.SmartDocsMetaInfos == null || reviewMetaInfo.SmartDocsMetaInfos.Count <= 0)
            {
                if (smartdocsMetaFile == null)
                {
                    // When there is no bound file and the review is not indirectly bound, the link
                    // data is blanked in memory, so the check that follows sends the review down
                    // the rebuild path. Example: a directly bound review with a null
                    // smartdocsMetaFile ends up with empty link data and is rebuilt from its
                    // items.
                    if (!isReviewIndirectlyBinded)
                    {
                        reviewMetaInfo.LinkComponentData = string.Empty;
                    }
                }
                else
                {
                    // Bound-file path. It returns null when the link data is empty, names another
                    // component, or is not a FileBind operation. It also clears LinkComponentData
                    // when the linked file is deleted, which makes the following check true.
                    smartDocsSectionCollection = GetSmartDocsSectionsForReviewFromLinkComponentData(requeServerElement, reviewMetaInfo, smartDocsRepository, reviewDetails, smartdocsMetaFile, tzoffset);
                }
                // A directly bound review that still carries link data never rebuilds here, even
                // if the bound path returned nothing; its result is returned as it came back.
                if (isReviewIndirectlyBinded || string.IsNullOrEmpty(reviewMetaInfo.LinkComponentData))
                {
                    // Sections from the bound file take precedence; the rebuild and the save below
                    // happen only when that path yielded none.
                    if (smartDocsSectionCollection == null || smartDocsSectionCollection.Count <= 0)
                    {
                        SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
                        // Requires reviewMetaInfo.Items to be non-null. Each item contributes its
                        // ItemId paired with its ItemUpdateId, not its revision number, because
                        // the lookup below is keyed by update id.
                        foreach (ReviewItemInfo reviewItemInfo in reviewMetaInfo.Items)
                        {
                            workItemIdUpdateIdTuples.Add(new Tuple<int, int>(reviewItemInfo.ItemId, reviewItemInfo.ItemUpdateId));
                        }
                        // A non-empty result means the items have direct links, and the hierarchy
                        // is built from those links; otherwise the flat item list below is used.
                        List<WorkItemUpdateIdCollection> mainFolderFolderIds = mPersistenceServer.ServerElements.GetWorkItemLinksByUpdateId(workItemIdUpdateIdTuples);
                        SmartDocsRepository smartDocsManagementRepo = new SmartDocsRepository(mPersistenceServer, FileType.SmartDocs.ToString());
                        List<SmartReportParam> smartReports = null;
                        if (mainFolderFolderIds != null && mainFolderFolderIds.Any())
                        {
                            StringBuilder processingWorkItems = new StringBuilder();
                            WorkItemHierarchyInfoCollection linkStructure = new WorkItemHierarchyInfoCollection();
                            // Fills linkStructure and processingWorkItems in place; the finished
                            // structure is then walked recursively into a list of report
                            // parameters.
                            smartReportUtility.SetUpdateIdLinkStructureByDirectLinksHierarchy(mainFolderFolderIds, linkStructure, processingWorkItems);
                            List<SmartReportParam> smartReportParams = new List<SmartReportParam>();
                            smartReports = smartReportUtility.GetSmartReportHierarchyRecursive(linkStructure, smartReportParams);
                        }
                        else
                        {
                            // Fallback when no link records were found: a parameter collection is
                            // built straight from the review items, using revision numbers rather
                            // than update ids.
                            SmartReportParamCollection smartReportParamCollection = new SmartReportParamCollection();
                            List<int> workItemIDs = smartReportParamCollection.AllWorkItemIDs = new List<int>();
                            List<int> workItemRevisions = smartReportParamCollection.AllWorkItemRevisions = new List<int>();
                            smartReportParamCollection.WorkItemList = new List<SmartReportParam>();
                            // The creation date is formatted with the server's current culture, so
                            // the resulting string depends on that culture.
                            string creationDate = requeServerElement.CreatedDate.ToString(System.Globalization.CultureInfo.CurrentCulture);
                            smartReportParamCollection.FileCreationDateTime = creationDate;

                            foreach (ReviewItemInfo reviewItemInfo in reviewMetaInfo.Items)
                            {
                                // Null entries are skipped here, and because both lists are
                                // appended in the same step, workItemIDs and workItemRevisions
                                // stay index-aligned.
                                if (reviewItemInfo != null)
                                {
                                    workItemIDs.Add(reviewItemInfo.ItemId);
                                    workItemRevisions.Add(reviewItemInfo.ItemRevisionNumber);
                                    SmartReportParam smartReportParam = new SmartReportParam();
                                    smartReportParam.WorkItemId = reviewItemInfo.ItemId;
                                    smartReportParam.WorkItemRevisionId = reviewItemInfo.ItemRevisionNumber;
                                    smartReportParamCollection.WorkItemList.Add(smartReportParam);
                                }
                            }
                            smartReports = smartReportUtility.GetLinksStructurePoolAsync(smartReportParamCollection);
                        }
                        List<SmartDocsMetaInfo> documents = new List<SmartDocsMetaInfo>();
                        // Indirectly bound reviews get their document meta infos from the
                        // SmartDocs hierarchy builder; all others use the SmartReport hierarchy
                        // builder.
                        if (isReviewIndirectlyBinded)
                        {
                            documents = smartDocsManagementRepo.CreateSmartDocsMetaInfosWithSmartDocsHierarchy(smartReports);
                        }
                        else
                        {
                            documents = smartDocsManagementRepo.CreateSmartDocsMetaInfosWithSmartReportHierarchy(smartReports);
                        }
                        // Storing and persisting the rebuilt list means the next call finds
                        // SmartDocsMetaInfos populated and skips this whole rebuild block.
                        reviewMetaInfo.SmartDocsMetaInfos = documents;
                        mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);
                    }
                }
            }
            // Read after the possible rebuild, so this sees either the stored list or the freshly
            // rebuilt one.
            List<SmartDocsMetaInfo> smartdocsMetaInfos = reviewMetaInfo.SmartDocsMetaInfos;

            // Only a null collection falls through to building sections from meta infos; an empty
            // but non-null collection from the bound path is returned unchanged.
            if (smartDocsSectionCollection == null && smartdocsMetaInfos != null && smartdocsMetaInfos.Count > 0)
            {
                smartDocsSectionCollection = new SmartDocsSectionCollection();
                // Ids are de-duplicated, while revisions are not de-duplicated and values of zero
                // or below are dropped, so the two arrays can differ in length. Example: items (5,
                // rev 3), (5, rev 4) and (7, rev 0) give ids [5, 7] and revisions [3, 4].
                int[] workitemIds = reviewMetaInfo.Items.Select(item => item.ItemId).Distinct().ToArray();
                int[] workitemRevisions = reviewMetaInfo.Items.Where(meta => meta.ItemRevisionNumber > 0).Select(meta => meta.ItemRevisionNumber).ToArray();
                var reviewItems = reviewMetaInfo.Items;
                // Work item data and work item type metadata are fetched once and shared by every
                // document in the loop instead of being fetched per document.
                IServerElementBase[] dseList = smartDocsRepository.GetMetaInfoToServerElementBase(workitemIds, false, workitemRevisions, false);
                var workItemTypeMetaData = mPersistenceServer.GetWorkitemTypes(null);
                foreach (SmartDocsMetaInfo metaInfo in smartdocsMetaInfos)
                {
                    // A fresh lock timestamp is passed by reference for each document, and its
                    // value is not used afterwards.
                    String lockUpdatedOn = string.Empty;
                    SmartDocsSectionCollection smartDocsSections = smartDocsRepository.GetSmartDocsSectionFlatCollection(metaInfo, dseList, null, ref lockUpdatedOn, false, true, false, workItemTypeMetaData, tzoffset, reviewItems);
                    // Sections are appended in the order of the meta info list, so the result
                    // lists document after document.
                    smartDocsSectionCollection.AddRange(smartDocsSections);
                }
            }
            // Runs on every path, including when no sections were found, so the hierarchy view for
            // indirectly bound reviews is always attempted.
            SetReviewSmartReportParamsInReviewDetails(reviewDetails, reviewMetaInfo.WorkItemsDirectLinkInfoCollection, isReviewIndirectlyBinded);
            DebugLogger.LogEnd("ReviewRepository", "GetSmartDocsSections");
            return smartDocsSectionCollection;
        }
        /// <summary>
        /// set Review Smart Report Params In ReviewDetails
        /// </summary>
        /// <param name="reviewDetails"></param>
        /// <param name="workItemsDirectLinkInfoCollection"></param>
        /// <param name="isReviewIndirectlyBinded"></param>
        private void SetReviewSmartReportParamsInReviewDetails(ReviewDetails reviewDetails, WorkItemHierarchyInfoCollection workItemsDirectLinkInfoCollection, bool isReviewIndirectlyBinded)
        {
            DebugLogger.LogStart("ReviewRepository", "SetReviewSmartReportParamsInReviewDetails");
            try
            {
                // Only indirectly bound reviews get a hierarchy here; for others reviewDetails is
                // left as the earlier steps set it.
                if (isReviewIndirectlyBinded)
                {
                    SmartReportUtility smartReportUtility = new SmartReportUtility(mPersistenceServer);
                    List<ReviewMngtSmartReportParam> smartReports = null;
                    // A null or empty direct-link collection leaves SmartDocsViewInfo untouched.
                    if (workItemsDirectLinkInfoCollection != null && workItemsDirectLinkInfoCollection.Any())
                    {


                        StringBuilder processingWorkItems = new StringBuilder();
                        WorkItemHierarchyInfoCollection linkReportStructure = new WorkItemHierarchyInfoCollection();
                        // Builds linkReportStructure in place from the stored direct-link
                        // collection, which is passed for both of the first two arguments.
                        smartReportUtility.SetLinkStructureByDirectLinksHierarchy(workItemsDirectLinkInfoCollection, workItemsDirectLinkInfoCollection, linkReportStructure, processingWorkItems);
                        List<ReviewMngtSmartReportParam> smartReportParams = new List<ReviewMngtSmartReportParam>();
                        // Converts the built structure into nested ReviewMngtSmartReportParam
                        // objects; only the first root becomes the displayed hierarchy.
                        smartReports = GetReviewSmartReportHierarchyRecursive(linkReportStructure, smartReportParams);
                        if (smartReports != null && smartReports.Count > 0)
                        {
                            // Replaces any SmartDocsViewInfo already on reviewDetails, including
                            // one filled by the bound-file path together with its
                            // VersionManagementResult.
                            reviewDetails.SmartDocsViewInfo = new SmartDocsViewInfo();
                            reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy = new ReviewMngtSmartReportParam();
                            reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy = smartReports[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "SetReviewSmartReportParamsInReviewDetails");
        }
        /// <summary>
        ///  GetSmartReportHierarchyRecursive
        /// </summary>
        /// <param name="workItemHierarchyInfoCollection"></param>
        /// <param name="reviewSmartReportParams"></param>
        /// <returns></returns>
        private List<ReviewMngtSmartReportParam> GetReviewSmartReportHierarchyRecursive(WorkItemHierarchyInfoCollection workItemHierarchyInfoCollection, List<ReviewMngtSmartReportParam> reviewSmartReportParams)
        {
            try
            {
                // Walks the tree depth first: each node is appended to the caller's list before
                // its children are processed, so siblings keep their original order.
                foreach (WorkItemHierarchyInfo item in workItemHierarchyInfoCollection)
                {
                    ReviewMngtSmartReportParam reviewSmartReportParam = new ReviewMngtSmartReportParam { WorkItemId = item.Id, RevisionId = item.RevisionId };
                    reviewSmartReportParams.Add(reviewSmartReportParam);
                    // Children are expanded only when the node has links and AllLinkTypes is
                    // false; otherwise the node is added with no Links. Example: A linking to B
                    // and C, with B linking to D, yields [A], then A.Links = [B, C] and B.Links =
                    // [D].
                    if (item.Links != null && item.Links.Count > 0 && !item.AllLinkTypes)
                    {
                        List<ReviewMngtSmartReportParam> rvssmartreportparams = new List<ReviewMngtSmartReportParam>();
                        // Each child level gets its own new list, which becomes the parent's Links
                        // rather than being merged into the caller's flat list.
                        var itemSmartReport = GetReviewSmartReportHierarchyRecursive(item.Links, rvssmartreportparams);
                        reviewSmartReportParam.Links = itemSmartReport;
                    }
                }
            }
            catch (Exception exx)
            {
                DebugLogger.LogError(exx);
            }
            return reviewSmartReportParams;
        }

        /// <summary>
        /// Gets all the version package sections from the versionPackageContent file of vpm package which contains review's work items meta info.
        /// </summary>
        /// <param name="requeServerElement"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="reviewDetails"></param>
        /// <param name="vpmContent"></param>
        /// <param name="vpmStructure"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection GetVersionPackageSectionsForReviewFromLinkComponentData(IServerElement requeServerElement, ReviewMetaInfo reviewMetaInfo,
            VariantManagementRepository variantManagementRepository,
                                                                                                    ReviewDetails reviewDetails, RevVersionPackage vpmContent, RevVersionPackageFile vpmStructure, float tzoffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GetSmartDocsSectionsForReviewFromLinkComponentData");
            string linkComponentData = reviewMetaInfo.LinkComponentData;
            SmartDocsSectionCollection smartDocsSectionCollection = null;
            try
            {
                // Empty link data means the review has no bound package, and null is returned.
                if (string.IsNullOrEmpty(linkComponentData))
                {
                    DebugLogger.LogEnd("ReviewRepository", "GetSmartDocsSectionsForReviewFromLinkComponentData");
                    return null;
                }
                // The cast yields null when the JSON is not an object, for example an array, and
                // the method then returns null; malformed JSON throws, is caught below and also
                // leads to null.
                var sdLinkInfo = JsonConvert.DeserializeObject(linkComponentData) as JObject;
                if (sdLinkInfo != null)
                {
                    int reviewId = requeServerElement.Id;
                    var smartdocsComponentObject = sdLinkInfo["componentName"];
                    // The componentName entry must be a JSON string; a missing value or a value of
                    // another type skips all work.
                    if (smartdocsComponentObject != null && smartdocsComponentObject.Type == JTokenType.String)
                    {
                        string componentName = smartdocsComponentObject.Value<string>();
                        // Link data naming any other component, including the document component
                        // handled by the sibling method, is ignored here.
                        if (!string.IsNullOrEmpty(componentName) && string.Compare(componentName, CONST_VERSION_PACKAGE_MANAGEMENT_COMPONENT, StringComparison.CurrentCulture) == 0)
                        {
                            // Only the FileBind operation is handled; any other operation returns
                            // null.
                            if (string.Compare(sdLinkInfo["operation"].Value<string>(), "FileBind", StringComparison.CurrentCulture) == 0)
                            {
                                VersionManagementResult versionManagementResult =
                                    variantManagementRepository.GetVersionPackageSectionsForBindedReview(reviewId,
                                                                                             CONST_REVIEW_COMPONENT_NAME,
                                                                                             vpmContent,
                                                                                             tzoffset);
                                // For a deleted linked file the link data is cleared only on the
                                // in-memory meta info and null is returned; saving that change is
                                // left to the caller.
                                if (versionManagementResult.WaStatusCode == WAStatusCode.LinkedFileIsDeleted)
                                {
                                    reviewMetaInfo.LinkComponentData = string.Empty;
                                }
                                else
                                {
                                    // VersionContent holds a serialized SmartDocsResult whose
                                    // section collection is a hierarchy with the root as its first
                                    // element.
                                    SmartDocsResult smartDocsResult = CommonUtility.Deserialize<SmartDocsResult>(versionManagementResult.VersionContent);
                                    smartDocsSectionCollection = smartDocsResult.SmartDocsSectionCollection;
                                    if (smartDocsSectionCollection != null && smartDocsSectionCollection.Count > 0)
                                    {
                                        reviewDetails.SmartDocsViewInfo = new SmartDocsViewInfo();
                                        // The root section is converted to a
                                        // ReviewMngtSmartReportParam by serializing and
                                        // deserializing it, so only properties that match by name
                                        // carry over into the hierarchy view.
                                        ReviewMngtSmartReportParam smartReportParam1 = CommonUtility.Deserialize<ReviewMngtSmartReportParam>(CommonUtility.Serialize(smartDocsSectionCollection[0]));
                                        reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy = new ReviewMngtSmartReportParam();
                                        reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy = smartReportParam1;
                                        // The flattened collection replaces the hierarchical one,
                                        // so the method returns flat sections taken from the first
                                        // root only.
                                        smartDocsSectionCollection = variantManagementRepository.GetVersionPackageSectionFlatCollectionFromHierarchy(smartDocsSectionCollection[0], tzoffset, true);
                                    }
                                    smartDocsResult.SmartDocsSectionCollection = smartDocsSectionCollection;
                                    // The flattened sections are serialized back into
                                    // VersionContent, so the result kept on reviewDetails carries
                                    // the same flat list that is returned.
                                    versionManagementResult.VersionContent = CommonUtility.Serialize(smartDocsResult);
                                    reviewDetails.SmartDocsViewInfo.VersionManagementResult = versionManagementResult;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including bad JSON or a failed package lookup, is logged, and
                // whatever was assigned so far is returned, possibly null.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetSmartDocsSectionsForReviewFromLinkComponentData");
            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Gets all the smart doc sections from the smartdoc file that contains review's work items meta info.
        /// </summary>
        /// <param name="requeServerElement"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="smartDocsRepository"></param>
        /// <param name="reviewDetails"></param>
        /// <param name="smartdocsMetaFile"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection GetSmartDocsSectionsForReviewFromLinkComponentData(IServerElement requeServerElement, ReviewMetaInfo reviewMetaInfo, SmartDocsRepository smartDocsRepository,
                                                                                              ReviewDetails reviewDetails, MetaFile<SmartDocsFile> smartdocsMetaFile, float tzoffset = 0)
        {
            DebugLogger.LogStart("ReviewRepository", "GetSmartDocsSectionsForReviewFromLinkComponentData");
            string linkComponentData = reviewMetaInfo.LinkComponentData;
            SmartDocsSectionCollection smartDocsSectionCollection = null;
            try
            {
                if (string.IsNullOrEmpty(linkComponentData))
                {
                    DebugLogger.LogEnd("ReviewRepository", "GetSmartDocsSectionsForReviewFromLinkComponentData");
                    return null;
                }
                // Follows the same parsing and validation steps as the version package method
                // above, but accepts only the document component constant and uses the document
                // repository.
                var sdLinkInfo = JsonConvert.DeserializeObject(linkComponentData) as JObject;
                if (sdLinkInfo != null)
                {
                    int reviewId = requeServerElement.Id;
                    var smartdocsComponentObject = sdLinkInfo["componentName"];
                    if (smartdocsComponentObject != null && smartdocsComponentObject.Type == JTokenType.String)
                    {
                        string componentName = smartdocsComponentObject.Value<string>();
                        if (!string.IsNullOrEmpty(componentName) && string.Compare(componentName, CONST_SMART_DOCS_COMPONENT, StringComparison.CurrentCulture) == 0)
                        {
                            // Only FileBind links are resolved; any other operation leaves the
                            // result null.
                            if (string.Compare(sdLinkInfo["operation"].Value<string>(), "FileBind", StringComparison.CurrentCulture) == 0)
                            {
                                // The bound file's metadata is passed in directly; unlike the
                                // version package lookup, no time zone offset goes into this call,
                                // and the offset is applied during flattening.
                                VersionManagementResult versionManagementResult =
                                   smartDocsRepository.GetSmartDocsSectionsForBindedReview(reviewId,
                                                                                            CONST_REVIEW_COMPONENT_NAME,
                                                                                            smartdocsMetaFile);
                                if (versionManagementResult.WaStatusCode == WAStatusCode.LinkedFileIsDeleted)
                                {
                                    // Clearing the link data here is what lets
                                    // GetSmartDocsSections fall through to rebuilding from the
                                    // review's items.
                                    reviewMetaInfo.LinkComponentData = string.Empty;
                                }
                                else
                                {
                                    SmartDocsResult smartDocsResult = CommonUtility.Deserialize<SmartDocsResult>(versionManagementResult.VersionContent);
                                    smartDocsSectionCollection = smartDocsResult.SmartDocsSectionCollection;
                                    if (smartDocsSectionCollection != null && smartDocsSectionCollection.Count > 0)
                                    {
                                        reviewDetails.SmartDocsViewInfo = new SmartDocsViewInfo();
                                        // The first root section, converted through serialization,
                                        // becomes the hierarchy view shown for the review.
                                        ReviewMngtSmartReportParam smartReportParam1 = CommonUtility.Deserialize<ReviewMngtSmartReportParam>(CommonUtility.Serialize(smartDocsSectionCollection[0]));
                                        reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy = new ReviewMngtSmartReportParam();
                                        reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy = smartReportParam1;
                                        // Only the first root's hierarchy is flattened into the
                                        // returned collection.
                                        smartDocsSectionCollection = smartDocsRepository.GetSmartDocsSectionFlatCollectionFromHierarchy(smartDocsSectionCollection[0], tzoffset, true);
                                    }
                                    smartDocsResult.SmartDocsSectionCollection = smartDocsSectionCollection;
                                    // VersionContent is rewritten with the flattened list before
                                    // the result is stored on reviewDetails.
                                    versionManagementResult.VersionContent = CommonUtility.Serialize(smartDocsResult);
                                    reviewDetails.SmartDocsViewInfo.VersionManagementResult = versionManagementResult;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the caller gets null or a partially assigned
                // collection and may then rebuild.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetSmartDocsSectionsForReviewFromLinkComponentData");
            return smartDocsSectionCollection;
        }

        /// <summary>
        /// helper method to save review meta info inside the application launch instructions of the work item
        /// </summary>
        /// <param name="requestServerElement"></param>
        /// <param name="reviewMetaInfo"></param>
        private void SaveReviewMetaInfo(IServerElement requestServerElement,
                                        ReviewMetaInfo reviewMetaInfo)
        {
            DebugLogger.LogDebug("ReviewRepository.SaveReviewMetaInfo::Start");
            // The work item is partially opened before its properties are set and it is saved.
            requestServerElement.PartialOpen();
            // When a meta data field is configured and that property exists as an HTML field, the
            // JSON goes there; a configured field that is missing or not HTML falls back to the
            // application launch instructions property. GetResponses reads back using this same
            // rule.
            var metaFieldOpt = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
            if (!string.IsNullOrEmpty(metaFieldOpt))
            {
                IServerElementProperty prop = requestServerElement.Properties[metaFieldOpt];
                if (prop != null && prop.IsHtml)
                {
                    prop.Value = GetMetaInfoAsString(reviewMetaInfo);
                }
                else
                {
                    requestServerElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value = GetMetaInfoAsString(reviewMetaInfo);
                }
            }
            else
            {
                requestServerElement.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value = GetMetaInfoAsString(reviewMetaInfo);
            }

            // A failed save is reported as an HTTP 500 fault with status UnableToSetPropertyValue;
            // its details come from the exception message when there is one, otherwise from the
            // result message.
            OperationResult result = requestServerElement.Save(true);
            if (result.OperationStatus != OperationStatusTypes.Success)
            {
                DebugLogger.LogError("Failed to save meta info in request work item with Id: " + requestServerElement.Id);
                ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)WAStatusCode.UnableToSetPropertyValue };
                exceptionDetails.Details = result.ExceptionObject == null ? result.Message : result.ExceptionObject.Message;
                DebugLogger.LogDebug("ReviewRepository.SaveReviewMetaInfo::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
        }


        /// <summary>
        /// Gets the responses of all the reviewers corresponding to a review request
        /// </summary>
        /// <param name="requestId">Id of the request</param>
        /// <param name="workItemId">Id of work item for which to get responses</param>
        /// <returns></returns>
        public async Task<List<ReviewResponseItem>> GetResponses(int requestId, int workItemId)
        {
            DebugLogger.LogDebug("ReviewRepository.GetResponses::Start");

            List<ReviewResponseItem> responses = new List<ReviewResponseItem>();
            List<IServerElement> responseNodes = null;

            // Both ids must be positive; otherwise an InvalidParameter fault is thrown. Because
            // the method is async, every fault thrown here reaches the caller through the returned
            // Task rather than at the call itself.
            if (requestId > 0 && workItemId > 0)
            {
                _ = mPersistenceServer.TfsLoggedInUserInfo.Id;

                #region Get info about feedback request

                var metaFieldOpt = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
                // Fetches only the id and the configured meta field when one is set, and the
                // default feedback query otherwise.
                var fieldsToBeFetched = string.IsNullOrEmpty(metaFieldOpt) ? CONST_VSTS_FEEDBACK_APP_LAUNCH_QUERY : "SELECT [System.Id], " + metaFieldOpt + " FROM WorkItems";

                IServerElementBase[] workItemArr = mPersistenceServer.ServerElements.Get(new int[] { requestId }, true, true
                    , true, fieldsToBeFetched, true, true);
                // If the request is not found or is not a full IServerElement, responseNodes stays
                // null and the NoResponseFoundForReviewRequest fault below is thrown.
                if (workItemArr != null && workItemArr.Length > 0 && workItemArr[0] is IServerElement)
                {
                    IServerElement requestWorkItem = workItemArr[0] as IServerElement;
                    string metaInformation;

                    // Mirrors the field choice in SaveReviewMetaInfo, so responses are read from
                    // the same property the meta info was written to.
                    if (!string.IsNullOrEmpty(metaFieldOpt))
                    {
                        IServerElementProperty prop = requestWorkItem.Properties[metaFieldOpt];
                        if (prop != null && prop.IsHtml)
                        {
                            metaInformation = prop.Value.ToString();
                        }
                        else
                        {
                            metaInformation = requestWorkItem.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                        }
                    }
                    else
                    {
                        metaInformation = requestWorkItem.Properties["Microsoft.VSTS.Feedback.ApplicationLaunchInstructions"].Value.ToString();
                    }
                    var reviewMetaInfo = GetMetaInfoFromJson(metaInformation);
                    // Meta info without Items or Approvers is treated as corrupted state and
                    // rejected with ApplicationStateIsCorrupted.
                    if ((reviewMetaInfo == null) ||
                            (reviewMetaInfo.Items == null) ||
                            (reviewMetaInfo.Approvers == null))
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + requestWorkItem.Id + " did not have valid meta info");
                        ExceptionDetails exceptionDetails = new ExceptionDetails() { Status = (int)WAStatusCode.ApplicationStateIsCorrupted };
                        exceptionDetails.Details = "Feedback Request with id: " + requestWorkItem.Id + " did not have valid meta info";
                        DebugLogger.LogDebug("ReviewRepository.GetResponses::End");
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                    }
                    else
                    {
                        // Collects the response work items recorded in the meta info for this one
                        // reviewed work item.
                        responseNodes = GetResponseWorkItems(reviewMetaInfo, workItemId);
                    }
                }

                // Also covers the case where the request could not be loaded, because
                // responseNodes was never assigned.
                if (responseNodes == null)
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    exceptionDetails.Status = (int)WAStatusCode.NoResponseFoundForReviewRequest;
                    DebugLogger.LogDebug("ReviewRepository.GetResponses::End");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }

                #endregion
                foreach (IServerElement item in responseNodes)
                {
                    // The rating string is compared below against the accepted and rejected
                    // constants; any other value, including an empty one, maps to ChangeRequested.
                    string contentRating = item.Properties["Microsoft.VSTS.Common.Rating"].Value.ToString();

                    string systemInfoFieldValue;
                    // With no usable system info, the response time defaults to DateTime.MaxValue
                    // formatted with the invariant culture.
                    systemInfoFieldValue = DateTime.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    ResponseCustomStateInfo responseCustomStateInfo = new ResponseCustomStateInfo();
                    bool responderIsApprover = false;
                    List<ReviewResponseItem> comments = null;

                    // When the system info field holds parseable JSON, it supplies the response
                    // time, custom state, approver flag and comments; if parsing returns null, the
                    // defaults set above are kept.
                    if (item.Properties[CONST_SYSTEM_INFO_FIELD] != null && item.Properties[CONST_SYSTEM_INFO_FIELD].Value != null)
                    {
                        string systemInfo = item.Properties[CONST_SYSTEM_INFO_FIELD].Value.ToString();
                        var reviewResponseData = GetResponseDataFromJson(systemInfo);
                        if (reviewResponseData != null)
                        {
                            systemInfoFieldValue = reviewResponseData.ResponseTime;
                            responseCustomStateInfo = reviewResponseData.ResponseCustomStateInfos;
                            responderIsApprover = reviewResponseData.ResponderIsApprover;
                            comments = reviewResponseData.Comments;
                        }
                    }

                    responses.Add(new ReviewResponseItem()
                    {
                        ResponseItemId = item.Id,
                        Responder = item.CreatedBy.ToString(),
                        ResponseContent = item.Description,
                        ResponseState = contentRating == CONST_RESP_ACCEPTED_VALUE ?
                                            ResponseState.Approved :
                                            contentRating == CONST_RESP_REJECTED_VALUE ?
                                            ResponseState.Rejected : ResponseState.ChangeRequested,
                        ResponderIsApprover = responderIsApprover,
                        ResponseTime = systemInfoFieldValue,
                        ResponseCustomState = responseCustomStateInfo != null ? responseCustomStateInfo.ResponseCustomState : string.Empty,
                        ResponseComments = comments
                    });

                }
            }
            else
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                var invalidParameterError = new ExceptionDetails() { Status = (int)WAStatusCode.InvalidParameter };
                DebugLogger.LogDebug("ReviewRepository.GetResponses::End");
                throw new WebFaultException<ExceptionDetails>(invalidParameterError, HttpStatusCode.InternalServerError);
            }

            DebugLogger.LogDebug("ReviewRepository.GetResponses::End");
            return responses;
        }
    }
}
