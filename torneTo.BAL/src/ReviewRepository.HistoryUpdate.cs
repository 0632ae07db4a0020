/*
 * Applies a reviewer's response to a feedback request. It fetches the request and its reviewed
 * work items from the server, writes review comments into the history of each listed item, and
 * moves the listed items to the review's post state. UpdateReviewingItemsStatesAndHistory drives
 * the flow. AddHistoryOnSendResponse saves the history entries and reports whether none, some or
 * all failed, and a background task turns that status into a notification email through
 * SendEmailAfterHistoryUpdation and GetWorkItemsListForEmail. State changes go through the
 * server's REST update; the per-item outcomes are merged into the review meta info in Mongo under
 * the "Review-Lock-Key" Redis lock and then serialized as the return value. Items whose transition
 * failed trigger a second email to the initiator and to any extra configured recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Security.Principal;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web.Configuration;
using Integration.Mongo;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using HtmlAgilityPack;
using MongoDB.Bson;
using Newtonsoft.Json;

namespace torneTo.BAL
{
	public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta       
	{
		#region public functions
		/// <summary>
		/// To update the review items status and add items as the comments to the history
		/// </summary>
		/// <param name="data"></param>
		/// <param name="smtpSection"></param>
		/// <param name="accessTokenKey"></param>
		/// <returns></returns>
		public string UpdateReviewingItemsStatesAndHistory(string data, SmtpSection smtpSection, string accessTokenKey)
		{
			DebugLogger.LogDebug("ReviewRepository.UpdateReviewingItemsStatesAndHistory::Start");
			string stateUpdationResponse = string.Empty;
			ReviewItemUpdationInfo reviewItemUpdationInfo = CommonUtility.Deserialize<ReviewItemUpdationInfo>(data);
			// The payload must deserialize to a ReviewItemUpdationInfo with a non-negative
			// RequestId; otherwise the call fails with an InvalidArgument status wrapped in an
			// HTTP 500 fault.
			if (reviewItemUpdationInfo == null || reviewItemUpdationInfo.RequestId < 0)
			{
				DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
				ExceptionDetails exceptionDetails = new ExceptionDetails();
				exceptionDetails.Status = (int)WAStatusCode.InvalidArgument;
				DebugLogger.LogDebug("ReviewRepository.UpdateReviewingItemsStatesAndHistory::End");
				throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
			}

			ReviewItemHistoryUpdationInfo reviewItemHistoryUpdationInfo = reviewItemUpdationInfo.ReviewItemHistoryUpdationInfo;
			// History is updated only when the history info and its item list both exist and the
			// list holds at least one id; a request with neither history ids nor state ids is
			// rejected just below.
			bool isHistoryUpdationRequired = reviewItemHistoryUpdationInfo != null && reviewItemHistoryUpdationInfo.ReviewingItemsForHistoryUpdation != null && reviewItemHistoryUpdationInfo.ReviewingItemsForHistoryUpdation.Count > 0;
			// This meta info is validated only further down, after the history step has already
			// run.
			ReviewMetaInfo reviewMetaInfo = GetReviewMetaInfoFromMongo(reviewItemUpdationInfo.RequestId, false);
			List<int> workItemIds = new List<int>();
			List<int> reviewingItemsForStateUpdation = reviewItemUpdationInfo.ReviewingItemsForStateUpdation;
			if (!isHistoryUpdationRequired)
			{
				if ((reviewingItemsForStateUpdation == null || reviewingItemsForStateUpdation.Count == 0))
				{
					RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
					DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
					ExceptionDetails exceptionDetails = new ExceptionDetails();
					exceptionDetails.Status = (int)WAStatusCode.InvalidArgument;
					DebugLogger.LogDebug("ReviewRepository.UpdateReviewingItemsStatesAndHistory::End");
					throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
				}
			}
			if (isHistoryUpdationRequired)
			{
				workItemIds.AddRange(reviewItemHistoryUpdationInfo.ReviewingItemsForHistoryUpdation);
			}
			if (reviewingItemsForStateUpdation != null)
			{
				// Ids are merged without duplicates. For example, history [5, 7] and state [7, 9]
				// give [5, 7, 9], and inserting request 3 at the front gives [3, 5, 7, 9].
				workItemIds = workItemIds.Union(reviewingItemsForStateUpdation).Distinct().ToList();
			}
			// Add review Id at the start
			workItemIds.Insert(0, reviewItemUpdationInfo.RequestId);

			// The request id is fetched together with the items so that requestElement can be
			// found. Null and non-IServerElement results are dropped, so an id the server does not
			// return is simply missing from serverElements.
			List<IServerElement> serverElements = BalCommonUtility.GetWorktItemsInChunks(workItemIds, this.mPersistenceServer, skipWiOfflineVersion: true, anyProject: true, getAllLatest: true).Where(element => element != null && element is IServerElement).Select(element => element as IServerElement).ToList();
			IServerElement requestElement = serverElements.Find(se => se.Id == reviewItemUpdationInfo.RequestId);

			if (isHistoryUpdationRequired)
			{
				List<Tuple<int, DateTime, int?, DateTime?>> workItemInfos = new List<Tuple<int, DateTime, int?, DateTime?>>();
				foreach (IServerElement serverElement in serverElements)
				{
					// Every fetched element, including the request itself, gets a tuple that
					// carries only its id; the date is DateTime.MinValue and the optional fields
					// are null.
					workItemInfos.Add(new Tuple<int, DateTime, int?, DateTime?>(serverElement.Id, new DateTime(), null, null));
				}
				DebugLogger.LogInfo("workItemInfos count is : " + workItemInfos.Count);
				// updateIds maps a work item id to its update id and is used by
				// AddHistoryOnSendResponse; an item missing from it gets 0 there.
				Dictionary<int, int> updateIds = this.mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos, false);
				List<int> failedWorkItemIds = new List<int>();

				// History is saved synchronously. Only the notification email runs on an unawaited
				// task, so the response does not wait for SMTP, and an exception inside that task
				// does not reach this caller.
				WAStatusCode historyUpdationStatus = AddHistoryOnSendResponse(reviewMetaInfo, requestElement, serverElements, reviewItemUpdationInfo, accessTokenKey, ref failedWorkItemIds, updateIds);
				Task.Run(() =>
				 {
					 SendEmailAfterHistoryUpdation(reviewMetaInfo, requestElement, reviewItemHistoryUpdationInfo.ReviewingItemsForHistoryUpdation, historyUpdationStatus, smtpSection, failedWorkItemIds);
				 });
				// The in-process flag is cleared once the save has finished and the email task is
				// queued, whatever historyUpdationStatus turned out to be.
				this.mPersistenceServer.ReviewPersistence.UpdateReviewProperties(reviewItemUpdationInfo.RequestId, ReviewRepository.CONST_WORKITEM_HISTORY_IN_PROCESS, false);
			}

			// Meta info must exist with an item list and at least one of approvers or
			// stakeholders. Because this check follows the history step, this fault can be raised
			// after history has already been saved.
			if (reviewMetaInfo == null || reviewMetaInfo.Items == null || (reviewMetaInfo.Approvers == null && reviewMetaInfo.StakeHolders == null))
			{
				RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
				DebugLogger.LogDebug("Feedback Request with id: " + requestElement.Id + " did not have valid meta info");
				ExceptionDetails exceptionDetails = new ExceptionDetails { Status = (int)WAStatusCode.DataObjectDoesNotExist, Details = "Feedback Request with id: " + requestElement.Id + " did not have valid meta info" };
				DebugLogger.LogDebug("ReviewRepository.UpdateReviewingItemsStatesAndHistory::End");
				throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
			}

			// Only this branch produces a non-empty return value; without state ids the else
			// branch returns an empty string.
			if (reviewItemUpdationInfo.ReviewingItemsForStateUpdation != null && reviewItemUpdationInfo.ReviewingItemsForStateUpdation.Count > 0)
			{
				List<string> fields = new List<string> { "System.State" };
				// The request element is excluded so that only reviewed items are transitioned;
				// ids the server did not return are skipped.
				List<IServerElement> wItemsForStateChange = serverElements.FindAll(s => s.Id != reviewItemUpdationInfo.RequestId && reviewItemUpdationInfo.ReviewingItemsForStateUpdation.Contains(s.Id));
				string serverUri = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
				// A missing CreoAuthAccessToken credential becomes an empty string rather than
				// null.
				string patToken = (this.mPersistenceServer.ServerSettings.ServerCredential.Items["CreoAuthAccessToken"] ?? string.Empty).ToString();
				wItemsForStateChange.ForEach(item =>
				{
					// The new state is set on the in-memory elements, and only the System.State
					// field named in fields is sent by the REST update.
					item.State = reviewMetaInfo.PostState;
				});

				List<OperationResult> operationResults = this.mPersistenceServer.ServerElements.UpdateFieldsRestAPI(wItemsForStateChange, patToken, serverUri, fields);
				if(reviewMetaInfo.ItemsStateUpdationResults == null)
				{
					reviewMetaInfo.ItemsStateUpdationResults = new List<ReviewItemStateUpdationResult>();
				}

				TimeSpan expiryTime = TimeSpan.FromMinutes(5);

				// The lock has a five-minute expiry. Meta info is reloaded under it so the results
				// merge into the latest stored copy instead of the one read at the start; the
				// reload is also why ItemsStateUpdationResults is null-checked again below.
				RedisHelper.ApplyKeyBasedLock("Review-Lock-Key", expiryTime);
				reviewMetaInfo = GetReviewMetaInfoFromMongo(reviewItemUpdationInfo.RequestId, false);

				foreach (OperationResult operationResult in operationResults)
				{
					if (operationResult != null)
					{
						// Each result's Tag carries the element it saved, and results without one
						// are ignored.
						IServerElement savedElement = operationResult.Tag as IServerElement;
						if (savedElement != null)
						{
							ReviewItemStateUpdationResult reviewItemStateUpdationResult = new ReviewItemStateUpdationResult
							{
								ItemId = savedElement.Id,
								ItemType = savedElement.Type,
								ItemTitle = savedElement.Title,
								Status = (operationResult.OperationStatus == OperationStatusTypes.Success) ? WAStatusCode.Success : WAStatusCode.TransitionFailed
							};

							if (reviewMetaInfo.ItemsStateUpdationResults == null)
							{
								reviewMetaInfo.ItemsStateUpdationResults = new List<ReviewItemStateUpdationResult> { reviewItemStateUpdationResult };
							}
							else
							{
								// Any earlier result for the same item is replaced, so each item
								// keeps one entry. For example, item 42 that failed on a previous
								// call and succeeds now ends up with a single Success entry.
								reviewMetaInfo.ItemsStateUpdationResults.RemoveAll(isur => isur.ItemId == savedElement.Id);
								reviewMetaInfo.ItemsStateUpdationResults.Add(reviewItemStateUpdationResult);
							}
						}
					}
				}

				// The lock is released on both the success path and the failure path of this save.
				OperationResult saveResult = this.mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);
				if (saveResult.OperationStatus == OperationStatusTypes.Success)
				{
					RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
					// The response is the whole merged result list, which includes entries kept
					// from earlier calls and not only this call's items.
					stateUpdationResponse = CommonUtility.Serialize(reviewMetaInfo.ItemsStateUpdationResults);
					if (reviewMetaInfo.ItemsStateUpdationResults != null && reviewMetaInfo.ItemsStateUpdationResults.Count > 0)
					{
						List<ReviewItemStateUpdationResult> reviewItemStateUpdationResult = new List<ReviewItemStateUpdationResult>();
						foreach (ReviewItemStateUpdationResult stateUpdationResult in reviewMetaInfo.ItemsStateUpdationResults)
						{
							// Only items whose transition failed are gathered for the failure
							// email; when none failed, no email is sent.
							if(stateUpdationResult.Status == WAStatusCode.TransitionFailed)
								reviewItemStateUpdationResult.Add(stateUpdationResult);
						}
						if (reviewItemStateUpdationResult.Count > 0)
						{
							string emailContent, emailSubject = "[" + requestElement.Title + "] State Transition Failed!";

							// State, type and title are HTML-encoded because they go into an HTML
							// body. For example, a Bug 42 titled A<B adds "Bug 42 :A&lt;B<br/>".
							emailContent = "Hi User,<br/><br/> Could not update the state to '" + WebUtility.HtmlEncode(reviewMetaInfo.PostState) + "' of the following work items:<br/>";
							for (int i = 0; i < reviewItemStateUpdationResult.Count; i++)
							{
								emailContent += WebUtility.HtmlEncode(reviewItemStateUpdationResult[i].ItemType) + " " + reviewItemStateUpdationResult[i].ItemId + " :" + WebUtility.HtmlEncode(reviewItemStateUpdationResult[i].ItemTitle) + "<br/>";
							}

							// The initiator is the main recipient, and the request id is stored as
							// the Id of that UserInfo.
							UserInfo strPath = new UserInfo { Id = reviewItemUpdationInfo.RequestId.ToString(), EmailId = reviewItemUpdationInfo.InitiatorEmailAddress };

							List<UserInfo> usersList = new List<UserInfo> { strPath };

							List<UserInfo> additionalDistributionList = new List<UserInfo>();
							// Addresses returned for CONST_OTHER_USERS_EMAIL_ADDRESS are added as
							// extra recipients only when they pass IsValidEmail; any others are
							// dropped without a log entry.
							foreach (string emailAddress in GetReviewUserEmails(ReviewRepository.CONST_OTHER_USERS_EMAIL_ADDRESS))
							{
								UserInfo userInfo = new UserInfo();
								if (BalCommonUtility.IsValidEmail(emailAddress))
								{
									userInfo.EmailId = emailAddress;
									additionalDistributionList.Add(userInfo);
								}
							}

							// Read SMTP section from Admin Panel
							if (CommonUtility.HasConfigurationState(ConfigurationStateFields.USE_CUSTOM_CREO_USERNAME))
							{
								string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
								string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

								// When the custom-username configuration state is set, the SMTP
								// section passed in is replaced by one built from admin panel
								// settings for this collection.
								smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
							}

							SendEmail(smtpSection, usersList, emailContent, emailSubject, additionalDistributionList, reviewItemUpdationInfo.RequestId);
						}
					}
				}
				else
				{
					RedisHelper.ReleaseKeyBasedLock("Review-Lock-Key");
					DebugLogger.LogDebug("Feedback Request with id: " + requestElement.Id + " did not have valid meta info");
					ExceptionDetails exceptionDetails = new ExceptionDetails();
					// The exception is logged when there is one; otherwise the result message is
					// logged.
					if (saveResult.ExceptionObject == null)
					{
						DebugLogger.LogError(saveResult.Message);
					}
					else
					{
						DebugLogger.LogError(saveResult.ExceptionObject);
					}

					// A failed meta info save surfaces as ContributionFailed, even though the
					// items' states were already updated on the server.
					exceptionDetails.Status = (int)WAStatusCode.ContributionFailed;
					exceptionDetails.Details = "Failed to save meta info fortFeedback Request with id: " + requestElement.Id;
					DebugLogger.LogDebug("ReviewRepository.UpdateReviewingItemsStatesAndHistory::End");
					throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
				}

			}
			else
			{
				// With no items to change state, the method returns from inside this branch.
				return String.Empty;
			}

			DebugLogger.LogDebug("ReviewRepository.UpdateReviewingItemsStatesAndHistory::End");
			return stateUpdationResponse;
		}

		/// <summary>
		/// Send email for history status with the failed work items
		/// </summary>
		/// <param name="reviewMetaInfo"></param>
		/// <param name="requServerElement"></param>
		/// <param name="reviewItemIdsForHistoryUpdation"></param>
		/// <param name="historyUpdationStatus"></param>
		/// <param name="smtpSection"></param>
		/// <param name="failedWorkItemIds"></param>
		private void SendEmailAfterHistoryUpdation(ReviewMetaInfo reviewMetaInfo, IServerElement requServerElement,
			List<int> reviewItemIdsForHistoryUpdation, WAStatusCode historyUpdationStatus, SmtpSection smtpSection, List<int> failedWorkItemIds)
		{
			DebugLogger.LogStart(nameof(ReviewRepository), nameof(SendEmailAfterHistoryUpdation));
			string workItems = GetWorkItemsListForEmail(reviewItemIdsForHistoryUpdation);
			string emailContent = string.Empty;
			// Success uses its own template, with the review link and the HTML-encoded request
			// title substituted in.
			if (historyUpdationStatus == WAStatusCode.Success)
			{
				emailContent = CONST_REVIEW_HISTORY_UPDATE_SUCCESS_EMAIL_CONTENT;
				emailContent = emailContent.Replace(CONST_REVIEW_LINK, reviewMetaInfo.Url);
				emailContent = emailContent.Replace(CONST_REVIEW_TITLE_TAG, WebUtility.HtmlEncode(requServerElement.Title));
			}
			if (historyUpdationStatus != WAStatusCode.Success)
			{
				// The failure template depends on how many items failed. Fewer than 1000, but not
				// all, gets a list of links to the failed items; for example, 3 of 10 failed lists
				// those 3. More than 1000, but not all, gets a template without a list. Every
				// other case, including when all history items failed, gets the plain failure
				// template.
				if (failedWorkItemIds.Count() < 1000 && failedWorkItemIds.Count() != reviewItemIdsForHistoryUpdation.Count())
				{
					workItems = GetWorkItemsListForEmail(failedWorkItemIds);
					emailContent = CONST_REVIEW_HISTORY_UPDATE_FAILED_EMAIL_CONTENT_WHEN_WORKITEMS_LIMIT_LESS_THEN_1000.Replace(CONST_REVIEW_ITEMS_TAG, workItems);
				}
				else if (failedWorkItemIds.Count() > 1000 && failedWorkItemIds.Count() != reviewItemIdsForHistoryUpdation.Count())
				{
					emailContent = CONST_REVIEW_HISTORY_UPDATE_FAILED_EMAIL_CONTENT_WHEN_WORKITEMS_LIMIT_GREATER_THEN_1000;
				}
				else
				{
					emailContent = CONST_REVIEW_HISTORY_UPDATE_FAILED_EMAIL_CONTENT;
				}
				// The same link and title substitution is applied to whichever failure template
				// was chosen.
				emailContent = emailContent.Replace(CONST_REVIEW_LINK, reviewMetaInfo.Url);
				emailContent = emailContent.Replace(CONST_REVIEW_TITLE_TAG, WebUtility.HtmlEncode(requServerElement.Title));
			}
			TfsUserInfo tfsUserInfo = this.mPersistenceServer.TfsLoggedInUserInfo;
			// The email goes only to the logged-in server user, not to the review initiator.
			UserInfo strPath = new UserInfo { EmailId = tfsUserInfo.EmailAddress };
			List<UserInfo> usersList = new List<UserInfo> { strPath };

			if (CommonUtility.HasConfigurationState(ConfigurationStateFields.USE_CUSTOM_CREO_USERNAME))
			{
				string collectionId = this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
				string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

				// The admin panel SMTP override applies under the same configuration state as in
				// the state-transition email.
				smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
			}

			// No additional recipients are passed, and the request element's id is given to
			// SendEmail.
			SendEmail(smtpSection, usersList, emailContent, CONST_REVIEW_HISTORY_UPDATE_EMAIL_SUBJECT, null, requServerElement.Id);
			DebugLogger.LogEnd(nameof(ReviewRepository), nameof(SendEmailAfterHistoryUpdation));
		}

		private string GetWorkItemsListForEmail(List<int> workItemIds)
		{
			DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetWorkItemsListForEmail));
			string collectionName = this.mPersistenceServer.ServerSettings.Settings["collectionName"] as string;

			string serverUri = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
			string projectname = this.mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
			// serverUrl is used as a format string that takes the work item id as its first
			// argument, so each id gets its own link.
			string serverUrl = VstsHandler.GetServerCompatibleWorkItemUrl(serverUri, collectionName, projectname);
			StringBuilder strBuilder = new StringBuilder();
			string comma = ",";
			// The comma sits inside the link text of every item except the last. For example, [12,
			// 15] gives an anchor with text "12," and then one with text "15", each followed by a
			// space. An empty list gives an empty string.
			for (int i = 0; i < workItemIds.Count; i++)
			{
				if (i == workItemIds.Count - 1)
				{
					comma = "";
				}
				int workItemId = workItemIds[i];
				strBuilder.Append("<a style='cursor:pointer; color: #007acc;' href='" + string.Format(serverUrl, workItemId) + "' target='_blank'>"
								  + workItemId.ToString() + comma + "</a> ");
			}
			string workItems = strBuilder.ToString();
			DebugLogger.LogEnd(nameof(ReviewRepository), nameof(GetWorkItemsListForEmail));
			return workItems;
		}
		/// <summary>
		/// To update the Item's History with the comments.
		/// </summary>
		/// <param name="reviewMetaInfo"></param>
		/// <param name="requestElement"></param>
		/// <param name="serverElements"></param>
		/// <param name="reviewItemUpdationInfo"></param>
		/// <param name="accessTokenKey"></param>
		/// <param name="failedWorkItemIds"></param>
		/// <param name="updateIds"></param>
		/// <returns></returns>
		private WAStatusCode AddHistoryOnSendResponse(ReviewMetaInfo reviewMetaInfo, IServerElement requestElement,
			List<IServerElement> serverElements, ReviewItemUpdationInfo reviewItemUpdationInfo, string accessTokenKey, ref List<int> failedWorkItemIds, Dictionary<int, int> updateIds)
		{
			DebugLogger.LogStart(nameof(ReviewRepository), nameof(AddHistoryOnSendResponse));
			List<IServerElement> serverElementList = new List<IServerElement>();
			ReviewItemHistoryUpdationInfo reviewItemHistoryUpdationInfo = reviewItemUpdationInfo.ReviewItemHistoryUpdationInfo;
			WAStatusCode status;

			// The project name is resolved from the caller's access token key rather than from
			// server settings.
			string projectname = this.mPersistenceServer.GetConnectedProjectName(accessTokenKey);
			string serverUri = this.mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

			foreach (int itemId in reviewItemHistoryUpdationInfo.ReviewingItemsForHistoryUpdation)
			{
				// Each history id is matched to the element fetched for it earlier; the list of
				// history ids, not serverElements, sets which items are processed.
				IServerElement serverElementForCurrentItem = serverElements.FirstOrDefault(e => e.Id == itemId);
				int updateId = 0;
				// An item without an entry in updateIds is still processed, with update id 0, and
				// the miss is logged.
				if (updateIds.ContainsKey(serverElementForCurrentItem.Id))
				{
					updateId = updateIds[serverElementForCurrentItem.Id];
				}
				else
				{
					DebugLogger.LogInfo("Update Id not found in dictionary");
				}
				// The request, the meta info, the server location, the authentication type and the
				// update id are passed along with the item, which is then queued for a single
				// chunked save below.
				SetCommentsOnHistory(reviewMetaInfo, requestElement, serverElementForCurrentItem,
					serverUri, projectname, reviewItemUpdationInfo.ReviewItemHistoryUpdationInfo,
					reviewItemUpdationInfo.AuthenticationType, updateId);
				serverElementList.Add(serverElementForCurrentItem);
			}
			//Update history.
			var operationResults = BalCommonUtility.SaveServerElementsInChunks(serverElementList, this.mPersistenceServer);

			// Null results are not counted as failures; any other status than Success is.
			int failedOperationsCount = operationResults.Where(result => result != null && result.OperationStatus != OperationStatusTypes.Success)?.Count() ?? 0;

			if (failedOperationsCount != 0)
			{
				// failedWorkItemIds is replaced only when something failed, so on success the
				// caller's list stays as it was passed in.
				failedWorkItemIds = GetFailedHistorySavingWorkItemIds(operationResults);
				// Failures are compared with the number of queued items. For example, 4 of 4
				// failed gives HistoryUpdationFailed, 1 of 4 gives HistoryUpdationPartiallyFailed,
				// and 0 failures gives Success.
				if (failedOperationsCount == serverElementList.Count)
				{
					status = WAStatusCode.HistoryUpdationFailed;
				}
				else
				{
					status = WAStatusCode.HistoryUpdationPartiallyFailed;
				}
			}
			else
			{
				status = WAStatusCode.Success;
			}
			DebugLogger.LogEnd(nameof(ReviewRepository), nameof(AddHistoryOnSendResponse));
			return status;
		}

		/// <summary>
		/// Collects the ids of elements whose save result is exactly Failed, read from each
		/// result's Tag. Results with some other non-Success status count as failures in the caller
		/// but are not listed here, so the list can be shorter than that count. Null or empty input
		/// yields an empty list.
		/// </summary>
		private List<int> GetFailedHistorySavingWorkItemIds(OperationResult[] operationResults)
		{
			DebugLogger.LogStart(nameof(ReviewRepository), nameof(GetFailedHistorySavingWorkItemIds));
			List<int> failedWorkItemIds = new List<int>();
			if (operationResults != null && operationResults.Length > 0)
			{
				OperationResult operationResult = new OperationResult(OperationStatusTypes.None);
				for (int index = 0; index < operationResults.Length; index++)
				{
					operationResult = operationResults[index];
					if (operationResult.OperationStatus == OperationStatusTypes.Failed)
					{
						IServerElement savedElement = operationResult.Tag as IServerElement;
						if (savedElement != null)
						{
							failedWorkItemIds.Add(savedElement.Id);
						}
					}
				}
			}
			DebugLogger.LogEnd(nameof(ReviewRepository), nameof(GetFailedHistorySavingWorkItemIds));
			return failedWorkItemIds;
		}
		#endregion
	}
}
