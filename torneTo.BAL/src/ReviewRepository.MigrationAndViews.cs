/*
 * Handles three review jobs. It migrates legacy review elements into Mongo using parallel chunked
 * tasks, and it attaches an audit report to a review after finding both its Mongo meta info and
 * its server element. It also builds the VPM and SmartDocs views. Both view loaders keep the
 * current response item list, fetch the section list, and replace ReviewResponseItemInfos with
 * copies of the items whose Id matches a section, each carrying that section. The original,
 * unfiltered list is then given to SetSmartReportHirarchyRevision.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Returns Review_Success_RevInfoMigrated unless some review's AddLegacyReviewToMongo
        /// returns any other status. An empty input list creates no tasks and also returns success.
        /// </summary>
        private WAStatusCode MigrateReviewsInChunks(List<IServerElementBase> requestSerververElements)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(MigrateReviewsInChunks));
            int totalReviewsCount = requestSerververElements.Count;
            var tasks = new List<Task>();
            // With 12 elements, chunks cover indexes 0-4, 5-9 and 10-11, so three tasks are made.
            int numberOfReviewsInChunk = 5;
            var reviewSeversElementChunks = new List<List<IServerElementBase>>();
            WAStatusCode totalStatusCode = WAStatusCode.Review_Success_RevInfoMigrated;
            if (requestSerververElements.Count > 0)
            {
                int startIndex = 0;
                while (startIndex < totalReviewsCount)
                {
                    // Math.Min trims the last range to the elements left. For the final chunk of
                    // 12 elements, that is Math.Min(5, 12 - 10) = 2.
                    var chunk = requestSerververElements.ToList().GetRange(startIndex, Math.Min(numberOfReviewsInChunk, totalReviewsCount - startIndex));
                    if (chunk != null)
                    {
                        reviewSeversElementChunks.Add(chunk);
                    }
                    startIndex += numberOfReviewsInChunk;
                }

                DebugLogger.LogInfo(" **{Review_Migration_Log}** Total chunks created to run in tasks are: " + reviewSeversElementChunks.Count + " **{Review_Migration_Log}** ");

                for (int index = 0; index < reviewSeversElementChunks.Count; index++)
                {
                    // The lambda captures this per-iteration copy, so each task logs its own chunk
                    // number. The ++i turns the zero-based index into a 1-based number, and the
                    // end message reuses that incremented value.
                    int i = index;
                    var elementsChunk = reviewSeversElementChunks[index];
                    // new Task creates the task without starting it, so no migration runs inside
                    // this loop.
                    var task = new Task(() =>
                    {
                        DebugLogger.LogInfo(" **{Review_Migration_Log}** Review migration task for chunk number " + (++i) + " started. **{Review_Migration_Log}** ");

                        foreach (IServerElementBase child in elementsChunk)
                        {
                            DebugLogger.LogInfo(" **{Review_Migration_Log}** Migration for review started. Review Id: " + child.Id + " **{Review_Migration_Log}** ");
                            // Add review to mongo db
                            WAStatusCode statusCode = AddLegacyReviewToMongo(child as IServerElement);
                            if (statusCode != WAStatusCode.Review_Success_RevInfoMigrated)
                            {
                                // Tasks only ever write the failure value to the shared result, so
                                // once one review fails the method returns Review_Failed whatever
                                // the other chunks report.
                                totalStatusCode = WAStatusCode.Review_Failed;
                            }
                            DebugLogger.LogInfo(" **{Review_Migration_Log}** Migration for review completed. Review Id: " + child.Id + ". Migration status: " + statusCode.ToString() + " **{Review_Migration_Log}** ");
                        }

                        DebugLogger.LogInfo(" **{Review_Migration_Log}** Review migration task for chunk number: " + i + " ended. **{Review_Migration_Log}** ");
                    });

                    tasks.Add(task);
                }

                // Wait blocks until the task returned by RunTaskPool completes, so totalStatusCode
                // is returned only after that point.
                CommonUtility.RunTaskPool(tasks, 20).Wait();
            }

            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(MigrateReviewsInChunks));

            return totalStatusCode;
        }

        /// <summary>
        /// This method attaches audit report to requested review
        /// </summary>
        /// <param name="docxFilePath">Location of docx file</param>
        /// <param name="reviewId">reviewId</param>
        /// <returns>Success or failure</returns>
        public bool AttachAuditReport(string docxFilePath, int reviewId, ReviewReportType reviewAuditReport, string templatePath = null)
        {
            // The result stays false when there is no Mongo meta info for reviewId, when the
            // server element lookup returns null or a first item that is not an IServerElement, or
            // when an exception is caught and logged.
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(AttachAuditReport));
            bool result = false;
            try
            {
                ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(reviewId, false);
                if (reviewMetaInfo != null)
                {
                    // Fetches by the single reviewId, and only the first returned element is used.
                    IServerElementBase[] wcElement = mPersistenceServer.ServerElements.Get(new int[] { reviewId }, true, true, true, null, true, true);
                    if (wcElement != null)
                    {
                        var wcReviewDetails = wcElement.FirstOrDefault() as IServerElement;
                        if (wcReviewDetails != null)
                        {
                            result = AttachAuditReportToRequestReviewWorkItem(docxFilePath, reviewMetaInfo, wcReviewDetails, ReviewReportType.ReviewAuditReport, templatePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(AttachAuditReport));
            return result;
        }

        /// <summary>
        /// This method is used to load VPM view for review response items
        /// </summary>
        /// <param name="tzoffset">timezone offset</param>
        /// <returns>Review details</returns>
        public ReviewDetails LoadVPMView(ReviewDetails reviewDetails, IServerElement requestServerElement, ReviewMetaInfo reveiewMetaInfo, RevVersionPackage vpmContent, RevVersionPackageFile vpmStructure, float tzoffset = 0)
        {
            // Holds the start tick count so the elapsed time can be logged at the end.
            var totalLoadTime = DateTime.Now.Ticks;
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(LoadVPMView));

            // The original list is kept in a local before the property is replaced below, so the
            // matching and the hierarchy call still see every original item.
            var reviewResponseItemInfos = reviewDetails.ReviewResponseItemInfos;
            // Receives reviewDetails while it still holds the original response item list.
            var versionPackageSection = GetVersionPackageSections(requestServerElement, reveiewMetaInfo, reviewDetails, vpmContent, vpmStructure, tzoffset, true);

            // The rebuilt list follows section order and holds one entry per section whose Id
            // matches an item. For example, items 1, 2, 3 with sections 3, 1 give [3, 1], and item
            // 2 is dropped. A repeated section Id adds the same item twice.
            reviewDetails.ReviewResponseItemInfos = new List<ReviewResponseItemInfo>(reviewResponseItemInfos.Count);

            foreach (var smartdocsSection in versionPackageSection)
            {
                if (smartdocsSection != null)
                {
                    // A non-null section leaves with a non-null Description, since null becomes an
                    // empty string.
                    smartdocsSection.Description = smartdocsSection.Description ?? string.Empty;
                }

                // The lookup skips a null section, so a null entry in the section list matches no
                // response item.
                var reviewResponseItemInfo = reviewResponseItemInfos.Find((reviewItem) => smartdocsSection != null && reviewItem.Id == smartdocsSection.Id);
                if (reviewResponseItemInfo != null)
                {
                    // The copy from DeepClone receives the section, not the item in the original
                    // list that is passed to SetSmartReportHirarchyRevision below.
                    var clonedInfo = CommonUtility.DeepClone(reviewResponseItemInfo);
                    clonedInfo.SmartDocsSection = smartdocsSection;
                    reviewDetails.ReviewResponseItemInfos.Add(clonedInfo);
                }

            }

            if (reviewDetails.SmartDocsViewInfo != null && reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy != null)
            {
                ReviewMngtSmartReportParam hierarchy = reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy;
                // This call is made with the original list, not the rebuilt one, and only when the
                // view info and its hierarchy both exist.
                SetSmartReportHirarchyRevision(reviewResponseItemInfos, hierarchy);
            }

            totalLoadTime = DateTime.Now.Ticks - totalLoadTime;
            // The elapsed ticks are read as a DateTime, and only Minute and Second are logged. A
            // 90-second load logs 1 mins and 30 secs, and whole hours are not shown.
            var totalTimeTaken = new DateTime(totalLoadTime);
            DebugLogger.LogInfo("Time taken to load VPM View is: " + totalTimeTaken.Minute + "mins and " + totalTimeTaken.Second + "secs.");
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(LoadVPMView));
            return reviewDetails;
        }

        /// <summary>
        /// This method is used to load SmartDoc view
        /// </summary>
        /// <param name="tzoffset">timezone offset</param>
        /// <returns>Review details</returns>
        public ReviewDetails LoadSmartDocsView(ReviewDetails reviewDetails, IServerElement requestServerElement, ReviewMetaInfo reveiewMetaInfo, MetaFile<SmartDocsFile> smartdocsMetaFile, float tzoffset = 0)
        {
            var totalLoadTime = DateTime.Now.Ticks;
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(LoadSmartDocsView));

            var reviewResponseItemInfos = reviewDetails.ReviewResponseItemInfos;
            // Sections here come from the SmartDocs meta file. Otherwise the rebuild matches
            // LoadVPMView: items with no matching section are left out, and results follow section
            // order.
            var smartDocsSections = GetSmartDocsSections(requestServerElement, reveiewMetaInfo, reviewDetails, smartdocsMetaFile, tzoffset, true);

            reviewDetails.ReviewResponseItemInfos = new List<ReviewResponseItemInfo>(reviewResponseItemInfos.Count);

            foreach (var smartdocsSection in smartDocsSections)
            {
                if (smartdocsSection != null)
                {
                    // Same rule as in the VPM view: a null Description becomes an empty string.
                    smartdocsSection.Description = smartdocsSection.Description == null ? string.Empty : smartdocsSection.Description;
                }

                // As in LoadVPMView, a null section matches no response item here.
                var reviewResponseItemInfo = reviewResponseItemInfos.Find((reviewItem) => smartdocsSection != null && reviewItem.Id == smartdocsSection.Id);
                if (reviewResponseItemInfo != null)
                {
                    // The section is attached to a copy, so the original item handed to
                    // SetSmartReportHirarchyRevision is left unchanged.
                    var clonedInfo = CommonUtility.DeepClone(reviewResponseItemInfo);
                    clonedInfo.SmartDocsSection = smartdocsSection;
                    reviewDetails.ReviewResponseItemInfos.Add(clonedInfo);
                }

            }

            if (reviewDetails.SmartDocsViewInfo != null && reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy != null)
            {
                ReviewMngtSmartReportParam hierarchy = reviewDetails.SmartDocsViewInfo.SmartDocsWorkItemtHirarchy;
                // The hierarchy revision is again set from the unfiltered original list.
                SetSmartReportHirarchyRevision(reviewResponseItemInfos, hierarchy);
            }

            totalLoadTime = DateTime.Now.Ticks - totalLoadTime;
            // Only the minutes and seconds parts of the elapsed time are logged, as in
            // LoadVPMView.
            var totalTimeTaken = new DateTime(totalLoadTime);
            DebugLogger.LogInfo("Time taken to load SmartDocs View is: " + totalTimeTaken.Minute + "mins and " + totalTimeTaken.Second + "secs.");
            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(LoadSmartDocsView));
            return reviewDetails;
        }
    }
}
