/*
 * Builds review smart reports and audit reports, and reads review-management settings. An audit
 * report starts in GenerateAuditReportDatasource and goes through PopulateAuditDataHierarchy,
 * which loads the review and its items. It tags each item's server element with a dictionary built
 * by GetReviewItemMetaInfoForAuditReportOriginal, and SmartReportUtility then renders the HTML. A
 * smart report loads elements at the given revisions while approval signatures are fetched on a
 * separate task, and renders the HTML. Unless only HTML is asked for, it then downloads images
 * into a temporary folder and turns the chunked HTML into document bytes. The settings readers
 * take ReviewManagementSettings from the collection matching the server's collectionId when
 * collection configuration state is set, and otherwise from the root user settings of
 * SettingsHelper.iG4TFSSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.ServiceModel.Web;
using System.Web;
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using DebugLogger = torneTo.Web.Common.DebugLogger;

namespace torneTo.BAL
{
    /// <summary>
    /// Review business access layer.
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// Method to generate the audit report datasource of review
        /// </summary>
        /// <param name="workItemInfos">List of smart report param information</param>
        /// <returns>Audit report datasource</returns>
        public string GenerateAuditReportDatasource(SmartReportParamCollection workItemInfos)
        {
            // Builds the audit data and reads back the two entries by the keys
            // PopulateAuditDataHierarchy stores them under. The as casts give null if a value has
            // another type, so the stored lists must stay List<IServerElement> and
            // List<SmartReportParam>. That call also extends workItemInfos.AllWorkItemIDs.
            var auditReportHierarchyData = PopulateAuditDataHierarchy(workItemInfos);
            var serverElements = auditReportHierarchyData["ServerElements"] as List<IServerElement>;
            var auditSmartReportParam = auditReportHierarchyData["SmartReportParam"] as List<SmartReportParam>;
            var helper = new SmartReportUtility(mPersistenceServer);
            SmartReportDataSource smartReportDataSource = null;
            // Only a non-empty element list gets a datasource. Otherwise null is passed on to
            // GetSmartReportHtmlFormat, which still runs in both cases.
            if (serverElements != null && serverElements.Count > 0)
            {
                smartReportDataSource = helper.GenerateSmartReportDatasource(serverElements, auditSmartReportParam, workItemInfos.DefaultWorkItemURL, workItemInfos.ReportFilePath, true, null, 0.0f, null,
                    FileType.ReviewManagement, true, true);
            }
            // Audit output is always rendered as FileType.Html, even though the datasource above
            // was built with FileType.ReviewManagement.
            return helper.GetSmartReportHtmlFormat(smartReportDataSource, module: FileType.Html, reportPath: workItemInfos.ReportFilePath, cssPath: workItemInfos.CssFilePath);
        }

        /// <summary>
        /// Method to generate review smart report
        /// </summary>
        /// <param name="workItemInfos">Smart report parameters</param>
        /// <param name="onlyBodyHtml">Specify if the html returned should contain only body markup</param>
        /// <param name="tzoffset">Offset of the timezone from UTC</param>
        /// <returns>Review smart report</returns>
        public ExportFileResult GenerateSmartReport(SmartReportParamCollection workItemInfos, bool onlyBodyHtml = false, float tzoffset = 0.0f)
        {
            ExportFilePathResult exportFilePath = new ExportFilePathResult();
            DebugLogger.LogStart("ReviewRepository", "GenerateSmartReport");
            SmartReportUtility helper = new SmartReportUtility(mPersistenceServer);

            Stopwatch myStopWatch = new Stopwatch();
            myStopWatch.Start();

            // The value -1 stands for no valid review. The signature task starts only when
            // ReviewId parses to an integer above zero: "42" starts it, while "0", "-3" or "abc"
            // leave responseSignatureTask null, and the report is built without signatures.
            int reviewId = -1;
            ReviewReportApprovalSignature responseSignature = null;
            Task<ReviewReportApprovalSignature> responseSignatureTask = null;
            if (workItemInfos != null && !string.IsNullOrEmpty(workItemInfos.ReviewId) && int.TryParse(workItemInfos.ReviewId, out reviewId) && reviewId > 0)
            {
                // Fetch approval signatures async.
                // It should be thread-safe to run async and we are waiting for the task to complete before returning
                responseSignatureTask = new Task<ReviewReportApprovalSignature>(() => { responseSignature = GetReviewApprovalSignatureForReport(workItemInfos).Result; return responseSignature; });
                responseSignatureTask.Start();
            }

            // Loads the work items for the given IDs and revisions. Result blocks this thread
            // until the batch is back, and the signature task keeps running meanwhile.
            var serverElements = mPersistenceServer.ServerElements.GetItemsInBatchAsync(workItemInfos.AllWorkItemIDs.ToArray(), workItemInfos.AllWorkItemRevisions.ToArray(), true, true, true).Result;

            myStopWatch.Stop();
            // Elapsed.Minutes, Seconds and Milliseconds are the components of the time span, not
            // totals: 75,250 ms is logged as "1min:15sec:250mil". The same holds for every later
            // timing log here.
            Utility.Log(LogLevel.Debug, string.Format("Time taken From GetItemsInBatchAsync and links is: {0}min:{1}sec:{2}mil", myStopWatch.Elapsed.Minutes, myStopWatch.Elapsed.Seconds, myStopWatch.Elapsed.Milliseconds));

            SmartReportDataSource smartReportDataSource = null;
            string smartReportHtml = null;

            // The datasource is built from the revision-pinned elements and the caller's tzoffset.
            // When it comes back null, no HTML is rendered and smartReportHtml stays null for the
            // steps below.
            smartReportDataSource = helper.GenerateSmartReportDatasourceOnRevisionId(serverElements, workItemInfos, true, tzoffset);
            if (smartReportDataSource != null)
            {
                if (responseSignatureTask != null)
                {
                    // Wait for approval signatures to be fetched
                    responseSignatureTask.Wait();
                    // Result is read after Wait, so responseSignature holds the fetched value. A
                    // failure in the fetch surfaces here as an AggregateException thrown by Wait.
                    responseSignature = responseSignatureTask.Result;
                }
                myStopWatch.Restart();
                // addSignature comes from workItemInfos.AddSignature through Convert.ToBoolean.
                // responseSignature is still null when no signature task was started.
                smartReportHtml = helper.GetSmartReportHtmlFormat(smartReportDataSource, module: FileType.ReviewManagement, reportPath: workItemInfos.ReportFilePath,
                    cssPath: workItemInfos.CssFilePath, onlyBodyHtml: onlyBodyHtml, responseSignature: responseSignature, addSignature: Convert.ToBoolean(workItemInfos.AddSignature),
                    serverElements: serverElements);

                myStopWatch.Stop();
                Utility.Log(LogLevel.Debug, string.Format("Time taken From smartReportHtml is: {0}min:{1}sec:{2}mil", myStopWatch.Elapsed.Minutes, myStopWatch.Elapsed.Seconds, myStopWatch.Elapsed.Milliseconds));
            }

            // With GetHtml set the method stops here. No images are downloaded, no document is
            // made, and FileBytes and FilesPath stay unset.
            if (workItemInfos.GetHtml)
            {
                return new ExportFileResult() { Success = true, Html = smartReportHtml };
            }

            // Download the images to local disk
            ImageHandler imageHandler = new ImageHandler(mPersistenceServer);
            myStopWatch.Restart();
            // A fresh GUID names the temporary image folder for this call. The same name is handed
            // to RemoveTempImages once the document has been built from the chunked HTML.
            string tempfolderPath = Guid.NewGuid().ToString();
            string chunkedfileContent = imageHandler.EditWorkItemImageHtml(smartReportHtml, false, true, tempfolderPath, false, "");
            myStopWatch.Stop();
            Utility.Log(LogLevel.Debug, string.Format("Time taken From download images is: {0}min:{1}sec:{2}mil", myStopWatch.Elapsed.Minutes, myStopWatch.Elapsed.Seconds, myStopWatch.Elapsed.Milliseconds));

            myStopWatch.Restart();
            // exportFilePath is handed in here, and the same instance is returned as FilesPath in
            // the result.
            byte[] finalDocument = BalCommonUtility.GenerateDocumentFromChunksHtml(chunkedfileContent, exportFilePath, mPersistenceServer);
            myStopWatch.Stop();
            Utility.Log(LogLevel.Debug, string.Format("Time taken From GenerateDocumentFromChunksHtml is: {0}min:{1}sec:{2}mil", myStopWatch.Elapsed.Minutes, myStopWatch.Elapsed.Seconds, myStopWatch.Elapsed.Milliseconds));

            // Removal comes only after document generation, so the downloaded images stay on disk
            // for the whole time GenerateDocumentFromChunksHtml runs.
            imageHandler.RemoveTempImages(tempfolderPath);

            // The result carries both the document bytes and the HTML they were made from.
            ExportFileResult smartReport = new ExportFileResult
            {
                FileBytes = finalDocument,
                Success = true,
                FilesPath = exportFilePath,
                Html = smartReportHtml
            };

            DebugLogger.LogEnd("ReviewRepository", "GenerateSmartReport()");
            return smartReport;
        }
        /// <summary>
        /// Method to get the review setting
        /// </summary>
        /// <param name="key">key of the setting</param>
        /// <returns>Setting value for the key</returns>
        private string GetReviewEmailConfigurableSettings(string key)
        {
            // Starts from a new empty settings object that either branch below replaces. In
            // collection mode it is replaced only if a collection with the server's collectionId
            // exists; otherwise it is replaced by the root user settings.
            ReviewManagementSettings reviewManagementSettings = new ReviewManagementSettings();
            bool hasConfigurationStatus = CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection);
            RootSettings settings = SettingsHelper.iG4TFSSettings;

            if (settings != null)
            {
                if (hasConfigurationStatus)
                {
                    string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                    _ = mPersistenceServer.ServerSettings.Settings["collectionName"];
                    // Collection IDs are compared with StringComparison.CurrentCulture, which is
                    // culture-sensitive and case-sensitive. Find returns the first match or null.
                    CollectionSettings collectionSettings = settings.CollectionSettings.Find(delegate (CollectionSettings cs) { return string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0; });
                    CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);
                    if (collectionSettings != null)
                        reviewManagementSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                }
                else
                {
                    reviewManagementSettings = settings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                }
                // Looks only in EmailConfigurable and returns the value of the first field whose
                // name equals key under the current culture. If no field matches, the list is
                // missing or the settings root is null, the result is null.
                if (reviewManagementSettings.EmailConfigurable != null && reviewManagementSettings.EmailConfigurable.ConfigField != null)
                {

                    foreach (ConfigField field in reviewManagementSettings.EmailConfigurable.ConfigField)
                    {
                        if (string.Compare(field.Name, key, StringComparison.CurrentCulture) == 0)
                        {
                            return field.Value;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Method to get the review setting
        /// </summary>
        /// <param name="key">key of the setting</param>
        /// <returns>Setting value for the field name</returns>
        public string GetReviewUserSettings(string key, SettingsType constant)
        {
            // A null, empty or whitespace key gives string.Empty. No match, a SettingsType not
            // handled below, or a caught exception gives null, so callers can tell the two apart.
            DebugLogger.LogDebug("ReviewRepository.GetReviewUserSettings::Start");

            try
            {
                if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
                {
                    return string.Empty;
                }

                RootSettings settings = SettingsHelper.iG4TFSSettings;

                if (settings != null)
                {
                    ReviewManagementSettings reviewManagementSettings = null;
                    // Uses the same source selection as the email lookup. If no collection matches
                    // the server's collectionId, reviewManagementSettings stays null and the
                    // method ends with null.
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection))
                    {
                        string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        CollectionSettings collectionSettings = settings.CollectionSettings.Find(delegate (CollectionSettings cs) { return string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0; });
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);
                        if (collectionSettings != null)
                            reviewManagementSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    }
                    else
                    {
                        reviewManagementSettings = settings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    }


                    if (reviewManagementSettings != null)
                    {

                        List<Feature> featureList = new List<Feature>();
                        // GetFeatureList sets the search order, and the first feature holding a
                        // match wins. A name present in two features returns the value from the
                        // earlier one.
                        featureList = reviewManagementSettings.GetFeatureList();

                        Feature auditReportExtension = reviewManagementSettings.AuditReportExtension;
                        if (constant == SettingsType.ConfigField)
                        {

                            if (featureList != null && featureList.Count > 0)
                            {
                                foreach (Feature feature in featureList)
                                {
                                    if (feature != null && feature.ConfigField != null)
                                    {
                                        // Names are compared with ==, which is ordinal and
                                        // case-sensitive, unlike the current-culture comparison
                                        // used for collection IDs.
                                        ConfigField configField = feature.ConfigField.Find(delegate (ConfigField cf) { return cf.Name == key; });

                                        if (configField != null)
                                        {
                                            DebugLogger.LogDebug("ReviewRepository.GetReviewUserSettings::End");
                                            return configField.Value;
                                        }
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.CompareLinksConfigurations)
                        {
                            if (featureList != null && featureList.Count > 0)
                            {
                                foreach (Feature feature in featureList)
                                {
                                    if (feature != null && feature.RelationLinkType != null)
                                    {
                                        // Walks the features the same way as for config fields,
                                        // but matches key against each feature's RelationLinkType
                                        // entries.
                                        RelationLinkType relationLinkType = feature.RelationLinkType.Find(delegate (RelationLinkType rel) { return rel.Name == key; });

                                        if (relationLinkType != null)
                                        {
                                            DebugLogger.LogDebug("ReviewRepository.GetReviewUserSettings::End");
                                            return relationLinkType.Value;
                                        }
                                    }
                                }
                            }
                        }
                        else if (constant == SettingsType.PermissionsSettings)
                        {

                            // Key plays no part in this lookup: as long as it is not blank, the
                            // value of the first ConfigField of AuditReportExtension is returned.
                            if (auditReportExtension != null && auditReportExtension.ConfigField.Count > 0)
                            {
                                DebugLogger.LogDebug("ReviewRepository.GetReviewUserSettings::End");
                                return auditReportExtension.ConfigField[0].Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and the method falls through to return
                // null.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("ReviewRepository.GetReviewUserSettings::End");
            return null;
        }

        public UsersDefaultRoleCollection GetReviewUsersRoleCollectionFromFile()
        {
            // Reads default user roles from IG4TFSUsersDefaultRole.txt in
            // CommonUtility.WorkspaceFolder, after InitializeUsersDefaultRoleFile has run.
            DebugLogger.LogStart("GetReviewUserSettings", "GetReviewUsersRoleCollectionFromFile");
            UsersDefaultRoleCollection oReviewUsersDefaultRoleCollection = new UsersDefaultRoleCollection();
            List<UsersDefaultRole> oReviewUsersDefaultRoleList = new List<UsersDefaultRole>();
            try
            {
                CommonUtility.InitializeUsersDefaultRoleFile();
                var lines = File.ReadAllLines(string.Format("{0}\\{1}", CommonUtility.WorkspaceFolder, @"IG4TFSUsersDefaultRole.txt"));
                foreach (var line in lines)
                {
                    // A split limit of 2 cuts only at the first colon. "user1:Reviewer" gives User
                    // "user1" and Role "Reviewer"; "a:b:c" gives User "a" and Role "b:c". A line
                    // without a colon yields one part and is skipped. Parts are not trimmed, and
                    // repeated users are kept as separate entries.
                    string[] keyValue = line.Split(new[] { ':' }, 2);
                    if (keyValue.Length == 2)
                    {
                        UsersDefaultRole oReviewUsersDefaultRole = new UsersDefaultRole
                        {
                            User = keyValue[0],
                            Role = keyValue[1]
                        };
                        oReviewUsersDefaultRoleList.Add(oReviewUsersDefaultRole);
                    }
                }
                // The list is attached only after the whole file has been read. If anything
                // throws, the exception is logged and the collection is returned without this
                // assignment.
                oReviewUsersDefaultRoleCollection.UsersDefaultRole = oReviewUsersDefaultRoleList;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogEnd("GetReviewUserSettings", "GetReviewUsersRoleCollectionFromFile");
            return oReviewUsersDefaultRoleCollection;

        }
        /// <summary>
        /// Method to get the review posting emails
        /// </summary>
        /// <param name="key">key of the setting</param>
        /// <returns>Setting value for the key</returns>
        private string[] GetReviewUserEmails(string key)
        {
            // Key only has to be non-blank and does not choose the result. The result is the names
            // of all ConfigField entries under PostStateRule.
            DebugLogger.LogDebug("ReviewRepository.GetReviewUserEmails::Start");

            try
            {
                if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
                {
                    return null;
                }

                RootSettings settings = SettingsHelper.iG4TFSSettings;

                if (settings != null)
                {
                    ReviewManagementSettings reviewManagementSettings = null;
                    bool hasConfigurationStatus = CommonUtility.HasConfigurationState(ConfigurationStateFields.Collection);
                    if (hasConfigurationStatus)
                    {
                        string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                        CollectionSettings collectionSettings = settings.CollectionSettings.Find(delegate (CollectionSettings cs) { return string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0; });
                        CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSettings);
                        if (collectionSettings != null)
                            reviewManagementSettings = collectionSettings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    }
                    else
                    {
                        reviewManagementSettings = settings.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                    }

                    if (reviewManagementSettings != null)
                    {
                        // Names are returned only in collection mode. With root user settings, or
                        // with no PostStateRule field list, the result is null; an empty field
                        // list gives an empty array.
                        if (hasConfigurationStatus && reviewManagementSettings.PostStateRule != null && reviewManagementSettings.PostStateRule.ConfigField != null)
                        {
                            return reviewManagementSettings.PostStateRule.ConfigField.Select(x => x.Name).ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }

            DebugLogger.LogDebug("ReviewRepository.GetReviewUserEmails::End");
            return null;
        }

        /// <summary>
        /// Method to fetch the data for Audit report
        /// </summary>
        /// <param name="workItemInfos">Smart report parameter list</param>
        /// <returns></returns>
        public Dictionary<string, object> PopulateAuditDataHierarchy(SmartReportParamCollection workItemInfos)
        {
            // The first entry of AllWorkItemIDs is taken as the review whose details are loaded,
            // so the list must not be empty. Result blocks until the details arrive.
            ReviewMetaInfo reviewMetaInfo = GetReviewDetailsForAuditReport(workItemInfos.AllWorkItemIDs[0], string.Empty).Result;
            var storageDictionary = new Dictionary<string, object>();

            // Appends the review's item IDs to the caller's AllWorkItemIDs, so the single Get call
            // below loads the review and all its items together.
            foreach (var oReviewItemInfo in reviewMetaInfo.Items)
            {
                workItemInfos.AllWorkItemIDs.Add(oReviewItemInfo.ItemId);
            }

            var serverElements = mPersistenceServer.ServerElements.Get(workItemInfos.AllWorkItemIDs.ToArray(), false, true, true, null, true, true).Cast<IServerElement>().Select(item => item).ToList();
            var smartReportParam = new SmartReportParam();
            var collSmartReportParam = new List<SmartReportParam>();
            var linkSmartReportParam = new List<SmartReportParam>();

            // Now populate the sections with review plan info and populate the tag with total number of approved, rejected and not responded as per review plan.
            smartReportParam.WorkItemId = workItemInfos.AllWorkItemIDs[0];
            // The review's own element is found by that first ID, and its tag holds
            // ApproveAsPackage in string form.
            var reviewPlanSE = serverElements.Find(item => item.Id == workItemInfos.AllWorkItemIDs[0]);
            reviewPlanSE.Tag = new Dictionary<string, object>
            {
                { "ig.review.management.ar.cp.approval.as.package", reviewMetaInfo.ApproveAsPackage.ToString() }
            };

            // These running totals are shared by reference with
            // GetReviewItemMetaInfoForAuditReportOriginal across all items. notReviewedCount
            // instead starts at zero for each item.
            int totalNotRespondedCount = 0;
            int totalApprovedCount = 0;
            int totalRejectedCount = 0;
            var allResponseWorkItemsRespondByReviewers = GetAllResponseWorkItemsRespondByReviewers(reviewMetaInfo);

            // Items without response info get no link entry and no tag.
            foreach (var oReviewItemInfo in reviewMetaInfo.Items)
            {
                if (oReviewItemInfo != null && oReviewItemInfo.ResponseMetaInfos != null)
                {
                    SmartReportParam innerSmartParam = new SmartReportParam();
                    innerSmartParam.WorkItemId = oReviewItemInfo.ItemId;
                    linkSmartReportParam.Add(innerSmartParam);
                    // This append happens after the fetch above, so it changes only the caller's
                    // list and not the elements already loaded.
                    workItemInfos.AllWorkItemIDs.Add(oReviewItemInfo.ItemId);

                    int notReviewedCount = 0;
                    var serverElement = serverElements.Find(item => item.Id == oReviewItemInfo.ItemId);
                    // The item element's tag is replaced by the dictionary built from its
                    // responses, which is null when no response produced one.
                    serverElement.Tag = GetReviewItemMetaInfoForAuditReportOriginal(reviewMetaInfo, oReviewItemInfo, allResponseWorkItemsRespondByReviewers,
                        ref notReviewedCount, ref totalApprovedCount, ref totalRejectedCount, ref totalNotRespondedCount);
                }
            }
            // The result holds a single SmartReportParam for the review, whose Links list the
            // items that had response info.
            smartReportParam.Links = linkSmartReportParam;
            collSmartReportParam.Add(smartReportParam);
            // GenerateAuditReportDatasource reads the result back by these two keys.
            storageDictionary.Add("ServerElements", serverElements);
            storageDictionary.Add("SmartReportParam", collSmartReportParam);
            return storageDictionary;
        }

        /// <summary>
        /// Method to get the meta info of review item.
        /// </summary>
        /// <param name="reviewInfo">Review meta info</param>
        /// <param name="reviewItemInfo">Meta info for review item for whose ID meta info has to fetched</param>
        /// <returns></returns>
        private Dictionary<string, object> GetReviewItemMetaInfoForAuditReportOriginal(ReviewMetaInfo reviewInfo, ReviewItemInfo reviewItemInfo,
            List<IServerElement> lstResponseWorkItems, ref int notRatedCount, ref int totalApprovedCount, ref int totalRejectedCount, ref int totalNotRespondedCount)
        {
            // approverPresent decides which dictionary is returned. numApproved and numRejected
            // count this item only, while the ref totals accumulate across items.
            bool approverPresent = false;
            int numApproved = 0;
            int numRejected = 0;
            Dictionary<string, object> reviewItemMetaInfoHierarchy = null;
            // Keyed by responder display name. Dictionary.Add throws ArgumentException if two
            // recorded responses share a name, or if two unnamed non-responders both fall back to
            // "Static".
            Dictionary<string, Dictionary<string, List<string>>> responseDataCollection = new Dictionary<string, Dictionary<string, List<string>>>();

            foreach (ReviewResponseMetaInfo responseMetaInfo in reviewItemInfo.ResponseMetaInfos)
            {
                // Responses from stakeholders are skipped entirely and affect no count or entry.
                if (reviewInfo.StakeHolders == null || !reviewInfo.StakeHolders.Exists(user => user.Id == responseMetaInfo.ResponderId))
                {
                    if (responseMetaInfo.Responded)
                    {
                        IServerElement serverElement = lstResponseWorkItems.Find(item => item.Id == responseMetaInfo.ResponseId);
                        // Defaults to DateTime.MaxValue in invariant format. That default is kept
                        // when the response element has no system-info field, or when its JSON
                        // yields no response data.
                        string respondedTime = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);

                        if ((serverElement.Properties.Contains(CONST_SYSTEM_INFO_FIELD)) &&
                            (serverElement.Properties[CONST_SYSTEM_INFO_FIELD] != null) &&
                            (serverElement.Properties[CONST_SYSTEM_INFO_FIELD].Value != null))
                        {
                            string systemInfoJson = serverElement.Properties[CONST_SYSTEM_INFO_FIELD].Value.ToString();
                            ReviewResponseData responseData = GetResponseDataFromJson(systemInfoJson);
                            if (responseData != null)
                            {
                                respondedTime = responseData.ResponseTime;
                            }
                        }

                        string comments = string.Empty;
                        if ((serverElement.Properties.Contains("System.Description")) &&
                            (serverElement.Properties["System.Description"] != null) &&
                            (serverElement.Properties["System.Description"].Value != null))
                        {
                            // The description is read as the reviewer's comment; a present field
                            // with a null value leaves the comment empty.
                            comments = (serverElement.Properties["System.Description"]).Value.ToString();
                        }
                        // Only approvers' ratings are counted. An approver rated neither Approved
                        // nor Rejected still sets approverPresent but adds no entry.
                        if (reviewInfo.Approvers != null && reviewInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId))
                        {
                            approverPresent = true;
                            if (responseMetaInfo.ResponderRating == ResponseState.Approved)
                            {
                                numApproved++;
                                totalApprovedCount++;

                                // Add response metadata to the Dictionary
                                var dict = new Dictionary<string, List<string>>();
                                var responseMetadataList = new List<string>();
                                responseMetadataList.Add(comments);
                                responseMetadataList.Add(respondedTime);
                                responseMetadataList.Add(responseMetaInfo.ReviewingItemResponseRev.ToString());
                                responseMetadataList.Add(responseMetaInfo.ReviewingItemResponseUpdateId.ToString());

                                dict.Add(CONST_RESP_ACCEPTED_HISTORY_VALUE, responseMetadataList);
                                // Each rated approver lowers both not-responded counters by one.
                                // Two approvals take an item's counter from 0 to -2.
                                notRatedCount--;
                                totalNotRespondedCount--;
                                responseDataCollection.Add(responseMetaInfo.ResponderInfo.DisplayName, dict);
                            }
                            else if (responseMetaInfo.ResponderRating == ResponseState.Rejected)
                            {
                                numRejected++;
                                totalRejectedCount++;

                                // Add response metadata to the Dictionary
                                var dict = new Dictionary<string, List<string>>();
                                var responseMetadataList = new List<string>();
                                responseMetadataList.Add(comments);
                                responseMetadataList.Add(respondedTime);
                                responseMetadataList.Add(responseMetaInfo.ReviewingItemResponseRev.ToString());
                                responseMetadataList.Add(responseMetaInfo.ReviewingItemResponseUpdateId.ToString());
                                dict.Add(CONST_RESP_REJECTED_HISTORY_VALUE, responseMetadataList); 
                                notRatedCount--;
                                totalNotRespondedCount--;
                                responseDataCollection.Add(responseMetaInfo.ResponderInfo.DisplayName, dict);
                            }
                        }
                        else
                        {
                            // A responding non-approver replaces the whole result with zero counts
                            // and the current notRatedCount. The block after the loop overwrites
                            // this if any approver responded.
                            reviewItemMetaInfoHierarchy = new Dictionary<string, object>
                                {
                                    { "ig.review.management.ar.cp.approved.request.count", "0" },
                                    { "ig.review.management.ar.cp.rejected.request.count", "0" },
                                    { "ig.review.management.ar.cp.noresponse.request.count", notRatedCount.ToString() },
                                };
                        }
                    }
                    else
                    {
                        // Both counters are left as they are: the custom report starts the item's
                        // count from every approver and the total from every approver of every
                        // item, so this response is already in both. The NoResponse list holds
                        // three empty strings, one fewer than a rated response.
                        // Add response metadata to the Dictionary
                        var dict = new Dictionary<string, List<string>>();
                        var responseMetadataList = new List<string>();
                        responseMetadataList.Add("");
                        responseMetadataList.Add("");
                        responseMetadataList.Add("");
                        dict.Add("NoResponse", responseMetadataList);
                        // A null or empty display name is stored under "Static".
                        if (string.IsNullOrEmpty(responseMetaInfo.ResponderInfo.DisplayName))
                            responseDataCollection.Add("Static", dict);
                        else
                            responseDataCollection.Add(responseMetaInfo.ResponderInfo.DisplayName, dict);
                    }
                }
            }
            

            // Approver(s) present
            if (approverPresent)
            {
                // Example: approver A approves, approver B rejects and C has not responded.
                // ResponseDictionary then holds A under the accepted key, B under the rejected key
                // and C under "NoResponse", and both counts are "1". Without a responding approver
                // the result is the last non-approver dictionary, or null.
                reviewItemMetaInfoHierarchy = new Dictionary<string, object>
                {
                    { "ResponseDictionary", responseDataCollection },
                    { "ig.review.management.ar.cp.approved.request.count", numApproved.ToString() },
                    { "ig.review.management.ar.cp.rejected.request.count", numRejected.ToString() }
                };
            }
            return reviewItemMetaInfoHierarchy;
        }

        /// <summary>
        /// Method to fetch the response based discussions of a review item.
        /// </summary>
        /// <param name="itemResponseMetaInfos"></param>
        /// <returns></returns>
        private async Task<Dictionary<string, DiscussionModelCollection>> GetAllResponseBasedDiscussionsOfReviewItems(List<ReviewResponseMetaInfo> itemResponseMetaInfos, List<TfsUserInfo> lstTfsUserInfo)
        {
            // Walks only responses marked Responded. Each one adds a dictionary keyed by its
            // ResponseId, which stays empty when the response has no discussions.
            DebugLogger.LogDebug("ReviewRepository.GetAllResponderBasedDiscussionsOfReviewItems::Start");
            Dictionary<int, ReviewResponseMetaInfo> responseIdInfoRecord = new Dictionary<int, ReviewResponseMetaInfo>();
            List<Dictionary<string, DiscussionModelCollection>> lstDiscussions = new List<Dictionary<string, DiscussionModelCollection>> { };
            Dictionary<string, DiscussionModelCollection> collateToFinalDiscussions = new Dictionary<string, DiscussionModelCollection> { };

            foreach (ReviewResponseMetaInfo curReviewResponseMetaInfo in itemResponseMetaInfos)
            {
                if (curReviewResponseMetaInfo.Responded)
                {
                    Dictionary<string, DiscussionModelCollection> tempDiscussionDictionary = new Dictionary<string, DiscussionModelCollection> { };
                    DiscussionModelCollection curDiscussions = curReviewResponseMetaInfo.Discussions;
                    if (curDiscussions != null)
                    {
                        string responseId = curReviewResponseMetaInfo.ResponseId.ToString();
                        for (int iDiscutionCount = 0; iDiscutionCount < curDiscussions.Count; iDiscutionCount++)
                        {
                            string accountName = curDiscussions[iDiscutionCount].AccountName;
                            if (string.IsNullOrEmpty(accountName))
                            {
                                // Without a stored account name the user is looked up by display
                                // name. If that lookup fails, the discussion is left unchanged and
                                // the loop moves on.
                                var userInfo = mPersistenceServer.GetTfsUserByDisplayName(curDiscussions[iDiscutionCount].Name);
                                if (userInfo == null)
                                {
                                    continue;
                                }
                                accountName = userInfo.AccountName;
                            }
                            string userInfoString = string.Format(CONST_USER_INFO_FORMAT_AUDIT_REPORT, accountName);
                            // The account suffix is appended to Name on the discussion object
                            // itself, so running this again over the same responses appends it a
                            // second time.
                            curDiscussions[iDiscutionCount].Name = curDiscussions[iDiscutionCount].Name + userInfoString;
                        }
                        if(tempDiscussionDictionary.ContainsKey(responseId))
                        {
                            tempDiscussionDictionary[responseId].AddRange(curDiscussions);
                        }
                        else
                        {
                            tempDiscussionDictionary.Add(responseId, curDiscussions);
                        }

                    }
                    lstDiscussions.Add(tempDiscussionDictionary);
                }
            }

            // Merges the per-response dictionaries by ResponseId. The first collection seen for an
            // ID is kept, and later ones for the same ID are added to it with AddRange: two
            // responses with ID 7 holding 2 and 3 discussions give key "7" with 5.
            foreach (Dictionary<string, DiscussionModelCollection> itemResponseDiscussions in lstDiscussions)
            {
                foreach (var discussionCollection in itemResponseDiscussions)
                {
                    if (collateToFinalDiscussions.ContainsKey(discussionCollection.Key))
                    {
                        var existingDiscussionCollectionForSameResponseId = collateToFinalDiscussions[discussionCollection.Key];
                        var newDiscussionCollectionForSameResponseId = itemResponseDiscussions[discussionCollection.Key];
                        existingDiscussionCollectionForSameResponseId.AddRange(newDiscussionCollectionForSameResponseId);
                    }
                    else
                    {
                        var discussionModels = itemResponseDiscussions[discussionCollection.Key];
                        collateToFinalDiscussions.Add(discussionCollection.Key, discussionModels);
                    }
                }
            }
            DebugLogger.LogDebug("ReviewRepository.GetAllResponderBasedDiscussionsOfReviewItems::End");
            return collateToFinalDiscussions;
        }
    }
}
