/*
 * Sends reminder emails for reviews whose due date is near, and keeps the list of reviews waiting
 * for a reminder in a Redis cache entry. A scheduled caller enters through
 * SendReviewEmailReminder, which reads the reminder switch and day count from the review settings,
 * loads the cached list and passes it to CheckDueDateOfReviews. That method picks due reviews, has
 * SendAutoEmailReminder build the subject and body and filter out users who already responded,
 * then writes the list back with sent flags set. UpdateAutoEmailInfoInRedis maintains the same
 * cache entry from review metadata, and both sides must use the same key: the base constant plus
 * the collection id when the Standalone configuration state is set, or the bare constant
 * otherwise.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using torneTo.Web.Persistence;
using Newtonsoft.Json;

namespace torneTo.BAL
{
    /// <summary>
    /// Represents class which contains all the repository operations of review. 
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region "Internal Methods"
        /// <summary>
        /// Entry point for one reminder pass. With the Standalone state set, each configured
        /// collection has its own settings and its own cache entry, so the pass runs once per
        /// collection; otherwise one global settings block and one cache entry are used. Exceptions
        /// thrown here (for example while deserializing) are only logged, and in standalone mode
        /// they also stop the remaining collections, while exceptions inside CheckDueDateOfReviews
        /// are caught there and let the loop go on.
        /// </summary>
        public void SendReviewEmailReminder(System.Net.Configuration.SmtpSection smtpSection)
        {
            DebugLogger.LogStart("ReviewRepository", "SendReviewEmailReminder");
            try
            {
                bool isConfiguration = CommonUtility.HasConfigurationState(ConfigurationStateFields.Standalone);
                RootSettings rootSettings = SettingsHelper.iG4TFSSettings;
                if (isConfiguration)
                {
                    var collectionSettingsTemp = rootSettings.CollectionSettings;

                    for (int k = 0; k < collectionSettingsTemp.Count; k++)
                    {
                        var collectionId = collectionSettingsTemp[k].Id;
                        if (!string.IsNullOrEmpty(collectionId))
                        {
                            // The settings are filled with defaults before the reminder fields are
                            // read, so collections that leave out review settings still get the
                            // default values.
                            var reviewSettings = collectionSettingsTemp[k].UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                            reviewSettings = CommonUtility.SetDefaultReviewSettingsValuesToCollection(reviewSettings);
                            var defaultReminderValue = string.Empty;
                            // Fills defaultReminderValue through the ref parameter with the
                            // configured days-before-due value, which is later passed on to
                            // CheckDueDateOfReviews.
                            bool isReminderSetting = CheckAutoEmailReminderSetting(reviewSettings, ref defaultReminderValue);
                            if (!isReminderSetting)
                            {
                                //Auto Email reminder configuration is not enabled on this collection, then skip it and check the other collections.
                                continue;
                            }
                            // The cache key is the base constant with the collection id appended,
                            // matching the key UpdateAutoEmailInfoInRedis writes in standalone
                            // mode.
                            var reviewAutoEmailInfoJSON = RedisHelper.LoadFromCache(string.Format("{0}{1}", CONST_REVIEW_AUTO_EMAIL_CONST_KEY, collectionId));
                            // No cached list means no review has been registered for reminders in
                            // this collection, so there is nothing to check.
                            if (string.IsNullOrEmpty(reviewAutoEmailInfoJSON))
                            {
                                DebugLogger.LogDebug(CONST_REVIEW_NOT_FOUND_REDIS);
                                continue;
                            }
                            var reviewAutoEmailInfoCollection = CommonUtility.Deserialize<ReviewAutoEmailInfoCollection>(reviewAutoEmailInfoJSON);
                            CheckDueDateOfReviews(reviewAutoEmailInfoCollection, collectionId, smtpSection, defaultReminderValue);
                        }
                    }
                }
                else
                {
                    var userSettings = rootSettings.UserSettings;
                    var reviewSettings = userSettings.ReviewManagementSettings as ReviewManagementSettings;
                    var defaultReminderValue = string.Empty;
                    // The switch is read before the cache but is only acted on after the cache
                    // lookup, so a missing cache entry is logged even when reminders are off.
                    bool isReminderSetting = CheckAutoEmailReminderSetting(reviewSettings, ref defaultReminderValue);
                    var reviewAutoEmailInfoJSON = RedisHelper.LoadFromCache(CONST_REVIEW_AUTO_EMAIL_CONST_KEY);
                    if (string.IsNullOrEmpty(reviewAutoEmailInfoJSON))
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_NOT_FOUND_REDIS);
                    }
                    else if (isReminderSetting)
                    {
                        var reviewAutoEmailInfoCollection = CommonUtility.Deserialize<ReviewAutoEmailInfoCollection>(reviewAutoEmailInfoJSON);
                        // A null collection id is passed here; CheckDueDateOfReviews does not use
                        // it outside standalone mode because it saves under the bare constant key.
                        CheckDueDateOfReviews(reviewAutoEmailInfoCollection, null, smtpSection, defaultReminderValue);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "SendReviewEmailReminder");
        }

        /// <summary>
        /// This method will check for auto reminder setting is on/off based on that do other actions.
        /// </summary>
        /// <param name="reviewSettings"> Review management settings from config file</param>
        /// <returns> returns true if reminder setting is on else false</returns>
        private bool CheckAutoEmailReminderSetting(ReviewManagementSettings reviewSettings, ref string defaultReminderValue)
        {
            DebugLogger.LogStart("ReviewRepository", "CheckAutoEmailReminderSetting");
            bool isReminderSetting = false;
            try
            {
                if (reviewSettings.EmailReminder != null && reviewSettings.EmailReminder.ConfigField != null)
                {
                    var configFields = reviewSettings.EmailReminder.ConfigField;
                    // The ref value is reset, so a caller's earlier value does not leak through
                    // when the days field is absent.
                    defaultReminderValue = string.Empty;
                    var isReminderSettingTemp = string.Empty;
                    foreach (var configField in configFields)
                    {
                        if (string.Compare(configField.Name, CONST_REVIEW_DEFAULT_REMINDER_DAYS, StringComparison.CurrentCulture) == 0)
                        {
                            defaultReminderValue = configField.Value;
                        }
                        if (string.Compare(configField.Name, CONST_REVIEW_DEFAULT_REMINDER, StringComparison.CurrentCulture) == 0)
                        {
                            isReminderSettingTemp = configField.Value;
                        }
                    }

                    if (!string.IsNullOrEmpty(isReminderSettingTemp))
                    {
                        isReminderSetting = Convert.ToBoolean(isReminderSettingTemp);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "CheckAutoEmailReminderSetting");
            return isReminderSetting;
        }

        /// <summary>
        /// This method will go through list of active reviews and check for email trigger to initiate
        /// </summary>
        /// <param name="reviewAutoEmailInfoCollection">List of active reviews from redis</param>
        /// <param name="smtpSection">contains user mailing ids from configuration file</param>
        /// <param name="collectionId">uniquely identifies collection</param>
        private void CheckDueDateOfReviews(ReviewAutoEmailInfoCollection reviewAutoEmailInfoCollection,
                                            string collectionId,
                                            System.Net.Configuration.SmtpSection smtpSection,
                                            string defaultReminderValue)
        {
            DebugLogger.LogStart("ReviewRepository", "CheckDueDateOfReviews");
            try
            {
                bool isConfiguration = CommonUtility.HasConfigurationState(ConfigurationStateFields.Standalone);

                for (int itr = 0; itr < reviewAutoEmailInfoCollection.Count; itr++)
                {
                    var reviewAutoEmailInfoData = reviewAutoEmailInfoCollection[itr];
                    if (reviewAutoEmailInfoData.State == ReviewStates.Discarded)
                    {
                        // The index is stepped back after RemoveAt because the next element shifts
                        // into the current slot; without this, the element after each discarded
                        // review would be skipped.
                        reviewAutoEmailInfoCollection.RemoveAt(itr);
                        itr--;
                        continue;
                    }
                    //If email is already send then no need to check for email trigger
                    if (reviewAutoEmailInfoData.IsEmailSend)
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_EMAIL_ALREADY_SENT);
                        continue;
                    }
                    var currentTime = DateTime.Now.ToUniversalTime();
                    DateTime dueDate;
                    // A due date that cannot be parsed with the invariant culture leaves the
                    // review untouched: it is kept in the list and gets no email.
                    if (DateTime.TryParse(reviewAutoEmailInfoData.DueDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate))
                    {
                        // The parsed due date is subtracted from the current UTC time by raw
                        // ticks, whatever its Kind. TimeSpan.Days truncates toward zero, so 2 days
                        // 5 hours left gives 2, and a due date 10 hours in the past gives 0, which
                        // still passes the lower bound below.
                        TimeSpan ts = dueDate.Subtract(currentTime);
                        var numberOfDaysLeft = ts.Days;
                        var defaultReminderDays = Convert.ToInt32(defaultReminderValue);
                        //Email trigger is true if days left is less or equal to default reminder days. Also Emails will not be send for discarded reviews.
                        if (numberOfDaysLeft >= 0 && numberOfDaysLeft <= defaultReminderDays && reviewAutoEmailInfoData.State != ReviewStates.Discarded)
                        {
                            var result = SendAutoEmailReminder(reviewAutoEmailInfoData, smtpSection);
                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                reviewAutoEmailInfoData.IsEmailSend = true;
                            }
                        }
                    }
                }
                if (isConfiguration)
                {
                    RedisHelper.SaveInCache(string.Format("{0}{1}", CONST_REVIEW_AUTO_EMAIL_CONST_KEY, collectionId), CommonUtility.Serialize<ReviewAutoEmailInfoCollection>(reviewAutoEmailInfoCollection));
                }
                else
                {
                    RedisHelper.SaveInCache(CONST_REVIEW_AUTO_EMAIL_CONST_KEY, CommonUtility.Serialize<ReviewAutoEmailInfoCollection>(reviewAutoEmailInfoCollection));
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "CheckDueDateOfReviews");
        }

        /// <summary>
        /// This method will send auto reminder email to review stakeholders
        /// </summary>
        /// <param name="reviewAutoEmailInfo">data required to form a email template</param>
        /// <param name="smtpSection">ids from config file</param>
        /// <returns>returns the status of email operation</returns>
        private OperationResult SendAutoEmailReminder(ReviewAutoEmailInfo reviewAutoEmailInfo, System.Net.Configuration.SmtpSection smtpSection)
        {
            DebugLogger.LogStart("ReviewRepository", "SendAutoEmailReminder");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var subject = CONST_REVIEW_AUTO_EMAIL_SUBJECT;
                // The initiator and review names go into the subject as they are, without HTML
                // encoding; only the sender name placed in the body is encoded.
                if (subject.Contains("{Review initiator name}"))
                {
                    subject = subject.Replace("{Review initiator name}", reviewAutoEmailInfo.ReviewInitiatorName);
                }
                if (subject.Contains(CONST_REVIEW_NAME))
                {
                    subject = subject.Replace(CONST_REVIEW_NAME, reviewAutoEmailInfo.ReviewName);
                }
                //add review information
                var body = CONST_REVIEW_AUTO_EMAIL_CONTENT;
                
                // Purpose is appended before the placeholder replacements below, so any sender or
                // link placeholder text inside the purpose is replaced too.
                body += reviewAutoEmailInfo.Purpose;

                //Add the sender name at the end
                body += CONST_REVIEW_SENDER_NAME;
                if (body.Contains(CONST_REVIEW_SENDER_TAG))
                {
                    // The sender tag comes from the CONST_REVIEW_SENDER_NAME suffix just appended;
                    // it is replaced with the HTML-encoded initiator display name.
                    body = body.Replace(CONST_REVIEW_SENDER_TAG, System.Net.WebUtility.HtmlEncode(reviewAutoEmailInfo.ReviewInitiatorName));
                }
                if (body.Contains(CONST_REVIEW_LINK))
                {
                    body = body.Replace(CONST_REVIEW_LINK, reviewAutoEmailInfo.Url);
                }
                var stakeHolders = reviewAutoEmailInfo.StakeHolders;
                var approvers = reviewAutoEmailInfo.Approvers;
                var allUsersToSendEmail = new List<UserInfo>();
                //check for users who have provided review status and also users who are added to ResponseList
                foreach (var stakeHolder in stakeHolders)
                {
                    if (stakeHolder == null) continue;
                    var alreadyProvidedReviewStatus = false;
                    if (reviewAutoEmailInfo.UserBasedStateInfo != null)
                        alreadyProvidedReviewStatus = reviewAutoEmailInfo.UserBasedStateInfo.Any(x => x.ReviewerId == stakeHolder.Id && x.State == ReviewStates.Completed);
                    //Identify User who has voted or who is added to ResponseList.
                    if (((reviewAutoEmailInfo.ResponserList != null && reviewAutoEmailInfo.ResponserList.Any(x => x == stakeHolder.Id)) || alreadyProvidedReviewStatus) == true)
                    {
                        DebugLogger.LogDebug(String.Format("{0} {1} {2}", stakeHolder.EmailId, CONST_REVIEW_PROVIDED_STATUS, reviewAutoEmailInfo.ReviewId));
                    }
                    else
                    {
                        allUsersToSendEmail.Add(stakeHolder);
                    }
                }
                // Approvers get the same response filter as stakeholders and are appended after
                // them in the recipient list.
                foreach (var approver in approvers)
                {
                    if (approver == null) continue;
                    var alreadyProvidedReviewStatus = false;
                    if (reviewAutoEmailInfo.UserBasedStateInfo != null)
                        alreadyProvidedReviewStatus = reviewAutoEmailInfo.UserBasedStateInfo.Any(x => x.ReviewerId == approver.Id && x.State == ReviewStates.Completed);
                    //Identify User who has voted or who is added to ResponseList.
                    if (((reviewAutoEmailInfo.ResponserList != null && reviewAutoEmailInfo.ResponserList.Any(x => x == approver.Id)) || alreadyProvidedReviewStatus) == true)
                    {
                        DebugLogger.LogDebug(String.Format("{0} {1} {2}", approver.EmailId, CONST_REVIEW_PROVIDED_STATUS, reviewAutoEmailInfo.ReviewId));
                    }
                    else
                    {
                        allUsersToSendEmail.Add(approver);
                    }
                }
                //SendEmail
                operationResult = SendEmail(smtpSection, allUsersToSendEmail, body, subject, new List<UserInfo>(), reviewAutoEmailInfo.ReviewId);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "SendAutoEmailReminder");
            return operationResult;
        }

        /// <summary>
        /// This method will form a HTML table along with information of work items added to a review
        /// </summary>
        /// <param name="reviewAutoEmailInfo">Data required to form a HTML table</param>
        /// <returns>HTML table</returns>
        private string CreateTableFromWorkItemInfo(ReviewAutoEmailInfo reviewAutoEmailInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "CreateTableFromWorkItemInfo");
            var tableString = string.Empty;
            try
            {
                if (reviewAutoEmailInfo != null && reviewAutoEmailInfo.ReviewItems != null)
                {
                    tableString = CONST_REVIEW_WORKITEM_TABLE;
                    var reviewItems = reviewAutoEmailInfo.ReviewItems;
                    var projectName = reviewAutoEmailInfo.ProjectName;
                    var tfsServerUrl = reviewAutoEmailInfo.TfsServerUrl;
                    for (int itr = 0; itr < reviewItems.Count; itr++)
                    {
                        // Each row links to the work item edit page: the encoded server URL plus
                        // "//" plus project name, then "/_workItems#id=" and the item id. Item 42
                        // gives a link ending "#id=42&_a=edit" with the text 42. The type and
                        // title cells are HTML-encoded.
                        tableString += "<tr><td valign=top  style='padding-left:4px;border: 1px solid black;'><p align=left style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif;text-align:left'><a style='cursor:pointer; color: #007acc;' href='" + System.Net.WebUtility.HtmlEncode(tfsServerUrl + "//" + projectName) + "/_workItems#id=" + reviewItems[itr].ItemId.ToString() + "&_a=edit' target='_blank'>" + reviewItems[itr].ItemId.ToString() + "</a></p></td><td valign=top  style='padding-left:4px;border: 1px solid black;'><p align=left style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif;text-align:left'>" + System.Net.WebUtility.HtmlEncode(reviewItems[itr].ItemType) + "</p></td><td valign=top  style='padding-left:4px;border: 1px solid black;'><p align=left style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif;text-align:left'>" + System.Net.WebUtility.HtmlEncode(reviewItems[itr].ItemTitle) + "</p></td></tr>";
                    }
                    tableString += "</table>";
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "CreateTableFromWorkItemInfo");
            return tableString;
        }

        /// <summary>
        /// Merges the given reviews, as (id, name, metadata) tuples, into the cached reminder list
        /// and saves it under the same key that SendReviewEmailReminder reads. Reviews that are
        /// cancelled, discarded or fully answered are removed. Other entries are replaced with
        /// fresh data, and the sent flag is kept unless isDueDateUpdated is set, in which case the
        /// flag resets so a new reminder can go out for the new date. Exceptions are logged, and
        /// the cache is then left as it was.
        /// </summary>
        private void UpdateAutoEmailInfoInRedis(List<Tuple<int, string, ReviewMetaInfo>> reviewMetaInfoTupleColl, bool isDueDateUpdated = false)
        {
            DebugLogger.LogStart("ReviewRepository", "UpdateAutoEmailInfoInRedis");
            try
            {
                var isAllResponded = false;
                // The collection id comes from the persistence server settings, not from the
                // caller, so the standalone key targets whatever collection this repository is
                // bound to.
                var collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                var collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"];
                
                var tfsServerUrl = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                var projectName = this.mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
                bool isConfiguration = CommonUtility.HasConfigurationState(ConfigurationStateFields.Standalone);
                string reviewAutoEmailInfoJSON = string.Empty;
                var reviewAutoEmailInfoRedisKey = string.Empty;
                if (isConfiguration)
                {
                    reviewAutoEmailInfoRedisKey = string.Format("{0}{1}", CONST_REVIEW_AUTO_EMAIL_CONST_KEY, collectionId);
                    reviewAutoEmailInfoJSON = RedisHelper.LoadFromCache(reviewAutoEmailInfoRedisKey);
                }
                else
                {
                    reviewAutoEmailInfoJSON = RedisHelper.LoadFromCache(CONST_REVIEW_AUTO_EMAIL_CONST_KEY);
                }
                // The list starts empty, so a missing cache entry is treated as no reviews
                // registered yet.
                var existingreviewAutoEmailInfoCollection = new ReviewAutoEmailInfoCollection();
                if (!string.IsNullOrEmpty(reviewAutoEmailInfoJSON))
                {
                    existingreviewAutoEmailInfoCollection = CommonUtility.Deserialize<ReviewAutoEmailInfoCollection>(reviewAutoEmailInfoJSON);
                }
                
                foreach (var reviewMetaInfoTuple in reviewMetaInfoTupleColl)
                {
                    var reviewId = reviewMetaInfoTuple.Item1;
                    var reviewName = reviewMetaInfoTuple.Item2;
                    var reviewMetaInfo = reviewMetaInfoTuple.Item3;
                    //get the list of updated voting status of participants
                    var updatedReviewersInfo = GetReviwersInfo(reviewMetaInfo);
                    var updatedResponseList = new List<string>();
                    foreach (var reviewer in updatedReviewersInfo)
                    {
                        if (reviewer == null) continue;
                        // A reviewer counts as responded when their approvals, rejections or both
                        // add up to their total. Total 3 with 2 approved and 1 rejected counts as
                        // responded; total 3 with 1 approved and 1 rejected does not.
                        if (reviewer.TotalCount == reviewer.ApprovedCount || reviewer.TotalCount == reviewer.RejectedCount || reviewer.TotalCount == (reviewer.ApprovedCount + reviewer.RejectedCount))
                        {
                            updatedResponseList.Add(reviewer.Id);
                        }
                    }
                    // Null reviewer entries add to the count on the left but never to the response
                    // list, so any null entry keeps isAllResponded false.
                    isAllResponded = updatedReviewersInfo.Count == updatedResponseList.Count;
                    //updating the auto email info data
                    ReviewAutoEmailInfo reviewAutoEmailInfoData = new ReviewAutoEmailInfo()
                    {
                        ReviewInitiatorName = reviewMetaInfo.InitiatorUserInfo.DisplayName,
                        ReviewId = reviewId,
                        ReviewName = reviewName,
                        DueDate = reviewMetaInfo.DueDate,
                        Approvers = reviewMetaInfo.Approvers,
                        StakeHolders = reviewMetaInfo.StakeHolders,
                        UserBasedStateInfo = reviewMetaInfo.UserBasedStateInfo,
                        ReviewItems = reviewMetaInfo.Items,
                        ResponserList = updatedResponseList,
                        TfsServerUrl = tfsServerUrl,
                        ProjectName = projectName,
                        State = reviewMetaInfo.State,
                        Url = reviewMetaInfo.Url,
                        IsCancelled = reviewMetaInfo.IsCancelled ?? false,
                        Purpose = reviewMetaInfo.Purpose
                    };
                    // This tests the JSON read before the loop, so when the cache started empty
                    // every tuple in this call takes this branch. Each is appended as long as not
                    // every reviewer has responded, without checking the cancelled or discarded
                    // state and without matching earlier entries.
                    if (string.IsNullOrEmpty(reviewAutoEmailInfoJSON))
                    {
                        //following condition avoids adding a review in redis store in case all reviewers already provided their review status.
                        if (!isAllResponded)
                            existingreviewAutoEmailInfoCollection.Add(reviewAutoEmailInfoData);
                        continue;
                    }
                    else
                    {
                        var isFound = false;
                        for (int itr = 0; itr < existingreviewAutoEmailInfoCollection.Count; itr++)
                        {
                            if (existingreviewAutoEmailInfoCollection[itr].ReviewId == reviewId)
                            {
                                //In this below condition we will remove the entry if review is closed/cancelled or all reviewers have responded.
                                if (reviewAutoEmailInfoData.IsCancelled || (reviewAutoEmailInfoData.State == ReviewStates.Discarded) || isAllResponded)
                                {
                                    existingreviewAutoEmailInfoCollection.RemoveAt(itr);
                                    isFound = true;
                                    break;
                                }
                                //In this below condition we will update duedate of an already existing review.
                                else if (isDueDateUpdated)
                                {
                                    // The whole entry is replaced with the new object, whose sent
                                    // flag is false, so CheckDueDateOfReviews can send again once
                                    // the new due date is in the window.
                                    existingreviewAutoEmailInfoCollection[itr] = reviewAutoEmailInfoData;
                                    isFound = true;
                                    break;
                                }
                                //In this below condition we check if a review is already present in Redis server and email has been already been sent, a hard re-update will retain the status.
                                if (existingreviewAutoEmailInfoCollection[itr].IsEmailSend)
                                {
                                    // The sent flag is copied onto the fresh data so that metadata
                                    // edits don't trigger a second reminder for the same due date.
                                    reviewAutoEmailInfoData.IsEmailSend = true;
                                    existingreviewAutoEmailInfoCollection[itr] = reviewAutoEmailInfoData;
                                }
                                //In this case we just want to update a record with the latest changes.
                                else
                                {
                                    existingreviewAutoEmailInfoCollection[itr] = reviewAutoEmailInfoData;
                                }
                                isFound = true;
                                break;
                            }
                        }
                        // New reviews are added unless they are cancelled. The inner test below
                        // drops them only when the review is discarded and every reviewer has also
                        // responded.
                        if (!isFound && !(reviewAutoEmailInfoData.IsCancelled))
                        {
                            //check for discarded review state and all responders response status
                            if (reviewAutoEmailInfoData.State != ReviewStates.Discarded || !isAllResponded)
                            {
                                existingreviewAutoEmailInfoCollection.Add(reviewAutoEmailInfoData);
                            }
                        }
                    }
                }
                // The save uses the key chosen at the start, the collection-specific one in
                // standalone mode or the bare constant otherwise, so the write goes back to the
                // entry that was read.
                if (isConfiguration)
                {
                    RedisHelper.SaveInCache(reviewAutoEmailInfoRedisKey, CommonUtility.Serialize<ReviewAutoEmailInfoCollection>(existingreviewAutoEmailInfoCollection));
                }
                else
                {
                    RedisHelper.SaveInCache(CONST_REVIEW_AUTO_EMAIL_CONST_KEY, CommonUtility.Serialize<ReviewAutoEmailInfoCollection>(existingreviewAutoEmailInfoCollection));
                }
            }
            catch(Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            
            DebugLogger.LogEnd("ReviewRepository", "UpdateAutoEmailInfoInRedis");
        }

        #endregion "Internal Methods"
    }
}
