/*
 * Stores code review meta info and responses in MongoDB through a per-project
 * MongoReviewController. When built with source-control data, it also mirrors each review into a
 * file in TFVC or Git. Each write method saves to Mongo first and returns that result at once. On
 * success it queues a background task on one scheduler, which re-reads the review and its
 * responses from Mongo, packs them into a ReviewSourceControlFile and hands it to
 * StoreReviewSourceControlFile. That method serializes or encrypts the file, depending on a cached
 * app setting, then adds or updates it at the path built by GetSourceControlServerPath, rewriting
 * the shared mRapidScData object on every store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using Torrarix;
using Torrarix.TfsClients.Api;
using Integration.Mongo.Review;
using Integration.TFS;
using Integration.TFS.Common;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ReviewManagement;
using torneTo.Web.Persistence.Interfaces;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class ReviewPersistence : IReviewPersistence
    {
        internal static string CONST_RESOURCE_CHECKED_OUT_TO_OTHER = "Can not perform save/update {0}. {1} is checked out by {2}";
        /// <summary>
        /// Key of the app setting that IsEncryptionEnabled reads once per instance.
        /// </summary>
        private const string CONST_REVIEW_META_INFO_ENCRYPTION_ENABLED_CONFIGURATION = "ReviewManagement.AutoSynch.Encryption.Enabled";
        /// <summary>
        /// Last path segment of the folder that holds review files, placed under the app folder.
        /// </summary>
        private const string ReviewManagement_WORKING_FOLDER_NAME = "ReviewManagement";

        #region Private Members

        private Guid mProjectGuid;
        /// <summary>
        /// Source-control connection data; it is null when the short constructor is used, and every
        /// write method then skips the mirroring step. StoreReviewSourceControlFile overwrites its
        /// ServerPath and Content on each call.
        /// </summary>
        private RapidScData mRapidScData = null;
        private string mTeamName = string.Empty;
        private string mRootDir = string.Empty;
        private Integration.Mongo.Review.MongoReviewController mSourceController;
        /// <summary>
        /// Created with a concurrency level of 1, and only when mRapidScData is set; every use sits
        /// behind the same null check, so all mirroring tasks go to this one scheduler.
        /// </summary>
        private LimitedConcurrencyLevelTaskScheduler mSourceControlTasksScheduler = null;
        private string mAppFolderName;
        private TfsUserInfo mLoggedInUserInfo;

        #region [ Logic To Decide If Encryption Needs To Done ]
        /// <summary>
        /// Backing value for IsEncryptionEnabled; it stays null until the first read.
        /// </summary>
        private bool? _isEncryptionEnabled = null;
        /// <summary>
        /// Reads the setting on first access and caches it for the lifetime of the instance, so a
        /// config change only takes effect in a new instance. bool.TryParse ignores case, so "True"
        /// and "true" both enable encryption. A missing key or a value such as "yes" fails the
        /// parse and yields false, and the getter never returns null.
        /// </summary>
        private bool? IsEncryptionEnabled
        {
            get
            {
                if (!_isEncryptionEnabled.HasValue)
                {
                    bool isEncryptionEnabled = false;
                    if (bool.TryParse(ConfigurationManager.AppSettings[CONST_REVIEW_META_INFO_ENCRYPTION_ENABLED_CONFIGURATION], out isEncryptionEnabled))
                    {
                        _isEncryptionEnabled = isEncryptionEnabled;
                    }
                    else
                    {
                        _isEncryptionEnabled = false;
                    }
                }

                return _isEncryptionEnabled;
            }
        }
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Full constructor: with a non-null rapidScData the instance also mirrors reviews to
        /// source control, and rootDir roots the TFVC paths.
        /// </summary>
        public ReviewPersistence(Guid projectGuid, RapidScData rapidScData, string appFolderName, TfsUserInfo tfsUserInfo, string teamName, string rootDir)
        {
            DebugLogger.LogDebug("ReviewPersistence(Guid projectGuid, ISourceControl tfsReviewSourceControl, string appFolderName) - Start");
            mProjectGuid = projectGuid;
            mRapidScData = rapidScData;
            mSourceController = new Integration.Mongo.Review.MongoReviewController(mProjectGuid);
            mAppFolderName = appFolderName;
            mLoggedInUserInfo = tfsUserInfo;
            mTeamName = teamName;
            mRootDir = rootDir;
            
            if (mRapidScData != null)
            {
                mSourceControlTasksScheduler = new LimitedConcurrencyLevelTaskScheduler(1);
            }

            DebugLogger.LogDebug("ReviewPersistence(Guid projectGuid, ISourceControl tfsReviewSourceControl, string appFolderName) - End");
        }

        /// <summary>
        /// Mongo-only constructor: mRapidScData stays null and mRootDir stays empty, so no write
        /// method queues a source-control task.
        /// </summary>
        public ReviewPersistence(Guid projectGuid, string appFolderName, TfsUserInfo tfsUserInfo)
        {
            DebugLogger.LogDebug("ReviewPersistence(Guid projectGuid, string appFolderName) - Start");
            mProjectGuid = projectGuid;
            mSourceController = new Integration.Mongo.Review.MongoReviewController(mProjectGuid);
            mAppFolderName = appFolderName;
            mLoggedInUserInfo = tfsUserInfo;
            DebugLogger.LogDebug("ReviewPersistence(Guid projectGuid, string appFolderName) - End");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unless autoImport is set, stamps the current user and UTC time as last modifier before
        /// saving, so imported data keeps its own values. Through isUpdate, the Mongo save reports
        /// whether the review already existed, which later picks UpdateFile over AddFile. The
        /// returned result is Mongo's; the source-control write runs later and its outcome is not
        /// reported back.
        /// </summary>
        public OperationResult SaveReviewMetaInfo(ReviewMetaInfo reviewMetaInfo, bool autoImport = false)
        {
            DebugLogger.LogStart("ReviewPersistence", "SaveReviewMetaInfo");

            bool isUpdate;
            if (!autoImport)
            {
                reviewMetaInfo.LastModifiedBy = mLoggedInUserInfo;
                reviewMetaInfo.LastModifiedDate = DateTime.UtcNow;
            }

            OperationResult result = mSourceController.SaveReviewMetaInfo(reviewMetaInfo, out isUpdate);

            // Update review metainfo source control file in tfs
            if (mRapidScData != null && result.OperationStatus == OperationStatusTypes.Success)
            {
                Task.Factory.StartNew(() =>
                    {
                        // The task takes the reviewMetaInfo object passed in rather than
                        // re-reading it, but reads the responses from Mongo; the call with true
                        // fills the work-item fields list.
                        List<ReviewResponseMetaInfo> responses = mSourceController.GetAllReviewResponsesOfReview(reviewMetaInfo.ReviewId);
                        List<ReviewResponseMetaInfo> workItemResponseMetaInfos = mSourceController.GetAllReviewResponsesOfReview(reviewMetaInfo.ReviewId,
                            true);
                        ReviewSourceControlFile fileInfo = new ReviewSourceControlFile()
                        {
                            ReviewMetaInfo = reviewMetaInfo,
                            ReviewResponseMetaInfos = responses,
                            WorkItemFieldsResponseMetaInfo = workItemResponseMetaInfos
                        };
                        StoreReviewSourceControlFile(reviewMetaInfo.ReviewId, fileInfo, isUpdate);
                    },
                        CancellationToken.None,
                        TaskCreationOptions.None,
                        mSourceControlTasksScheduler);
            }
            DebugLogger.LogEnd("ReviewPersistence", "SaveReviewMetaInfo");

            return result;
        }

        /// <summary>
        /// Wraps whatever Mongo returns, null included, in a Success result, so a missing review is
        /// not reported as a failure.
        /// </summary>
        public OperationResult GetReviewMetaInfo(int reviewId)
        {
            DebugLogger.LogStart("ReviewPersistence", "GetReviewMetaInfo");

            ReviewMetaInfo reviewMetaInfo = mSourceController.GetReviewMetaInfo(reviewId);
            OperationResult result = new OperationResult(OperationStatusTypes.Success, reviewMetaInfo);

            DebugLogger.LogEnd("ReviewPersistence", "GetReviewMetaInfo");

            return result;
        }
        /// <summary>
        /// Times the Mongo update and logs the item count, treating a null list as 0; no
        /// source-control mirroring follows this update.
        /// </summary>
        public OperationResult UpdateReviewingItemRequestRevProperty(List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            DebugLogger.LogStart("ReviewPersistence", "UpdateReviewingItemRequestRevProperty");
            var timer = Stopwatch.StartNew();
            OperationResult result = mSourceController.UpdateReviewingItemRequestRevProperty(responseMetaInfos);
            timer.Stop();
            int dataCount = responseMetaInfos == null ? 0 : responseMetaInfos.Count;
            DebugLogger.LogDebug(String.Format("Time taken to UpdateReviewingItemRequestRevProperty silently in mongo with dataCount:{0} time:{1}", dataCount, timer.Elapsed));

            DebugLogger.LogEnd("ReviewPersistence", "UpdateReviewingItemRequestRevProperty");
            return result;
        }
        /// <summary>
        /// autoImport is inverted into the flag that tells Mongo whether to save child work-item
        /// info, so imports skip that step.
        /// </summary>
        public OperationResult SaveResponseMetaInfo(ReviewResponseMetaInfo responseMetaInfo, bool autoImport = false, bool isWorkItemFieldsResponseMetaInfo = false)
        {
            DebugLogger.LogStart("ReviewPersistence", "SaveResponseMetaInfo");

            bool saveChildWorkItemInfo = !autoImport;
            OperationResult result = mSourceController.SaveResponseMetaInfo(responseMetaInfo, saveChildWorkItemInfo, isWorkItemFieldsResponseMetaInfo);
            if (!autoImport)
            {
                // The review's last-modified fields are updated even when the response save
                // failed, through two separate Mongo updates whose results are not checked.
                UpdateReviewProperties(responseMetaInfo.ReviewId, "LastModifiedBy", mLoggedInUserInfo);
                UpdateReviewProperties(responseMetaInfo.ReviewId, "LastModifiedDate", DateTime.UtcNow);
            }

            // Update review meta info source control file in tfs
            if (mRapidScData != null && result.OperationStatus == OperationStatusTypes.Success)
            {
                Task.Factory.StartNew(() =>
                    {
                        List<ReviewResponseMetaInfo> responses = mSourceController.GetAllReviewResponsesOfReview(responseMetaInfo.ReviewId);
                        List<ReviewResponseMetaInfo> workItemResponseMetaInfos = mSourceController.GetAllReviewResponsesOfReview(responseMetaInfo.ReviewId,
                            true);
                        // Unlike SaveReviewMetaInfo, the file is written only when the review has
                        // at least one response and its meta info is found, and always in update
                        // mode.
                        if (responses != null && responses.Count > 0)
                        {
                            ReviewMetaInfo metaInfo = mSourceController.GetReviewMetaInfo(responseMetaInfo.ReviewId);
                            if (metaInfo != null)
                            {
                                ReviewSourceControlFile fileInfo = new ReviewSourceControlFile()
                                {
                                    ReviewMetaInfo = metaInfo,
                                    ReviewResponseMetaInfos = responses,
                                    WorkItemFieldsResponseMetaInfo = workItemResponseMetaInfos
                                };
                                StoreReviewSourceControlFile(responseMetaInfo.ReviewId, fileInfo, true);
                            }
                        }
                    },
                        CancellationToken.None,
                        TaskCreationOptions.None,
                        mSourceControlTasksScheduler);
            }
            DebugLogger.LogEnd("ReviewPersistence", "SaveResponseMetaInfo");

            return result;
        }

        /// <summary>
        /// The members from here to GetReviewResponsesDataForReport forward straight to the Mongo
        /// controller, with no logging and no mirroring.
        /// </summary>
        public OperationResult GetAssignedToUserReviews(string userId)
        {
            return mSourceController.GetAssignedToUserReviews(userId);
        }
        public OperationResult GetReviewingItemLastApprovedNReviewdRevision(int reviewingItemId)
        {
            return mSourceController.GetReviewingItemLastApprovedNReviewdRevision(reviewingItemId);
        }
        public bool CheckIfReviewMetaInfoExists(int reviewId)
        {
            return mSourceController.CheckIfReviewMetaInfoExists(reviewId);
        }

        public ReviewAuditReportApprovalAndReviewalMetaData GetReviewDataForReport(int reviewId)
        {
            return mSourceController.GetReviewDataForReport(reviewId);
        }

        public int GetSourceReviewWiCount(int reviewId)
        {
            return mSourceController.GetSourceReviewWiCount(reviewId);
        }

        public List<ReviewResponseMetaInfo> GetReviewApprovalSignatureForReport(int reviewId)
        {
            return mSourceController.GetReviewApprovalSignatureForReportFromMongo(reviewId);
        }

        public List<ReviewReportResponsesMetaData> GetReviewResponsesDataForReport(int reviewId, bool isApprover)
        {
            return mSourceController.GetReviewResponsesDataForReport(reviewId, isApprover);
        }

        /// <summary>
        /// Sets one named property on the stored review; SaveResponseMetaInfo uses it for
        /// LastModifiedBy and LastModifiedDate.
        /// </summary>
        public OperationResult UpdateReviewProperties(int reviewId, string propertyName, object value)
        {
            DebugLogger.LogStart("ReviewPersistence", "UpdateReviewProperties");
            OperationResult result = mSourceController.UpdateReviewProperties(reviewId, propertyName, value);
            DebugLogger.LogEnd("ReviewPersistence", "UpdateReviewProperties");
            return result;
        }

        public int GetNewResponseId()
        {
            DebugLogger.LogStart("ReviewPersistence", "GetNewResponseId");
            var newId = mSourceController.GetNewResponseId();
            DebugLogger.LogEnd("ReviewPersistence", "GetNewResponseId");
            return newId;
        }

        /// <summary>
        /// reviewId only selects the review whose file is refreshed; the responses go to Mongo as
        /// given. The queued task discards the result of UpdateReviewMetaInfoSourceControl.
        /// </summary>
        public OperationResult AddResponseMetaInfosInBulk(int reviewId, List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            DebugLogger.LogStart("ReviewPersistence", "AddResponseMetaInfosInBulk");
           
            OperationResult result = mSourceController.AddResponseMetaInfosInBulk(responseMetaInfos);
            // Update review meta info source control file in tfs
            if (mRapidScData != null && result.OperationStatus == OperationStatusTypes.Success)
            {
                Task.Factory.StartNew(() => { UpdateReviewMetaInfoSourceControl(reviewId); },
                        CancellationToken.None,
                        TaskCreationOptions.None,
                        mSourceControlTasksScheduler);
            }
            DebugLogger.LogEnd("ReviewPersistence", "AddResponseMetaInfosInBulk");
            return result;
        }
        /// <summary>
        /// Runs synchronously on the caller's thread and is also what AddResponseMetaInfosInBulk
        /// queues. The outer test passes when meta info or responses exist, but the inner test
        /// requires meta info. So a review without meta info writes nothing and the method reports
        /// Success with a null tag, while a review with meta info but no responses is still
        /// written, unlike the other mirroring paths. Without mRapidScData the store step fails and
        /// its Failed result is returned.
        /// </summary>
        public OperationResult UpdateReviewMetaInfoSourceControl(int reviewId)
        {
            DebugLogger.LogStart("ReviewPersistence", "UpdateReviewMetaInfoSourceControl");
            var result = new OperationResult(OperationStatusTypes.Success, null);
            List<ReviewResponseMetaInfo> responses = mSourceController.GetAllReviewResponsesOfReview(reviewId);
            List<ReviewResponseMetaInfo> workItemResponseMetaInfos = mSourceController.GetAllReviewResponsesOfReview(reviewId,
                true);
            ReviewMetaInfo metaInfo = mSourceController.GetReviewMetaInfo(reviewId);
            if ((responses != null && responses.Count > 0) ||  metaInfo != null)
            {
                if (metaInfo != null)
                {
                    ReviewSourceControlFile fileInfo = new ReviewSourceControlFile()
                    {
                        ReviewMetaInfo = metaInfo,
                        ReviewResponseMetaInfos = responses,
                        WorkItemFieldsResponseMetaInfo = workItemResponseMetaInfos
                    };
                    result = StoreReviewSourceControlFile(reviewId, fileInfo, true);
                }
            }
            DebugLogger.LogEnd("ReviewPersistence", "UpdateReviewMetaInfoSourceControl");
            return result;
        }

        /// <summary>
        /// Same pattern as SaveResponseMetaInfo, except that the review id comes from the caller
        /// rather than from the responses.
        /// </summary>
        public OperationResult UpdateResponseMetaInfosInBulk(int reviewId, List<ReviewResponseMetaInfo> responseMetaInfos)
        {
            DebugLogger.LogStart("ReviewPersistence", "UpdateResponseMetaInfosInBulk");
        
            OperationResult result = mSourceController.UpdateReviewResponseMetaInfos(responseMetaInfos);
            // Update review meta info source control file in tfs
            if (mRapidScData != null && result.OperationStatus == OperationStatusTypes.Success)
            {
                Task.Factory.StartNew(() =>
                    {
                        List<ReviewResponseMetaInfo> responses = new List<ReviewResponseMetaInfo>();
                        responses = mSourceController.GetAllReviewResponsesOfReview(reviewId);
                        List<ReviewResponseMetaInfo> workItemResponseMetaInfos = mSourceController.GetAllReviewResponsesOfReview(reviewId,
                            true);
                        if (responses != null && responses.Count > 0)
                        {
                            ReviewMetaInfo metaInfo = mSourceController.GetReviewMetaInfo(reviewId);
                            if (metaInfo != null)
                            {
                                ReviewSourceControlFile fileInfo = new ReviewSourceControlFile()
                                {
                                    ReviewMetaInfo = metaInfo,
                                    ReviewResponseMetaInfos = responses,
                                    WorkItemFieldsResponseMetaInfo = workItemResponseMetaInfos
                                };
                                StoreReviewSourceControlFile(reviewId, fileInfo, true);
                            }
                        }
                    },
                        CancellationToken.None,
                        TaskCreationOptions.None,
                        mSourceControlTasksScheduler);
            }
            DebugLogger.LogEnd("ReviewPersistence", "UpdateResponseMetaInfosInBulk");
            return result;
        }
        public OperationResult UpdateReviewResponseMetaInfo(ReviewResponseMetaInfo responseMetaInfo, bool isWorkItemFieldsResponseMetaInfo)
        {
            DebugLogger.LogStart("ReviewPersistence", "UpdateReviewResponseMetaInfo");

            OperationResult result = mSourceController.UpdateReviewResponseMetaInfo(responseMetaInfo, isWorkItemFieldsResponseMetaInfo);

            // Update review meta info source control file in tfs
            if (responseMetaInfo != null && mRapidScData != null && result.OperationStatus == OperationStatusTypes.Success)
                
            {

                Task.Factory.StartNew(() =>
                    {
                        List<ReviewResponseMetaInfo> responses = mSourceController.GetAllReviewResponsesOfReview(responseMetaInfo.ReviewId);
                        List<ReviewResponseMetaInfo> workItemResponseMetaInfos = mSourceController.GetAllReviewResponsesOfReview(responseMetaInfo.ReviewId,
                            true);
                        if (responses != null && responses.Count > 0)
                        {
                            ReviewMetaInfo metaInfo = mSourceController.GetReviewMetaInfo(responseMetaInfo.ReviewId);
                            if (metaInfo != null)
                            {
                                ReviewSourceControlFile fileInfo = new ReviewSourceControlFile()
                                {
                                    ReviewMetaInfo = metaInfo,
                                    ReviewResponseMetaInfos = responses,
                                    WorkItemFieldsResponseMetaInfo = workItemResponseMetaInfos
                                };
                                StoreReviewSourceControlFile(responseMetaInfo.ReviewId, fileInfo, true);
                            }
                        }

                    },
                        CancellationToken.None,
                        TaskCreationOptions.None,
                        mSourceControlTasksScheduler);
            }
            DebugLogger.LogEnd("ReviewPersistence", "UpdateReviewResponseMetaInfo");

            return result;
        }
        public List<int> GetAllReviewsFromMongo(Guid projectId, DateTime fromDate, DateTime toDate)
        {
            return mSourceController.GetAllReviewsFromMongo(projectId, fromDate, toDate);
        }
        public Dictionary<int, int> GetCurrentUserAllItemsRespondedReviews(List<int> reviewIds, string userId)
        {
            return mSourceController.GetCurrentUserAllItemsRespondedReviews(reviewIds, userId);
        }
        public OperationResult GetAllResponsesPageDataFromMongo(ResponseMetaInfoFilterParam responseParam)
        {
            return mSourceController.GetAllResponsesPageDataFromMongo(responseParam);
        }
        public List<string> GetResponseCustomStatesOfReviewFromMongo(int reviewId)
        {
            return mSourceController.GetResponseCustomStatesOfReviewFromMongo(reviewId);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Names the file from the review id plus the review-management extension, so review 42
        /// becomes 42 followed by that extension inside the review folder. An empty GITRepoName
        /// selects the TFVC client, otherwise Git is used. Any exception, including one from the
        /// source-control client, is logged and returned as a Failed result carrying the exception,
        /// so callers get a result instead of a throw.
        /// </summary>
        private OperationResult StoreReviewSourceControlFile(int reviewId, ReviewSourceControlFile reviewScFile,
            bool isUpdate = false)
        {
            DebugLogger.LogStart("ReviewPersistence", string.Format("StoreReviewSourceControlFile(Update={0})", isUpdate));
            
            OperationResult operationResult = null;
            try
            {
                string fileName = string.Format("{0}{1}", reviewId, CommonUtility.CONST_REVIEW_MANAGEMENT_FILE_EXTENSION);
                string targetServerPath = GetSourceControlServerPath() + "/" + fileName;
                IRapidSourceControl sourceControl = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);
                string filestring;
                // Compared with true because the property is a nullable bool.
                if (IsEncryptionEnabled == true)
                {
                    filestring = GetEncryptedSourceControlFile(reviewScFile);
                }
                else
                {
                    filestring = CommonUtility.Serialize<ReviewSourceControlFile>(reviewScFile);
                }

                // The stream is disposed when this block ends, so mRapidScData.Content refers to a
                // usable stream only during the AddFile or UpdateFile call.
                using (MemoryStream fileStream = new MemoryStream())
                {
                    StreamWriter sw = new StreamWriter(fileStream);
                    sw.Write(filestring);
                    // Flush pushes the buffered text into the stream, and the position is reset to
                    // 0; without that the client would read from the end and get no content.
                    sw.Flush();
                    fileStream.Position = 0;
                    // These writes change the shared instance field, so the path and stream of the
                    // last stored file remain on mRapidScData afterwards.
                    mRapidScData.ServerPath = targetServerPath;
                    mRapidScData.Content = fileStream;

                    // SaveReviewMetaInfo passes Mongo's isUpdate flag here, while the other
                    // callers always pass true.
                    if (isUpdate)
                    {
                        operationResult = sourceControl.UpdateFile(mRapidScData);
                    }
                    else
                    {
                        operationResult = sourceControl.AddFile(mRapidScData);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("ReviewPersistence", string.Format("StoreReviewSourceControlFile(Update={0})", isUpdate));
            return operationResult;
        }

        /// <summary>
        /// Reads a review file back from the same path StoreReviewSourceControlFile writes to. The
        /// content is first parsed as plain serialized text. If that throws or yields no
        /// ReviewMetaInfo, it is treated as encrypted and decrypted instead, so plain and encrypted
        /// files both load whatever the current setting is. Returns null when the result is not a
        /// stream, the read fails, or decryption fails.
        /// </summary>
        private ReviewSourceControlFile GetReviewSourceControlFile(int reviewId)
        {
            DebugLogger.LogStart("ReviewPersistence", "GetReviewSourceControlFile");
            ReviewSourceControlFile reviewSourceControlFile = null;

            try
            {
                string fileName = string.Format("{0}{1}", reviewId, CommonUtility.CONST_REVIEW_MANAGEMENT_FILE_EXTENSION);
                string targetServerPath = GetSourceControlServerPath() + "/" + fileName;
                IRapidSourceControl sourceControl = RapidSourceControlFactory.GetInstance(string.IsNullOrEmpty(mRapidScData.GITRepoName) ? RapidSourceControlTypes.Tfvc : RapidSourceControlTypes.Git);
                mRapidScData.ServerPath = targetServerPath;
                OperationResult fileOpRes = sourceControl.GetFile(mRapidScData);
                if (fileOpRes.OperationStatus == OperationStatusTypes.Success && fileOpRes.Tag is Stream)
                {
                    using (StreamReader reader = new StreamReader(fileOpRes.Tag as Stream))
                    {
                        string fileString = reader.ReadToEnd();
                        try
                        {
                            reviewSourceControlFile = CommonUtility.Deserialize<ReviewSourceControlFile>(fileString);
                            if (reviewSourceControlFile.ReviewMetaInfo == null)
                            {
                                reviewSourceControlFile = DecryptSourceControlFile(fileString);
                            }
                        }
                        catch
                        {
                            reviewSourceControlFile = DecryptSourceControlFile(fileString);
                        }
                    }
                    return reviewSourceControlFile;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewPersistence", "GetReviewSourceControlFile");

            return reviewSourceControlFile;
        }
        /// <summary>
        /// Serializes with Json.NET, inserts a space after each comma directly followed by a double
        /// quote (inside string values too), then encrypts. The encryption arguments must match
        /// those in DecryptSourceControlFile or stored files cannot be read back. Errors are
        /// logged, not thrown.
        /// </summary>
        private string GetEncryptedSourceControlFile(ReviewSourceControlFile reviewSourceControlFile)
        {
            DebugLogger.LogStart("ReviewPersistence", "GetEncryptedSourceControlFile");
            string fileContent = "";
            try
            {
                fileContent = Newtonsoft.Json.JsonConvert.SerializeObject(reviewSourceControlFile);
                fileContent = fileContent.Replace(",\"", ", \"");
                fileContent = CommonUtility.EncryptString(fileContent, "<PASSPHRASE>", "<SALT>", "MD5", 3, "<INIT_VECTOR_16>", 256);
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc);
            }
            DebugLogger.LogDebug(fileContent);
            DebugLogger.LogEnd("ReviewPersistence", "GetEncryptedSourceControlFile");
            return fileContent;
        }
        /// <summary>
        /// Reverses GetEncryptedSourceControlFile: HTML-decodes the text, decrypts it with the same
        /// arguments, HTML-decodes the result again and parses it as JSON. Any failure is logged
        /// and gives null, which GetReviewSourceControlFile then returns.
        /// </summary>
        private ReviewSourceControlFile DecryptSourceControlFile(string encryptedFile)
        {
            DebugLogger.LogStart("ReviewPersistence", "DecryptSourceControlFile");
            ReviewSourceControlFile reviewSourceControlFile = null;
            try
            {
                encryptedFile = System.Net.WebUtility.HtmlDecode(encryptedFile);
                encryptedFile = CommonUtility.DecryptString(encryptedFile, "<PASSPHRASE>", "<SALT>", "MD5", 3, "<INIT_VECTOR_16>", 256);
                encryptedFile = System.Net.WebUtility.HtmlDecode(encryptedFile);
                reviewSourceControlFile = Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewSourceControlFile>(encryptedFile);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewPersistence", "DecryptSourceControlFile");
            return reviewSourceControlFile;
        }

        /// <summary>
        /// TFVC paths are rooted at mRootDir, while Git paths are relative to the repository. With
        /// root "$/Proj" and app folder "App", TFVC gives "$/Proj/App/ReviewManagement" and Git
        /// gives "App/ReviewManagement". Throws if mRapidScData is null.
        /// </summary>
        private string GetSourceControlServerPath()
        {
            if(string.IsNullOrEmpty(mRapidScData.GITRepoName))
               return this.mRootDir + "/" + mAppFolderName + "/" + ReviewManagement_WORKING_FOLDER_NAME;
            return mAppFolderName + "/" + ReviewManagement_WORKING_FOLDER_NAME;

        }

        /// <summary>
        /// Public pass-through to the Mongo controller, like the queries above.
        /// </summary>
        public OperationResult GetReviewIdsFromMongo(List<WorkItemWithStartToEndRev> workItemWithStartToEndRevs,
            string projectId)
        {
            return mSourceController.GetReviewIdsFromMongo(workItemWithStartToEndRevs, projectId);
        }

        #endregion
    }
}
