/*
 * Works out which review items should get their post state after responses, emails the review
 * initiator on a rejection when settings allow, and records a custom state on one review response.
 * SetPoststateReviewingElementsIds returns nothing and writes the chosen item ids into the result
 * object passed in. It picks either each item approved by all approvers that has no state update
 * yet, or every item once all items are approved. SendEmailOnRejectingReview and
 * UpdateResponseCustomState read a configurable email setting and start the email on a background
 * task that is not awaited. UpdateResponseCustomState loads review and response metadata from
 * Mongo, replaces the response's custom state info with the current user, the UTC time and the new
 * state, and saves it, turning failures into WebFaultExceptions.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
#endregion
namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region Reviewing Used Methods

        /// <summary>
        /// Fills sendAllResponseResult.ItemIdsForStateUpdation when the review has a post state,
        /// based on how far approval has gone.
        /// </summary>
        private void SetPoststateReviewingElementsIds(ReviewMetaInfo reviewMetaInfo, Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsesMappings, bool isSendAllResponse,
            IServerElement requestSeverElement, SmtpSection smtpSection, ReviewResponseResult sendAllResponseResult, int workItemId = 0)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), "SetPoststateOfReviewingElements");

            // With no post state, or with updating set to Never, nothing is written and the result
            // keeps any ids it already had.
            if (!string.IsNullOrEmpty(reviewMetaInfo.PostState) && reviewMetaInfo.StateUpdationTime != StateUpdationTime.Never)
            {
                List<int> stateUpdatableRevItemIds = new List<int>();
                // OnItemApproval selects items one by one; any other mode other than Never needs
                // every item approved before ids are set.
                if (reviewMetaInfo.StateUpdationTime == StateUpdationTime.OnItemApproval)
                {
                    if (reviewMetaInfo.ItemsStateUpdationResults != null)
                    {
                        // Items already listed in ItemsStateUpdationResults are left out so their
                        // state is not applied twice. For example, with mappings for items 10, 11
                        // and 12, a result entry for 10, and 11 and 12 approved by all approvers,
                        // the list is [11, 12].
                        stateUpdatableRevItemIds = itemResponsesMappings.Where(responseMap =>
                                !reviewMetaInfo.ItemsStateUpdationResults.Any(stateUpdatedWi => stateUpdatedWi.ItemId == responseMap.Key.ItemId)
                                && CheckIfItemIsApprovedByAllApprovers(reviewMetaInfo, responseMap)).Select(responseMap => responseMap.Key.ItemId).ToList();
                    }
                    else
                    {
                        stateUpdatableRevItemIds = itemResponsesMappings.Where(responseMap =>
                            CheckIfItemIsApprovedByAllApprovers(reviewMetaInfo, responseMap)).Select(responseMap => responseMap.Key.ItemId).ToList();
                    }

                    // The result is only overwritten when at least one item qualifies, so an empty
                    // list never replaces earlier ids.
                    if (stateUpdatableRevItemIds.Count > 0)
                    {
                        sendAllResponseResult.ItemIdsForStateUpdation = stateUpdatableRevItemIds;
                    }
                }
                else if (CheckIfAllItemsAreApprovedByAllApprovers(reviewMetaInfo, itemResponsesMappings))
                {
                    // Ids come from the review's own Items, not from the response mappings, and
                    // null entries are skipped.
                    List<int> allReviewItemsIds = reviewMetaInfo.Items.Where(item => item != null).Select(item => item.ItemId).ToList();
                    sendAllResponseResult.ItemIdsForStateUpdation = allReviewItemsIds;
                }
            }

            DebugLogger.LogEnd(nameof(ReviewRepository), "SetPoststateOfReviewingElements");
        }

        private void SendEmailOnRejectingReview(ReviewResponseItem responseItem, SmtpSection smtpSection, ReviewMetaInfo reviewMetaInfo, IServerElement reviewRequestItem)
        {
            DebugLogger.LogStart(nameof(ReviewRepository), nameof(SendEmailOnRejectingReview));
            // When credentials come from the admin panel, the SMTP section passed in is replaced
            // by one built from the collection id and name in the server settings; the "as string"
            // casts give null for missing or non-string values.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EmailCredentialsFromAdminPanel))
            {
                var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
            }

            // The setting is stored as text: empty means no email and no log entry, otherwise
            // Convert.ToBoolean parses it and throws FormatException for text other than true or
            // false.
            string configurableEmailSettings = GetReviewEmailConfigurableSettings(CONST_REVIEW_EMAIL_REJECT);
            if (!string.IsNullOrEmpty(configurableEmailSettings))
            {
                if (Convert.ToBoolean(configurableEmailSettings))
                {
                    if (string.IsNullOrEmpty(reviewMetaInfo.InitiatorEmailId))
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_INITIATOR_EMAIL_NOT_EXIST);
                    }
                    else if (reviewMetaInfo.InitiatorEmailId == mPersistenceServer.TfsLoggedInUserInfo.EmailAddress)
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND);
                    }
                    else
                    {
                        // The email is sent on a thread-pool task that is not awaited, so this
                        // method returns before sending and any exception in the task does not
                        // reach the caller.
                        Task.Run(new Action(() => SendEmailOnReviewReject(reviewMetaInfo, responseItem, reviewRequestItem, smtpSection)));
                    }
                }
                else
                {
                    DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND_USER_SETTINGS);
                }
            }

            DebugLogger.LogEnd(nameof(ReviewRepository), nameof(SendEmailOnRejectingReview));
        }

        /// <summary>
        /// Returns DataSavedSuccessfully after a save; if the review metadata is not found it
        /// returns ExceptionWhileSaving without throwing, and every other failure throws a
        /// WebFaultException with HTTP 500.
        /// </summary>
        public async Task<WAStatusCode> UpdateResponseCustomState(ReviewResponseAction reviewResponseAction, SmtpSection smtpSection)
        {
            DebugLogger.LogDebug("ReviewRepository.UpdateResponseCustomState::Start");
            ExceptionDetails exceptionDetails = new ExceptionDetails();

            // A negative response id or an empty custom state is rejected with status 7; an id of
            // 0 passes this check.
            if (reviewResponseAction.ResponseItemId < 0 || string.IsNullOrEmpty(reviewResponseAction.CustomState))
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                exceptionDetails.Status = 7;
                DebugLogger.LogDebug("ReviewRepository.UpdateResponseCustomState::End");
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, System.Net.HttpStatusCode.InternalServerError);
            }

            int responseItemId = reviewResponseAction.ResponseItemId;
            int reviewWorkItemId = reviewResponseAction.ReviewId;
            // Stays as the return value when the review metadata is not found.
            WAStatusCode statusCode = WAStatusCode.ExceptionWhileSaving;

            TfsUserInfo tfsUserInfo = mPersistenceServer.TfsLoggedInUserInfo;

            ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(reviewWorkItemId, false);
            if (reviewMetaInfo != null)
            {
                bool isCurrentUserResponser;
                string responserId;
                // The out values, whether the current user is the responder and the responder id,
                // are captured by the email task below.
                ReviewItemInfo selectedRevItem = GetSelectedReviewItem(reviewMetaInfo, responseItemId, tfsUserInfo, out isCurrentUserResponser, out responserId);

                string configurableEmailSettings = GetReviewEmailConfigurableSettings(CONST_REVIEW_EMAIL_RESPONSER_ACTION);
                if (!string.IsNullOrEmpty(configurableEmailSettings))
                {
                    if (Convert.ToBoolean(configurableEmailSettings))
                    {
                        // The email is queued before the response is saved, so it is sent whether
                        // or not the save below succeeds.
                        Task.Run(new Action(() => SendEmailOnUpdateCustomState(reviewResponseAction, smtpSection, isCurrentUserResponser, tfsUserInfo, reviewWorkItemId, reviewMetaInfo, responserId, selectedRevItem)));
                    }
                    else
                    {
                        DebugLogger.LogDebug(CONST_REVIEW_EMAIL_NOT_SEND_USER_SETTINGS);
                    }
                }

                var reviewResponseMetaInfo = GetResponseMetaInfoFromMongo(responseItemId, false);

                if (reviewResponseMetaInfo != null)
                {
                    var reviewResponseData = reviewResponseMetaInfo.ReviewResponseData;
                    var responseCustomStateInfo = new ResponseCustomStateInfo();
                    // Both branches set one new ResponseCustomStateInfo that replaces any earlier
                    // one; the else branch first creates ReviewResponseData and attaches it to the
                    // metadata. The time is stored as a UTC string in invariant culture.
                    if (reviewResponseData != null)
                    {
                        responseCustomStateInfo.ResponseCustomStateUserInfo = tfsUserInfo;
                        responseCustomStateInfo.ResponseCustomStateDatetime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                        responseCustomStateInfo.ResponseCustomState = reviewResponseAction.CustomState;
                        reviewResponseData.ResponseCustomStateInfos = responseCustomStateInfo;
                    }
                    else
                    {
                        reviewResponseData = new ReviewResponseData();
                        responseCustomStateInfo.ResponseCustomStateUserInfo = tfsUserInfo;
                        responseCustomStateInfo.ResponseCustomStateDatetime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
                        responseCustomStateInfo.ResponseCustomState = reviewResponseAction.CustomState;
                        reviewResponseData.ResponseCustomStateInfos = responseCustomStateInfo;
                        reviewResponseMetaInfo.ReviewResponseData = reviewResponseData;
                    }

                    try
                    {
                        OperationResult operationResult = mPersistenceServer.ReviewPersistence.UpdateReviewResponseMetaInfo(reviewResponseMetaInfo, false);
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            statusCode = WAStatusCode.DataSavedSuccessfully;
                        }
                        else
                        {
                            DebugLogger.LogError("Response custom state Saving Failed.");
                            exceptionDetails = new ExceptionDetails();
                            exceptionDetails.Status = 105;
                            // Details uses the exception message when the operation result holds
                            // one, and the result's Message otherwise.
                            exceptionDetails.Details = operationResult.ExceptionObject == null ? operationResult.Message : operationResult.ExceptionObject.Message;
                            DebugLogger.LogDebug("ReviewRepository.UpdateResponseCustomState::End");
                            throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any exception raised while saving is reported as status 105 with its
                        // message as Details.
                        DebugLogger.LogError("Response Saving Failed.");
                        exceptionDetails = new ExceptionDetails();
                        exceptionDetails.Status = 105;
                        exceptionDetails.Details = exception.Message;
                        DebugLogger.LogDebug("ReviewRepository.UpdateResponseCustomState::End");
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // Status 37 marks a response item with no metadata in Mongo.
                    exceptionDetails.Status = 37;
                    DebugLogger.LogDebug("ReviewRepository.UpdateResponseCustomState::End");
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
            }

            // Reached only after a successful save or when the review metadata was not found.
            return statusCode;
        }
        #endregion
    }
}
