/*
 * Most operations in this partial class follow the same shape: log the start, record the request,
 * get the persistence server from BALCommon and, only when it and its baseline persistence exist,
 * hand the work to a repository, then log the elapsed time and the end. Saved queries and report
 * comparisons come straight from BaselineRepository. Revision and update lists are built first and
 * then merged with review results from ReviewRepository, which fill in each entry's responder type
 * and review status. A download decodes a URL from a request header and returns the file's stream.
 * Exceptions are logged and swallowed, so callers get null, an empty collection or a partly filled
 * result instead of an error.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;

namespace torneTo.Web.Services
{
    public partial class BaselineService : IBaselineService
    {
        /// <summary>
        /// Gets all queries that are accessbile to the user either personally or they are shared.
        /// </summary>
        /// <param name="onlyFlat"></param>
        /// <returns></returns>
        public WIQueryFolderCollection GetQueries(bool onlyFlat = false)
        {
            DebugLogger.LogStart("BaselineService", "GetQueries");
            // Ticks are taken here and subtracted at the end. The difference is wrapped in a
            // DateTime so that its Second component can be logged.
            var time = DateTime.Now.Ticks;
            // The caller's token comes from the "tokenkey" request header and is passed to the
            // repository, together with onlyFlat, to choose which personal and shared queries are
            // returned.
            var userToken = HttpContext.Current.Request.Headers["tokenkey"];

            // This stays null when the persistence server is missing or the repository call
            // throws.
            WIQueryFolderCollection wiQueries = null;

            try
            {
                //Log Request Information
                BALCommon.LogRequestInfo();

                var pServer = BALCommon.GetPersistenceServer();
                // A missing server or a missing baseline persistence is only logged, and the
                // method goes on to return null.
                if (pServer == null || pServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository repository = new BaselineRepository(pServer);
                    wiQueries = repository.GetQueries(userToken, onlyFlat);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller sees a null result.
                DebugLogger.LogError(ex);
            }

            time = DateTime.Now.Ticks - time;
            DebugLogger.LogInfo("Time taken to get queries is: " + (new DateTime(time)).Second + "secs.");
            DebugLogger.LogEnd("BaselineService", "GetQueries");
            return wiQueries;
        }


        /// <summary>
        /// Gets all works items revisions updated by author and revision history number
        /// </summary>
        /// <param name="wiid"></param>
        /// <returns></returns>
        public RevisionInfoCollection GetAllRevisionInfo(int wiid, float tzoffset)
        {
            DebugLogger.LogStart("BaselineService", "GetAllRevisionInfo");
            var time = DateTime.Now.Ticks;
            // This is assigned before the review merge, so if the merge throws, the caller still
            // gets the revisions, only without review data.
            RevisionInfoCollection revisionInfo = null;
            try
            {
                var userToken = HttpContext.Current.Request.Headers["tokenkey"];

                //Log Request Information
                BALCommon.LogRequestInfo();

                var pServer = BALCommon.GetPersistenceServer();
                if (pServer == null || pServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository repository = new BaselineRepository(pServer);
                    // The revisions come back already shaped for the caller's time zone through
                    // tzoffset. Review data is merged only when at least one revision exists.
                    revisionInfo = repository.GetAllRevisionInfo(wiid, tzoffset);
                    if (revisionInfo != null && revisionInfo.Count > 0)
                    {
                        ReviewRepository reviewRepository = new ReviewRepository(pServer, userToken);
                        // The false argument asks for revision-based review records.
                        // GetAllUpdateInfo passes true together with the updates for the
                        // update-based form.
                        ReviewerApprovedRevisionCollection reviewRevisionInfos = reviewRepository.GetReviewdItemRevisions(wiid, false);
                        // This tracks revision numbers that have already received a review status,
                        // so only the first review record for a revision is applied.
                        List<int> foundRevisions = new List<int>();
                        if (reviewRevisionInfos.Count > 0)
                        {
                            for (var i = 0; i < reviewRevisionInfos.Count; i++)
                            {
                                // This matches the review record's requested revision to a
                                // revision by number. For example, review records for revision 3
                                // with statuses A then B leave revision 3 showing A, because the
                                // second record is skipped once 3 is in foundRevisions.
                                RevisionInfo revInfoToUpdate = revisionInfo.Find((rev) => { return rev.RevisionNumber == reviewRevisionInfos[i].ItemRequestRevision; });
                                if (revInfoToUpdate != null && !foundRevisions.Contains(revInfoToUpdate.RevisionNumber))
                                {
                                    revInfoToUpdate.ResponderType = reviewRevisionInfos[i].ResponderType;
                                    revInfoToUpdate.ListReviewStatus = reviewRevisionInfos[i].ReviewStatus;
                                    // ItemRequestRevision equals the matched RevisionNumber here,
                                    // so either value marks the same revision as done.
                                    foundRevisions.Add(reviewRevisionInfos[i].ItemRequestRevision);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            time = DateTime.Now.Ticks - time;
            DebugLogger.LogInfo("Time taken to get work item revisions of WI: (" + wiid + ") is: " + (new DateTime(time)).Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "GetAllRevisionInfo");
            return revisionInfo;
        }

        /// <summary>
        /// Gets all works items updates updated by author and update date as id ( Need for review functionality and comparing unlike update id )
        /// </summary>
        /// <param name="wiid"></param>
        /// <returns></returns>
        public UpdateIdInfoCollection GetAllUpdateInfo(int wiid, float tzoffset = 0, bool fetchedLatest = false, bool isSmartView = false)
        {
            DebugLogger.LogStart("BaselineService", "GetAllUpdateInfo");
            var time = DateTime.Now.Ticks;
            // The collection is created up front, so this method returns an empty collection,
            // never null, when there is no server, no updates or an exception.
            var updateIdInfo = new UpdateIdInfoCollection();
            try
            {
                var userToken = HttpContext.Current.Request.Headers["tokenkey"];

                //Log Request Information
                BALCommon.LogRequestInfo();

                var pServer = BALCommon.GetPersistenceServer();
                if (pServer == null || pServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The collection name and id from the server settings select the date pattern
                    // and the timestamp setting used to format every update's date.
                    var projName = pServer.ServerSettings.Settings["collectionName"] as string;
                    var collectionId = pServer.ServerSettings.Settings["collectionId"] as string;
                    var datePattern = CommonUtility.GetDateTimePattern(collectionId, projName);
                    var allowTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, projName);
                    // fetchedLatest and isSmartView are passed through to the server elements and
                    // choose which updates are returned.
                    var partialUpdateBaselines = pServer.ServerElements.GetUpdates(wiid, fetchedLatest, isSmartView);
                    if (partialUpdateBaselines != null && partialUpdateBaselines.Count > 0)
                    {
                        var i = 0;
                        foreach (var pupBl in partialUpdateBaselines)
                        {
                            var updInfo = new UpdateIdInfo();
                            // Id is a 1-based position in the returned order. For example, three
                            // updates get Ids 1, 2 and 3, while UpdateId keeps the server's own
                            // id.
                            updInfo.Id = i + 1;
                            updInfo.UpdateId = pupBl.Id;
                            updInfo.RevisionNumber = pupBl.Rev;
                            updInfo.LastChangedBy = pupBl.RevisedBy;
                            // The DateTime Kind of the revised date decides whether the formatter
                            // applies a UTC conversion before the tzoffset shift.
                            var isDateToUtcApplyValue = CommonUtility.GetIsDateToUtcApplyValue(pupBl.RevisedDate.Kind);
                            updInfo.LastChangedDate = CommonUtility.GetFormattedDateTimePattern(pupBl.RevisedDate, datePattern,
                                                                            tzoffset, isDateToUtcApplyValue, allowTimeStamp);
                            // The unformatted date is also kept as an invariant-culture string, so
                            // it reads the same whatever the server's culture.
                            updInfo.LastChangedDateOriginal = pupBl.RevisedDate.ToString(CultureInfo.InvariantCulture);
                            updateIdInfo.Add(updInfo);
                            i++;
                        }

                        // Get Approval Updates 
                        ReviewRepository reviewRepository = new ReviewRepository(pServer, userToken);
                        // The updates themselves are passed along so that review records can be
                        // tied to update ids as well as revisions.
                        ReviewerApprovedRevisionCollection reviewRevisionInfos = reviewRepository.GetReviewdItemRevisions(wiid, true, partialUpdateBaselines);
                        if (reviewRevisionInfos.Count > 0)
                        {
                            for (var j = 0; j < reviewRevisionInfos.Count; j++)
                            {
                                // Find the update info that need to be updated related to returned data:
                                UpdateIdInfo updateIdInfoToUpdate = updateIdInfo.Find(
                                                                    (u) =>
                                                                    { return u.UpdateId == reviewRevisionInfos[j].ItemRequestUpdateId && u.ListReviewStatus == null; });
                                // In case of SmartView, we need to search as well by revision
                                if (isSmartView && updateIdInfoToUpdate == null && reviewRevisionInfos[j].ItemRequestUpdateId == 0)
                                {
                                    updateIdInfoToUpdate = updateIdInfo.FindLast(
                                                            (u) =>
                                                            { return u.RevisionNumber == reviewRevisionInfos[j].ItemRequestRevision; });
                                }
                                // Update the update info values:
                                if (updateIdInfoToUpdate != null && updateIdInfoToUpdate.ListReviewStatus == null)
                                {
                                    updateIdInfoToUpdate.ResponderType = reviewRevisionInfos[j].ResponderType;
                                    updateIdInfoToUpdate.ListReviewStatus = reviewRevisionInfos[j].ReviewStatus;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            time = DateTime.Now.Ticks - time;
            DebugLogger.LogInfo("Time taken to get work item updates of WI: (" + wiid + ") is: " + (new DateTime(time)).Second + "secs.");
            DebugLogger.LogEnd("BaselineService", "GetAllUpdateInfo");
            return updateIdInfo;
        }


        /// <summary>
        /// This method is used for reporting merge functionality.
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="sb"></param>
        /// <param name="issumarize"></param>
        /// <param name="showallworkitems"></param>
        /// <returns></returns>
        public BaselineComparisonResult GetBaselinesWorkItemComparisonForReport(string fb, string sb, bool issumarize, bool showallworkitems, double tzoffset)
        {
            DebugLogger.LogStart("BaselineService", "GetBaselinesWorkItemComparisonForReport");

            var userToken = HttpContext.Current.Request.Headers["tokenkey"];
            var time = DateTime.Now.Ticks;
            // This stays null unless the comparison reports Success.
            BaselineComparisonResult baselineComparisions = null;
            try
            {
                //Log Request Information
                BALCommon.LogRequestInfo();

                var pServer = BALCommon.GetPersistenceServer();

                // This is passed by reference so that the repository can update the count. This
                // method does not read it afterwards.
                int maxComparedResults = 0;
                if (pServer == null || pServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    IBaselineRepository repository = new BaselineRepository(pServer);
                    // The report comparison starts from an empty id list, an empty work item
                    // collection and a new comparison cache object, so nothing from earlier runs
                    // is carried in. The false and null arguments are passed as they stand.
                    var baselineComparePairOperationResult = repository.ExecuteBaselineComparisonForReport(fb, sb, issumarize, showallworkitems,
                                                                                                           new List<int>(), new WorkItemInfoCollection(), userToken, new WorkItemComparisionResultForRedis(),
                                                                                                           ref maxComparedResults, false, null);
                    if (baselineComparePairOperationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // On Success the comparison result is carried in Tag and is cast here. A
                        // Tag of any other type throws, and that exception is caught below.
                        baselineComparisions = (BaselineComparisonResult)baselineComparePairOperationResult.Tag;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            time = DateTime.Now.Ticks - time;
            // Minute and Second are logged as the components of the elapsed span wrapped in a
            // DateTime.
            var dTime = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get baselines comparison result for reporting (" + fb + " and " + sb + ") is: " + dTime.Minute + " mins " + dTime.Second + " secs.");

            DebugLogger.LogEnd("BaselineService", "GetBaselinesWorkItemComparisonForReport");

            return baselineComparisions;
        }

        /// <summary>
        /// Downloads files from the TFS server.
        /// </summary>
        /// <returns></returns>
        public Stream DownloadFileFromTfsServer()
        {
            DebugLogger.LogStart("BaselineService", "DownloadFileFromTfsServer");
            var time = DateTime.Now.Ticks;
            Stream downloadedStreamData = null;
            try
            {
                //Log Request Information
                BALCommon.LogRequestInfo();

                var pServer = BALCommon.GetPersistenceServer();
                if (pServer == null || pServer.BaselinePersistance == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // The file URL arrives in the "downloadFileUrl" request header and not as a
                    // parameter.
                    var fileUrl = HttpContext.Current.Request.Headers["downloadFileUrl"];
                    // The value is URL-decoded twice and then HTML-decoded, so a URL encoded in
                    // two layers with HTML entities still parses. A string that is still not a
                    // valid absolute URI makes the Uri constructor throw, and the method then
                    // returns null.
                    var decoded = HttpUtility.UrlDecode(fileUrl);
                    decoded = HttpUtility.UrlDecode(decoded);
                    var decodedStr = HttpUtility.HtmlDecode(decoded);
                    var downloadFileUrl = new Uri(decodedStr);
                    IBaselineRepository repository = new BaselineRepository(pServer);
                    var downloadFileOperationResult = repository.DownloadFileFromTfsServerAsStream(downloadFileUrl);

                    if (downloadFileOperationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The downloaded file is read from Tag. The stream goes back to the
                        // caller, and the file name goes into a "fileName" response header.
                        var downloadedFile = downloadFileOperationResult.Tag as IDownloadedFile;
                        downloadedStreamData = downloadedFile.FileData;
                        // The name is URL-encoded so that characters not allowed in an HTTP header
                        // value can pass through it.
                        HttpContext.Current.Response.Headers.Add("fileName", HttpUtility.UrlEncode(downloadedFile.FileName));

                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            time = DateTime.Now.Ticks - time;
            var dTime = new DateTime(time);
            DebugLogger.LogInfo("Time taken to get image is: " + dTime.Minute + " mins " + dTime.Second + " secs.");

            DebugLogger.LogEnd("BaselineService", "DownloadFileFromTfsServer");
            return downloadedStreamData;
        }

        /// <summary>
        /// Restores baseline
        /// </summary>
        /// <returns></returns>
        public Baseline RestoreBaseline()
        {
            // restoreParam is never assigned in this method, so it is still null when the time is
            // logged.
            RestoreParam restoreParam = null;
            DebugLogger.LogStart("BaselineService", "RestoreBaseline");


            var time = DateTime.Now.Ticks;
            // No restore is carried out in this method, so it returns null after logging the
            // request.
            Baseline restoreBaselineObj = null;
            try
            {
                //Log Request Information
                BALCommon.LogRequestInfo();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            time = DateTime.Now.Ticks - time;
            // The null-conditional keeps this log line from throwing while restoreParam is null.
            // The label is then logged as empty.
            DebugLogger.LogInfo("Time taken to get baseline (" + restoreParam?.CopyFromLabel + ") is: " + (new DateTime(time)).Second + "secs.");

            DebugLogger.LogEnd("BaselineService", "RestoreBaseline");
            return restoreBaselineObj;
        }
    }
}
