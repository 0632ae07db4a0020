/*
 * Works out the review outcome for one stored document version and builds the section lists used
 * to compare two versions. GetReviewStatus finds the requested version and reads a review id from
 * its link component JSON. It loads that review through ReviewRepository, sets the version's
 * Status string and writes an isApprovalSignatureAllowed flag back into the same JSON, changing
 * the version object in place. DocumentComparision loads the file model and flattens the new or
 * current content and the old version into section collections. It then passes both to
 * DocumentComparisionProcess, or returns one collection alone when there is nothing to compare
 * against.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SFUtility;
using System;
using System.Text.Json.Nodes;
using System.Web;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        #region Private Methods
        /// <summary>
        /// Returns nothing; its only effect is on the matching VersionMeta inside smartDocsFile. A
        /// null file, null FileVersions or an empty version list leaves everything unchanged.
        /// </summary>
        private void GetReviewStatus(SmartDocsFile smartDocsFile, string versionId)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetReviewStatus");
            if(smartDocsFile != null && smartDocsFile.FileVersions != null && smartDocsFile.FileVersions.Versions.Count > 0)
            {
                foreach (VersionMeta versionMeta in smartDocsFile.FileVersions.Versions)
                {
                    // Only the first version whose id matches is handled, because the loop breaks
                    // after it even when its link data is empty.
                    if(string.Compare(versionMeta.VersionId, versionId, StringComparison.CurrentCulture) == 0)
                    {
                        if(!string.IsNullOrEmpty(versionMeta.LinkComponentData))
                        {
                            // The review lookup uses the token from the current HTTP request's
                            // "tokenkey" header, so this needs a live request context.
                            string token = HttpContext.Current.Request.Headers["tokenkey"];
                            ReviewRepository reviewRepository = new ReviewRepository(this.mPersistenceServer, token);
                            // The JSON is read dynamically, so reviewId is checked at run time:
                            // {"reviewId":0} or a missing reviewId skips the lookup, while
                            // {"reviewId":42} loads review 42.
                            dynamic jsonObject = JsonConvert.DeserializeObject(versionMeta.LinkComponentData);
                            if(jsonObject != null && jsonObject.reviewId != null && jsonObject.reviewId > 0)
                            {
                                ReviewMetaInfo reviewMetaInfo = reviewRepository.GetReviewMetaInfoFromMongo(Convert.ToInt32(jsonObject.reviewId), true);
                                if (reviewMetaInfo != null)
                                {
                                   var listOfunknown = reviewRepository.GetReviwersInfo(reviewMetaInfo);
                                   // These counts and the reviewer list feed
                                   // GetReviewResponseState below; the approver count also decides
                                   // the signature flag.
                                   int approverCount = reviewMetaInfo.Approvers.Count;
                                   int stakeHolderCount = reviewMetaInfo.StakeHolders.Count;
                                   versionMeta.Status = "Incomplete";//its incomplete as we always move ahead with click on submit or due to timeout
                                   // Cancellation is checked first, so a cancelled review reads
                                   // "Cancelled" even if it is also closed. An open review reads
                                   // "Active".
                                   if (reviewMetaInfo.IsCancelled ?? false)
                                   {
                                      versionMeta.Status = "Cancelled";
                                   }
                                   else if (reviewMetaInfo.State == ReviewStates.Closed)
                                   {
                                      // All four rejection variants, including the forced
                                      // ones, map to the single "Rejected" status.
                                      if (reviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.Rejected || reviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.ForcedRejectedPartialResponse || reviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.ForcedRejectedOfflineMode || reviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.ForcedRejectedEditorsPickDyet)
                                      {
                                         versionMeta.Status = "Rejected";
                                      }
                                      else
                                      {
                                         // For a closed review that was not rejected, the status
                                         // comes from the reviewers' responses weighed against the
                                         // approver and stakeholder counts. Its value is then
                                         // tested against "Approved" and "Incomplete" below.
                                         versionMeta.Status = reviewRepository.GetReviewResponseState(
                                             listOfunknown, approverCount, stakeHolderCount);
                                      }
                                   }
                                   else
                                   {
                                      versionMeta.Status = "Active";
                                   }
                                   // The flag is true only with at least one approver and one of
                                   // four statuses. For example, two approvers and a
                                   // ForcedRejectedOfflineMode close gives "Rejected", so the flag
                                   // is true. Zero approvers or "Cancelled" gives false.
                                   bool isApprovalSignatureAllowed = false;
                                   if (approverCount > 0)
                                   {
                                      if (versionMeta.Status == "Rejected" || versionMeta.Status == "Approved" || versionMeta.Status == "Active" || versionMeta.Status == "Incomplete")
                                      {
                                         isApprovalSignatureAllowed = true;
                                      }
                                   }
                                   // This relies on the link data not yet holding this key, since
                                   // JObject.Add rejects a property name that is already present.
                                   jsonObject.Add("isApprovalSignatureAllowed", isApprovalSignatureAllowed);
                                   // The flag is serialized back into LinkComponentData so it
                                   // travels with the version's meta.
                                   versionMeta.LinkComponentData = JsonConvert.SerializeObject(jsonObject);
                                }
                            }
                        }
                        break;
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetReviewStatus");
        }

        /// <summary>
        /// Returns null for a null request, a file that cannot be loaded, or a missing collection
        /// on either side. When both ids are equal, it returns that version's flattened sections
        /// alone. When no old id is given, it returns the new or current sections alone. Otherwise
        /// it returns the compared result. tzoffset is handed to every flattening call.
        /// </summary>
        private SmartDocsSectionCollection DocumentComparision(VersionComparision versionComparision, float tzoffset = 0)
        {
            DebugLogger.LogStart("SmartDocsRepository", "DocumentComparision");
            SmartDocsSectionCollection sections = null;
            try
            {
                if (versionComparision != null)
                {
                    SmartDocsFile smartDocFile = GetSmartDocFileModel(versionComparision.VersionFilePath);
                    if (smartDocFile != null)
                    {
                        SmartDocsSectionCollection sourceSections = null;
                        SmartDocsSectionCollection oldVersionSections = null;

                        // Equal ids such as "3" and "3" need no diff, so that version's sections
                        // are returned at once.
                        if(!string.IsNullOrEmpty(versionComparision.OldVersionId) && !string.IsNullOrEmpty(versionComparision.NewVersionId) && versionComparision.OldVersionId == versionComparision.NewVersionId)
                        {
                            SmartDocsSection documentContentVersion = GetDocumentVersionContent(versionComparision.VersionFilePath, versionComparision.NewVersionId);
                            sourceSections = GetSmartDocsSectionFlatCollectionFromHierarchy(documentContentVersion, tzoffset, true);
                            // to handle Configure column issues
                            SetConfigureParamValuesOnPreviousVersions(smartDocFile, sourceSections, versionComparision.NewVersionId);
                            return sourceSections;
                        }

                        // Comparing with latest builds the sections from the file's live meta info
                        // and template instead of stored content, so NewVersionId is not read on
                        // this path.
                        if (versionComparision.CompareWithLatest)
                        {
                            string displayPropertiesRedisKey = string.Empty;
                            bool metaInfoUpdated = false;
                            bool isWiTypeChanged = false;
                            // The display properties key and the two change flags are required
                            // ref arguments; their results are not used here.
                            sourceSections = GetSmartDocsSectionFlatCollection(smartDocFile.SmartDocsMetaInfo, smartDocFile.Template, ref displayPropertiesRedisKey, ref metaInfoUpdated, ref isWiTypeChanged, false, true, true, null, false, tzoffset);
                        }
                        else
                        {
                            // A stored version is flattened from its hierarchy and its
                            // configure-parameter values are applied, the same way as the old
                            // version below.
                            SmartDocsSection documentContentVersion = GetDocumentVersionContent(versionComparision.VersionFilePath, versionComparision.NewVersionId);
                            sourceSections = GetSmartDocsSectionFlatCollectionFromHierarchy(documentContentVersion, tzoffset, true);
                            // to handle Configure column issues
                            SetConfigureParamValuesOnPreviousVersions(smartDocFile, sourceSections, versionComparision.NewVersionId);
                        }
                        // Without an old version there is nothing to compare, so the new or
                        // current sections are returned unchanged.
                        if (!string.IsNullOrEmpty(versionComparision.OldVersionId))
                        {
                            SmartDocsSection documentContentVersion = GetDocumentVersionContent(versionComparision.VersionFilePath, versionComparision.OldVersionId);
                            oldVersionSections = GetSmartDocsSectionFlatCollectionFromHierarchy(documentContentVersion, tzoffset, true);
                            // to handle Configure column issues
                            SetConfigureParamValuesOnPreviousVersions(smartDocFile, oldVersionSections, versionComparision.OldVersionId);
                        }
                        else
                        {
                            return sourceSections;
                        }
                        if (oldVersionSections != null && sourceSections != null)
                        {
                            // The old sections go first and the new ones second.
                            sections = DocumentComparisionProcess(oldVersionSections, sourceSections);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and then rethrown, so callers still see the exception.
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "DocumentComparision");
            return sections;
        }
        #endregion
    }
}
