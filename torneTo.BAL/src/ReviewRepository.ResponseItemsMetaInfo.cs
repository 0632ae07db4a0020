/*
 * Decides approval state from per-item response records, works out which items the current user
 * still has to answer, and writes new response records into a review's meta info and into stored
 * response elements. Meta info and response data travel as JSON that CommonUtility encrypts with
 * one fixed set of parameters; meta info is also wrapped together with the stakeholder and
 * approver ids. Many methods read the logged-in user from mPersistenceServer and change the lists
 * and meta info objects passed to them, returning those same instances. The response-id-to-item
 * map from GetCommentedReviewingItemsAndResponseId matches what SetResponseItemsMetaInfo and
 * GetReviewingItemsHasResponseCreatedOnComment take.
 */
#region Copyright  and Usings

using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

#endregion Copyright  and Usings

namespace torneTo.BAL
{
	#region Remarks

	/* 'It has been decided that the ReviewRepository should use the 'Description' field in the Response to display the Response comment.
	 * It means that the existing code - which either uses the serialized data from the extension field through the serialization helper class or which deserialize the extension field data to fetch the response meta info
	 * should be modified to use the Description field wherever required. Also, the existing code for the same must be refactored so that all the concerns are separated in different classes, however this refactor can be done either
	 * before the review repository changes or after the changes to use the description field are added'
	 */

	#endregion Remarks

	public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
	{
		#region Private Methods

		/// <summary>
		/// Returns true only when every entry in Items has as many qualifying approvals as there
		/// are approvers. An empty Items list, or a null meta info, approvers or items, gives
		/// false. itemResponsesMappings must be non-null once a non-null item is reached.
		/// </summary>
		private Boolean CheckIfAllItemsAreApprovedByAllApprovers(ReviewMetaInfo reviewMetaInfo, Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsesMappings)
		{
			IEnumerable<ReviewResponseMetaInfo> responseMetaInfos = null;
			List<Int32> lstApprovedCounts = new List<Int32>();
			DebugLogger.LogDebug("ReviewRepository.CheckIfAllItemsAreApprovedByAllApprovers::Start");
			Boolean isApproved = false;

			Int32 ApprovedCount;
			if (reviewMetaInfo != null && reviewMetaInfo.Approvers != null && reviewMetaInfo.Items != null)
			{
				foreach (ReviewItemInfo item in reviewMetaInfo.Items)
				{
					// Reset for each item, so a null item or an item with no mapping still adds a
					// count of 0 and makes the result false unless there are zero approvers.
					ApprovedCount = 0;
					if (item != null)
					{
						responseMetaInfos = null;
						// The lookup uses the dictionary's key comparison on the ReviewItemInfo
						// itself, so only items keyed the same way in the mapping get counted.
						if (itemResponsesMappings.ContainsKey(item))
						{
							responseMetaInfos = itemResponsesMappings[item];
						}
						if (responseMetaInfos != null)
						{
							foreach (ReviewResponseMetaInfo responseMetaInfo in responseMetaInfos)
							{
								// A response counts only if it was actually given, rated Approved,
								// and came from someone in the Approvers list; comments and
								// rejections add nothing.
								if (responseMetaInfo != null && responseMetaInfo.Responded == true && responseMetaInfo.ResponderRating == ResponseState.Approved &&
									(reviewMetaInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId)))
								{
									ApprovedCount++;
								}
							}
						}
					}
					lstApprovedCounts.Add(ApprovedCount);
				}
				// Any count that differs from the approver count ends the loop with false.
				// Example: 2 approvers and counts [2, 1] give true after the first item, then
				// false and stop.
				foreach (Int32 Count in lstApprovedCounts)
				{
					if (Count == reviewMetaInfo.Approvers.Count)
					{
						isApproved = true;
						continue;
					}
					else
					{
						isApproved = false;
						break;
					}
				}
			}

			DebugLogger.LogDebug("ReviewRepository.CheckIfAllItemsAreApprovedByAllApprovers::End");
			return isApproved;
		}

		/// <summary>
		/// Single-item form of the check above: the approvals come from the mapping's own list, but
		/// only once the mapping key's ItemId is found among reviewMetaInfo.Items.
		/// </summary>
		private Boolean CheckIfItemIsApprovedByAllApprovers(ReviewMetaInfo reviewMetaInfo, KeyValuePair<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemResponsesMapping)
		{
			IEnumerable<ReviewResponseMetaInfo> responseMetaInfos;
			DebugLogger.LogDebug("ReviewRepository.CheckIfItemIsApprovedByAllApprovers::Start");
			Boolean isApproved = false;
			Int32 ApprovedCount = 0;

			if (reviewMetaInfo != null && reviewMetaInfo.Approvers != null && reviewMetaInfo.Items != null)
			{
				ReviewItemInfo itemInfo = itemResponsesMapping.Key;
				var responseMetaInfosList = itemResponsesMapping.Value;

				foreach (ReviewItemInfo item in reviewMetaInfo.Items)
				{
					// Matching is by ItemId, not by object, so a mapping key that is a different
					// ReviewItemInfo instance for the same item still matches.
					if (item != null && item.ItemId == itemInfo.ItemId && responseMetaInfosList != null)
					{
						responseMetaInfos = responseMetaInfosList;
						if (responseMetaInfos != null)
						{
							foreach (ReviewResponseMetaInfo responseMetaInfo in responseMetaInfos)
							{
								if (responseMetaInfo != null && responseMetaInfo.Responded == true && responseMetaInfo.ResponderRating == ResponseState.Approved &&
									(reviewMetaInfo.Approvers.Exists(user => user.Id == responseMetaInfo.ResponderId)))
								{
									ApprovedCount++;
								}
							}

							// Only the first Items entry with a matching ItemId is counted, so
							// repeated ItemIds cannot double the approvals.
							break;
						}
					}
				}

				// If the item is not in Items, ApprovedCount stays 0. Example: 3 approvers and 3
				// qualifying responses give true; a missing item gives true only when there are no
				// approvers.
				isApproved = ApprovedCount == reviewMetaInfo.Approvers.Count;
			}

			DebugLogger.LogDebug("ReviewRepository.CheckIfItemIsApprovedByAllApprovers::End");
			return isApproved;
		}

		/// <summary>
		/// Treats the review as legacy as soon as any response record anywhere is unanswered, has
		/// no IsCommented value at all, and already points to a response element (ResponseId above
		/// 0).
		/// </summary>
		private Boolean CheckForLegacyReview(ReviewMetaInfo reviewMetaInfo)
		{
			DebugLogger.LogDebug("ReviewRepository.CheckForLegacyReview::Start");
			Boolean isLegacyReview = false;
			if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
			{
				foreach (ReviewItemInfo eachReviewItem in reviewMetaInfo.Items)
				{
					//'Trigger Based Review Meta Data Sharing and ResponseId sharing is due only for Legacy Review Style'

					if (eachReviewItem.ResponseMetaInfos == null)
					{
						continue;
					}
					if (eachReviewItem.ResponseMetaInfos != null)
					{
						foreach (ReviewResponseMetaInfo item in eachReviewItem.ResponseMetaInfos)
						{
							// IsCommented being null, not false, is what marks the record; records
							// with an explicit comment flag never count as legacy.
							if (item.Responded == false && item.IsCommented == null && item.ResponseId > 0)
							{
								isLegacyReview = true;
								break;
							}
						}
					}
					if (isLegacyReview)
					{
						break;
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.CheckForLegacyReview::End");
			return isLegacyReview;
		}

		/// <summary>
		/// Builds, for the given user, a map from each item to that user's response record, which
		/// is null when the user has none. Under ApproveAsPackage every item is included. Otherwise
		/// only items the user has no record for or has not responded to are included.
		/// </summary>
		private Dictionary<ReviewItemInfo, ReviewResponseMetaInfo> GetNotRespondedReviewingItems(ReviewMetaInfo reviewMetaInfo, Dictionary<ReviewItemInfo, List<ReviewResponseMetaInfo>> itemsResponsesMappings, String userId)
		{
			DebugLogger.LogDebug("ReviewRepository.GetNotRespondedReviewingItems::Start");
			Dictionary<ReviewItemInfo, ReviewResponseMetaInfo> respondingReviewItems;
			respondingReviewItems = new Dictionary<ReviewItemInfo, ReviewResponseMetaInfo>();

			if (itemsResponsesMappings != null && itemsResponsesMappings.Count > 0)
			{
				foreach (var itemResponses in itemsResponsesMappings)
				{
					ReviewItemInfo reviewingItem = itemResponses.Key;
					ReviewResponseMetaInfo responseMetaInfo = itemResponses.Value?.FirstOrDefault(r => r.ResponderId == userId);
					// Package approval includes items already answered too, presumably so the
					// whole set is answered together; their existing record is passed along.
					if (reviewMetaInfo.ApproveAsPackage)
					{
						respondingReviewItems.Add(reviewingItem, responseMetaInfo);
					}
					else if (responseMetaInfo == null || responseMetaInfo.Responded == false)
					{
						respondingReviewItems.Add(reviewingItem, responseMetaInfo);
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.GetNotRespondedReviewingItems::End");
			return respondingReviewItems;
		}

		/// <summary>
		/// Maps a response element id to the item it belongs to, using the logged-in user's first
		/// record per item that is either a pending comment or an actual response. Other users'
		/// records are ignored.
		/// </summary>
		private Dictionary<Int32, ReviewItemInfo> GetCommentedReviewingItemsAndResponseId(ReviewMetaInfo reviewMetaInfo)
		{
			DebugLogger.LogDebug("ReviewRepository.GetCommentedReviewingItemsAndResponseId::Start");
			Dictionary<Int32, ReviewItemInfo> itemResponseIds;

			itemResponseIds = new Dictionary<Int32, ReviewItemInfo>();

			if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
			{
				foreach (ReviewItemInfo item in reviewMetaInfo.Items)
				{
					if (item.ResponseMetaInfos != null)
					{
						foreach (ReviewResponseMetaInfo responseMetaInfo in item.ResponseMetaInfos)
						{
							// IsCommented is a nullable flag here, so the null check and the true
							// check are both needed; an unanswered record without a comment falls
							// through to the next branch and is skipped.
							if (responseMetaInfo.Responded == false && responseMetaInfo.IsCommented != null && responseMetaInfo.IsCommented == true && (responseMetaInfo.ResponderId == mPersistenceServer.TfsLoggedInUserInfo.Id))
							{
								// Dictionary.Add throws on a repeated key, so two items sharing
								// one ResponseId would fail here; the break keeps it to one entry
								// per item.
								itemResponseIds.Add(responseMetaInfo.ResponseId, item);
								break;
							}
							else if (responseMetaInfo.Responded == true && responseMetaInfo.ResponderId == mPersistenceServer.TfsLoggedInUserInfo.Id)
							{
								itemResponseIds.Add(responseMetaInfo.ResponseId, item);
								break;
							}
						}
					}
				}
			}

			DebugLogger.LogDebug("ReviewRepository.GetCommentedReviewingItemsAndResponseId::End");
			return itemResponseIds;
		}

		/// <summary>
		/// Loads the stored response elements listed in lstResponsesIds and brings every other
		/// response of the review into line with the new response: same description, Accepted or
		/// Rejected rating, and a fresh response time in the encrypted system info field. Changed
		/// elements are appended to the caller's list, and that list is returned.
		/// </summary>
		private List<IServerElement> UpdateResponseItems(List<IServerElement> lstElementsToSave, List<Int32> lstResponsesIds, ReviewResponseItem responseItem, Int32 requestId)
		{
			DebugLogger.LogDebug("ReviewRepository.UpdateResponseItems::Start");
			IServerElementBase[] existingResponses = mPersistenceServer.ServerElements.Get(lstResponsesIds.ToArray(), true, true, true, null, true, true);
			String currentResponseState;

			foreach (IServerElement existingResponse in existingResponses)
			{
				// skip the just saved response
				if (existingResponse != null && existingResponse.Id != requestId)
				{
					existingResponse.PartialOpen();
					currentResponseState = existingResponse.Properties["Microsoft.VSTS.Common.Rating"].Value.ToString();
					// Only responses whose rating is one of the three known values are rewritten;
					// any other rating value leaves the element untouched and unsaved.
					if (currentResponseState == CONST_RESP_NOT_GIVEN_VALUE || currentResponseState == CONST_RESP_ACCEPTED_VALUE || currentResponseState == CONST_RESP_REJECTED_VALUE)
					{
						// set the new review status - meta info is not updated for the unaffected responses, only the review and its response item is updated
						existingResponse.Description = responseItem.ResponseContent;
						// Any state other than Approved, including Comment, is stored as the
						// rejected value.
						existingResponse.Properties["Microsoft.VSTS.Common.Rating"].Value = (responseItem.ResponseState == ResponseState.Approved ? CONST_RESP_ACCEPTED_VALUE : CONST_RESP_REJECTED_VALUE);


						string sysInfoFieldValue = existingResponse.Properties[CONST_SYSTEM_INFO_FIELD].Value.ToString();
						// An unreadable or empty system info value yields null, so a new response
						// data object is started and only its time is set.
						ReviewResponseData sysInfo = GetResponseDataFromJson(sysInfoFieldValue);
						if (sysInfo != null)
						{
							sysInfo.ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
						}
						else
						{
							sysInfo = new ReviewResponseData();
							sysInfo.ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
						}
						// The value is written back encrypted in the same form that
						// GetResponseDataAsString produces.
						string sysInfoAsString = GetResponseDataAsString(sysInfo);
						existingResponse.Properties[CONST_SYSTEM_INFO_FIELD].Value = sysInfoAsString;
						lstElementsToSave.Add(existingResponse);
					}
				}
			}

			DebugLogger.LogDebug("ReviewRepository.UpdateResponseItems::End");
			return lstElementsToSave;
		}

		/// <summary>
		/// For each item the user has not answered yet, records the logged-in user's response in
		/// the item's meta info when a response element exists for it. That element is either one
		/// created while linking (dictResponses, confirmed against respWisSavedOnLinking) or one
		/// first created for a comment. The passed items are changed in place and the same list is
		/// returned.
		/// </summary>
		private List<ReviewItemInfo> SetResponseItemsMetaInfo(List<ReviewItemInfo> lstNotRespondedReviewItems, Dictionary<Int32, IServerElement> dictResponses, Dictionary<Int32, ReviewItemInfo> dicCommentedReviewingItemsAndResponseId,
								   List<IServerElement> respWisSavedOnLinking, ReviewResponseItem responseItem, List<IServerElement> lstReviewingItems)
		{
			DebugLogger.LogDebug("ReviewRepository.SetResponseItemsMetaInfo::Start");
			Int32 responseId = -1;
			Boolean containsResponses = false;
			Boolean containsCommentedResponse = false;
			IServerElement responseElement;
			ReviewResponseMetaInfo reviewResponseMetaInfo;
			foreach (ReviewItemInfo notRespondedReviewItem in lstNotRespondedReviewItems)
			{
				// With both maps empty no item can have a response, so every item is left as it
				// is.
				if (dictResponses.Count > 0 || dicCommentedReviewingItemsAndResponseId.Count > 0)
				{
					responseId = -1;
					containsResponses = false;
					containsCommentedResponse = false;
					if (dictResponses.ContainsKey(notRespondedReviewItem.ItemId))
					{
						responseElement = dictResponses[notRespondedReviewItem.ItemId];
						responseId = responseElement.Id;
						// A response found by item id is used only if it is also among the
						// elements saved while linking; otherwise the item is skipped.
						containsResponses = respWisSavedOnLinking.Exists((IServerElement serverElement) => serverElement.Id == responseElement.Id);
					}
					else
					{
						// FirstOrDefault on a dictionary returns a default pair when nothing
						// matches, so responseId becomes 0 in that case; the ContainsValue check
						// below decides whether it is used.
						responseId = dicCommentedReviewingItemsAndResponseId.FirstOrDefault(item => item.Value == notRespondedReviewItem).Key;
						if (dicCommentedReviewingItemsAndResponseId.ContainsValue(notRespondedReviewItem))
						{
							// even if not of reponse element, it means commenting has been a prime driver to create response element
							containsCommentedResponse = true;
							containsResponses = true; // just to allow to enter non-existing
						}
					}

					if (containsResponses)
					{
						// The reviewing element supplies the revision and update id that the
						// response was given against.
						IServerElement reviewingSE = lstReviewingItems.Find((IServerElement item) => item.Id == notRespondedReviewItem.ItemId);
						if (notRespondedReviewItem.ResponseMetaInfos == null)
						{
							reviewResponseMetaInfo = new ReviewResponseMetaInfo();
							reviewResponseMetaInfo.Responded = true;
							reviewResponseMetaInfo.ResponseId = responseId;
							reviewResponseMetaInfo.ResponderId = mPersistenceServer.TfsLoggedInUserInfo.Id;
							reviewResponseMetaInfo.ResponderInfo = mPersistenceServer.TfsLoggedInUserInfo;
							// Comment and any other non-Approved state are recorded as Rejected;
							// the revision is captured only for real Approved or Rejected answers.
							reviewResponseMetaInfo.ResponderRating = responseItem.ResponseState == ResponseState.Approved ? ResponseState.Approved : ResponseState.Rejected;
							if (responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected)
							{
								reviewResponseMetaInfo.ReviewingItemResponseRev = reviewingSE.Revision;
								reviewResponseMetaInfo.ReviewingItemResponseUpdateId = reviewingSE.UpdateId;
							}
							notRespondedReviewItem.ResponseMetaInfos = new List<ReviewResponseMetaInfo> { reviewResponseMetaInfo };
						}
						else
						{
							// A comment already created a record for this user, so that record is
							// completed in place instead of adding a second one.
							if (containsCommentedResponse)
							{
								foreach (ReviewResponseMetaInfo responseMetaInfo in notRespondedReviewItem.ResponseMetaInfos)
								{
									if (responseMetaInfo != null && responseMetaInfo.ResponderId == mPersistenceServer.TfsLoggedInUserInfo.Id)
									{
										responseMetaInfo.Responded = true;
										responseMetaInfo.ResponseId = responseId;
										responseMetaInfo.ResponderId = mPersistenceServer.TfsLoggedInUserInfo.Id;
										responseMetaInfo.ResponderInfo = mPersistenceServer.TfsLoggedInUserInfo;
										//Version check has been added to set proper rating on updated article while sharing ResponseMetaData 
										responseMetaInfo.ResponderRating = responseItem.ResponseState == ResponseState.Approved ? ResponseState.Approved : ResponseState.Rejected;
										if (responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected)
										{
											responseMetaInfo.ReviewingItemResponseRev = reviewingSE.Revision;
											responseMetaInfo.ReviewingItemResponseUpdateId = reviewingSE.UpdateId;
										}
										break;
									}
								}
								// Skips the append below; without it the commented item would get
								// a duplicate record.
								continue;
							}

							// The item already has other responders' records, so the user's record
							// is appended to them.
							reviewResponseMetaInfo = new ReviewResponseMetaInfo();
							reviewResponseMetaInfo.Responded = true;
							reviewResponseMetaInfo.ResponseId = responseId;
							reviewResponseMetaInfo.ResponderId = mPersistenceServer.TfsLoggedInUserInfo.Id;
							reviewResponseMetaInfo.ResponderInfo = mPersistenceServer.TfsLoggedInUserInfo;
							reviewResponseMetaInfo.ResponderRating = responseItem.ResponseState == ResponseState.Approved ? ResponseState.Approved : ResponseState.Rejected;
							if (responseItem.ResponseState == ResponseState.Approved || responseItem.ResponseState == ResponseState.Rejected)
							{
								reviewResponseMetaInfo.ReviewingItemResponseRev = reviewingSE.Revision;
								reviewResponseMetaInfo.ReviewingItemResponseUpdateId = reviewingSE.UpdateId;
							}
							notRespondedReviewItem.ResponseMetaInfos.Add(reviewResponseMetaInfo);
						}
					}
				}
			}
			DebugLogger.LogDebug("ReviewRepository.SetResponseItemsMetaInfo::End");
			return lstNotRespondedReviewItems;
		}

		/// <summary>
		/// Picks the reviewing elements whose comment-created response now counts as the logged-in
		/// user's response and whose save did not fail, and adds them to reviewingElementsToSave,
		/// which is also returned. Records that SetResponseItemsMetaInfo marked as responded pass
		/// the Responded test here.
		/// </summary>
		private List<IServerElement> GetReviewingItemsHasResponseCreatedOnComment(Dictionary<Int32, ReviewItemInfo> dicCommentedReviewingItemsAndResponseId, List<IServerElement> reviewingElementsToSave, List<IServerElement> lstReviewingServerElements, List<OperationResult> lstFailed)
		{
			DebugLogger.LogDebug("ReviewRepository.GetReviewingItemsHasResponseCreatedOnComment::Start");
			Boolean hasReponseCreatedOnComment;
			foreach (var item in dicCommentedReviewingItemsAndResponseId)
			{
				ReviewItemInfo reviewItemInfo = item.Value;
				IServerElement reviewItemSE = null;
				hasReponseCreatedOnComment = false;
				if (reviewItemInfo != null && reviewItemInfo.ResponseMetaInfos != null)
				{
					foreach (ReviewResponseMetaInfo responseMetaInfo in reviewItemInfo.ResponseMetaInfos)
					{
						if (responseMetaInfo != null && responseMetaInfo.Responded == true && responseMetaInfo.ResponderId == mPersistenceServer.TfsLoggedInUserInfo.Id)
						{
							// A failed operation is matched through its Tag, read as a server
							// element, against the response id; a match means the response was not
							// stored, so the item is not saved.
							hasReponseCreatedOnComment = !lstFailed.Exists((OperationResult result) => (result.Tag as IServerElement).Id == responseMetaInfo.ResponseId);
							break;
						}
					}
					if (hasReponseCreatedOnComment)
					{
						//get altered reviewing item object here from queue
						reviewItemSE = lstReviewingServerElements.Find((IServerElement serverElement) => serverElement.Id == reviewItemInfo.ItemId);
						// The element is taken from lstReviewingServerElements, the already
						// changed copy, so a missing element is skipped.
						if (reviewItemSE != null)
						{
							reviewingElementsToSave.Add(reviewItemSE);
						}
					}
				}
			}

			DebugLogger.LogDebug("ReviewRepository.GetReviewingItemsHasResponseCreatedOnComment::End");
			return reviewingElementsToSave;
		}

		/// <summary>
		/// Produces the stored meta info string: JSON with a space after each comma before a quote,
		/// encrypted, then wrapped with the list of stakeholder and approver ids. If a step throws,
		/// the error is logged and the last completed value is returned, which is empty when
		/// serialization itself fails.
		/// </summary>
		private String GetMetaInfoAsString(ReviewMetaInfo reviewMetaInfo)
		{
			DebugLogger.LogDebug("ReviewRepository.GetMetaInfoAsString::Start");
			String metaInfoStr = String.Empty;
			try
			{
				metaInfoStr = JsonConvert.SerializeObject(reviewMetaInfo);
				// Example: {"a":1,"b":2} becomes {"a":1, "b":2}; any comma followed directly by a
				// quote, including one inside a string value, gets the space.
				metaInfoStr = metaInfoStr.Replace(",\"", ", \"");
				// GetMetaInfoFromJson and GetResponseDataAsString use the same parameters, so
				// changing them here alone would make stored meta info unreadable.
				metaInfoStr = CommonUtility.EncryptString(metaInfoStr, "<pass-phrase>",
													"<salt-value>", "MD5",
													3, "<init-vector-16>",
													256);


				// Stakeholder ids come first, then approver ids; null users are dropped and a user
				// in both lists appears twice.
				List<String> UserIds = new List<String>();
				if (reviewMetaInfo.StakeHolders != null)
				{
					UserIds.AddRange(reviewMetaInfo.StakeHolders.Where(user => user != null).Select(user => user.Id).ToList());
				}
				if (reviewMetaInfo.Approvers != null)
				{
					UserIds.AddRange(reviewMetaInfo.Approvers.Where(user => user != null).Select(user => user.Id).ToList());
				}
				// The id list is stored unencrypted beside the encrypted meta info, and the id
				// list is itself serialized into a string inside the wrapper.
				metaInfoStr = CommonUtility.Serialize(new ReviewMainMetaInfo() { ReviewMetaInfo = metaInfoStr, UserIds = CommonUtility.Serialize(UserIds) });


			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
			}
			DebugLogger.LogDebug(metaInfoStr);
			DebugLogger.LogDebug("ReviewRepository.GetMetaInfoAsString::End");
			return metaInfoStr;
		}

		/// <summary>
		/// Reads meta info in either stored form: plain JSON, or the encrypted wrapper that
		/// GetMetaInfoAsString produces. Returns null when anything fails, including a null input.
		/// </summary>
		private ReviewMetaInfo GetMetaInfoFromJson(String json)
		{
			DebugLogger.LogDebug("ReviewRepository.GetMetaInfoFromJson::Start");
			ReviewMetaInfo metaInfo = null;
			try
			{
				// String.Contains is case-sensitive, so plain JSON must carry all four property
				// names exactly as written; if any one is missing the text is treated as the
				// encrypted wrapper.
				if (json.Contains("dueDate") == false || json.Contains("items") == false || json.Contains("approvers") == false || json.Contains("reAuthRequired") == false)
				{
					// The wrapper may arrive HTML-encoded, so it is decoded before its encrypted
					// meta info is taken out and decrypted.
					String xmlDecodedJson = WebUtility.HtmlDecode(json);
					json = CommonUtility.DecryptString((CommonUtility.Deserialize<ReviewMainMetaInfo>(xmlDecodedJson)).ReviewMetaInfo, "<pass-phrase>",
				   "<salt-value>", "MD5",
				   3, "<init-vector-16>",
				   256);
				}

				DebugLogger.LogDebug(json);
				// Decoding is applied to both forms, so entities such as &quot; in stored plain
				// JSON still parse.
				json = WebUtility.HtmlDecode(json);
				metaInfo = JsonConvert.DeserializeObject<ReviewMetaInfo>(json);
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
			}
			DebugLogger.LogDebug("ReviewRepository.GetMetaInfoFromJson::End");
			return metaInfo;
		}

		/// <summary>
		/// Looks up the given user's response record on the item with reviewingItemId. Returns null
		/// when the user has no record there.
		/// </summary>
		private ReviewResponseMetaInfo GetResponseMetaInfo(ReviewMetaInfo reviewMetaInfo, String userId, Int32 reviewingItemId)
		{
			DebugLogger.LogDebug("ReviewRepository.GetResponseMetaInfo::Start");
			ReviewResponseMetaInfo responseMetaInfo = null;
			if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
			{
				foreach (ReviewItemInfo item in reviewMetaInfo.Items)
				{
					if (item != null && item.ResponseMetaInfos != null && (item.ItemId == reviewingItemId))
					{
						foreach (ReviewResponseMetaInfo resMetaInfo in item.ResponseMetaInfos)
						{
							if (resMetaInfo.ResponderId != userId)
							{
								continue;
							}
							responseMetaInfo = resMetaInfo;
							break;
						}
						// The search stops at the first item with that id and a record list, even
						// when the user is not in it; items with that id but no list are passed
						// over.
						break;
					}
				}
			}

			DebugLogger.LogDebug("ReviewRepository.GetResponseMetaInfo::End");
			return responseMetaInfo;
		}


		/// <summary>
		/// Looks up a response record by its response element id across all items.
		/// </summary>
		private ReviewResponseMetaInfo GetResponseMetaInfo(ReviewMetaInfo reviewMetaInfo, Int32 responseId)
		{
			DebugLogger.LogStart("ReviewRepository", "GetResponseMetaInfo");
			ReviewResponseMetaInfo responseMetaInfo = null;
			if (reviewMetaInfo != null && reviewMetaInfo.Items != null)
			{
				foreach (ReviewItemInfo item in reviewMetaInfo.Items)
				{
					if (item.ResponseMetaInfos != null)
					{
						foreach (ReviewResponseMetaInfo resMetaInfo in item.ResponseMetaInfos)
						{
							if (resMetaInfo.ResponseId != responseId)
							{
								continue;
							}
							// The break leaves only the inner loop, so later items are still
							// searched and a later match replaces an earlier one; if items A and B
							// both hold id 7, B's record is returned.
							responseMetaInfo = resMetaInfo;
							break;
						}
					}
				}
			}
			DebugLogger.LogEnd("ReviewRepository", "GetResponseMetaInfo");

			return responseMetaInfo;
		}



		/// <summary>
		/// Serializes and encrypts response data the same way as meta info but without the user-id
		/// wrapper. On failure it returns the empty string or the unencrypted JSON, depending on
		/// which step threw.
		/// </summary>
		private String GetResponseDataAsString(ReviewResponseData reviewResponseData)
		{
			DebugLogger.LogDebug("ReviewRepository.GetResponseDataAsString::Start");
			String systemInfoStr = String.Empty;
			try
			{
				systemInfoStr = JsonConvert.SerializeObject(reviewResponseData);
				systemInfoStr = systemInfoStr.Replace(",\"", ", \"");
				systemInfoStr = CommonUtility.EncryptString(systemInfoStr, "<pass-phrase>",
													"<salt-value>", "MD5",
													3, "<init-vector-16>",
													256);
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
			}
			DebugLogger.LogDebug(systemInfoStr);
			DebugLogger.LogDebug("ReviewRepository.GetResponseDataAsString::End");
			return systemInfoStr;
		}

		/// <summary>
		/// Adds the new response to response data, creating the data when null, and returns it. A
		/// comment is appended to the comment list with the logged-in user's display name and a UTC
		/// timestamp.
		/// </summary>
		private ReviewResponseData GetResponseDataObjectValues(ReviewResponseData responseData, ReviewResponseItem responseItem)
		{
			DebugLogger.LogDebug("ReviewRepository.GetResponseDataObjectValues::Start");
			responseData = responseData ?? new ReviewResponseData();

			if (responseItem.ResponseState == ResponseState.Comment)
			{
				responseData.Comments = responseData.Comments ?? new List<ReviewResponseItem>();
				responseData.Comments.Add(new ReviewResponseItem() { Responder = mPersistenceServer.TfsLoggedInUserInfo.DisplayName, ResponseContent = responseItem.ResponseContent, ResponseState = ResponseState.Comment, ResponderIsApprover = responseItem.ResponderIsApprover, ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) });
			}
			else
			{
				// For an Approved or Rejected answer only the time is refreshed; the response text
				// is not kept in this object.
				responseData.ResponseTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
			}
			DebugLogger.LogDebug("ReviewRepository.GetResponseDataObjectValues::End");
			return responseData;
		}

		#endregion
	}
}
