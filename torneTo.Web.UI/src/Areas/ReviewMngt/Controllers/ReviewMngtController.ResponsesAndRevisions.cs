/*
 * Serves the review discussion popup and the JSON endpoints behind a review's response list, a
 * work item's revision and update pickers, and the response-tab filter fields.
 * PopulateReviewResponse fetches a reviewer's responses, fills in display fields (image URL, time
 * tooltip, relative time, sanitized content) and returns them as a Kendo data source result. The
 * revision and update endpoints either load lists afresh or read the copy kept in session, then
 * pass them through MergeRevisionRangeInfo or MergeUpdateRangeInfo. Those merges sort newest first
 * and label the latest, last reviewed and last approved entries from per-work-item status info
 * held in session. The session-reading endpoints see only what the loading endpoints stored, and
 * the filter fields are cached in session per review id.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using torneTo.Web.UI.RequirementToolKit.Models;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Security;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
	public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
	{
		#region PlaceHolderMethods

		#region Get Full Popup View

		/// <summary>
		/// Review Discussion partial view (popup in full screen)
		/// </summary>
		/// <returns></returns>
		public ActionResult ReviewDiscussion()
		{
			// Renders the partial view named after the action with no model; its data arrives
			// later through the JSON actions below.
			return PartialView();
		}

		#endregion

		#region Response Operations

		/// <summary>
		/// Populate the Response in reverse chronoliogical order of a Review
		/// </summary>
		/// <param name="request">Data source request</param>
		/// <param name="reqReviewItemId">Request review item id</param>
		/// <param name="reviewItemId">Review item id</param>
		/// <param name="isWorkItemFieldsResponseMetaInfo">Whether work item field responses are included</param>
		/// <returns>Response</returns>
		public ActionResult PopulateReviewResponse([DataSourceRequest] DataSourceRequest request, string reqReviewItemId, string reviewItemId, bool isWorkItemFieldsResponseMetaInfo = false)
		{
			// Flow: validate both ids, fetch responses, build display items in newest-id-first
			// order, append per-field comment items, optionally re-sort everything by timestamp,
			// then let Kendo page, sort and filter the list.
			DebugLogger.LogDebug("ReviewMngtController.PopulateReviewResponse(): Start");

			// Both ids are required; a missing one yields a null result rather than a JSON error
			// payload.
			if (string.IsNullOrEmpty(reqReviewItemId) || string.IsNullOrEmpty(reviewItemId))
			{
				DebugLogger.LogDebug("Request Review item or Review item id is null for getting responses");
				DebugLogger.LogDebug("ReviewMngtController.PopulateReviewResponse(): End");
				return null;
			}

			// Convert.ToInt32 throws on non-numeric text, so callers must pass digit strings; only
			// null or empty is screened above.
			var requestReviewItemId = Convert.ToInt32(reqReviewItemId);
			var reviewerItemId = Convert.ToInt32(reviewItemId);
			// Date pattern, time zone offset and time-stamp setting are read once here and reused
			// for every tooltip built in the loop.
			string formatExpression = GetDateTimePattern();
			float timeZoneOffsetByUtcSetting = GetTimeZoneOffsetByUtcSetting();
			bool isTimeStampShown = GetTimeStampShowSetting();
			List<ReviewResponseListItem> listResponse = new List<ReviewResponseListItem>();
			List<ReviewResponseListItem> listWorkItemFieldResponse = new List<ReviewResponseListItem>();

			List<ReviewResponseListItem> populateReviewResponse = new List<ReviewResponseListItem>();
			// Blocks on the task's Result, so the action waits synchronously for the fetch to
			// finish.
			populateReviewResponse = GetReviewResponseDetail(requestReviewItemId, reviewerItemId, isWorkItemFieldsResponseMetaInfo).Result;

			// A null list marks a failed fetch; the last recorded exception, if any, is turned
			// into the Errors text of an otherwise empty data source result.
			if (populateReviewResponse == null)
			{
				string errMessage = string.Empty;
				if (mLastExceptionOccured != null)
				{
					errMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
				}
				DebugLogger.LogDebug("ReviewMngtController.PopulateReviewResponse(): End");
				return Json(new DataSourceResult { Errors = errMessage });
			}
			
			// Descending ResponseItemId puts the highest id first, so without the later time sort
			// the grid shows the most recently created responses on top.
			foreach (var response in populateReviewResponse.OrderByDescending(x => x.ResponseItemId).ToList())
            {
				if (response != null)
				{
					// A response with comments has two roles: with the flag set, each comment
					// becomes its own item, and the response itself is kept only in one of the
					// three iteration-statement states.
					if (response.ResponseComments != null && response.ResponseComments.Count > 0)
					{
						var numComments = response.ResponseComments.Count;
						if (isWorkItemFieldsResponseMetaInfo)
						{
							// Walks the comments from last to first, so for comments [a, b, c] the
							// items are added as c, b, a, newest first within this response.
							for (int iCommentIdx = (numComments - 1); iCommentIdx >= 0; iCommentIdx--)
							{
								var commentResponseItem = response.ResponseComments[iCommentIdx];
								var singleResponse = new ReviewResponseListItem();

								// The profile image is served through the Base controller's
								// GetTfsUserProfileImage action, keyed by the responder's account
								// name and the current UI guid.
								singleResponse.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { imageUri = "", userEmailAddress = UIUtility.GetValidUserAccountName(commentResponseItem.Responder), uiGuid = GetCurrentUiGuid() });
								DateTime responseTime;
								// Timestamps that parse with the invariant culture get a formatted
								// tooltip in the configured pattern and time zone; any other text
								// falls back to GetTimePeriodToolTip.
								if (DateTime.TryParse(commentResponseItem.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseTime))
								{
									singleResponse.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseTime, formatExpression, timeZoneOffsetByUtcSetting, false, isTimeStampShow: isTimeStampShown);
								}
								else
								{
									singleResponse.TimePhraseTootip = GetTimePeriodToolTip(commentResponseItem.ResponseTime);
								}
								// The raw timestamp is kept in ActualResponseTime before
								// ResponseTime is replaced by relative wording, because the final
								// sort needs the raw form.
								singleResponse.ActualResponseTime = commentResponseItem.ResponseTime;
								singleResponse.ResponseTime = TimePeriodCalculator(commentResponseItem.ResponseTime, "commented", "ago", " ");
								// Content is HTML-decoded first so SanitizeInput sees the real
								// markup, not its entity-escaped form.
								singleResponse.ResponseContent = SecurityHelper.SanitizeInput(HttpUtility.HtmlDecode(commentResponseItem.ResponseContent));
								singleResponse.ResponderIsApprover = commentResponseItem.ResponderIsApprover;
								singleResponse.ResponseState = commentResponseItem.ResponseState;
								singleResponse.Responder = commentResponseItem.Responder;
								listWorkItemFieldResponse.Add(singleResponse);
							}
						}
						// Only removed, approved and modification-request iteration statements
						// enter the main list; a response with comments in any other state adds
						// nothing beyond its comment items.
						if (response.ResponseState == Common.ResponseState.RemovedIterationStatement || response.ResponseState == Common.ResponseState.ApprovedIterationStatement || response.ResponseState == Common.ResponseState.ModificationRequestIterationStatement)
						{
							response.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { imageUri = "", userEmailAddress = UIUtility.GetValidUserAccountName(response.Responder), uiGuid = GetCurrentUiGuid() });
							DateTime responseTime;
							if (DateTime.TryParse(response.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseTime))
							{
								response.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseTime, formatExpression, timeZoneOffsetByUtcSetting, false, isTimeStampShow: isTimeStampShown);
							}
							else
							{
								response.TimePhraseTootip = GetTimePeriodToolTip(response.ResponseTime);
							}
							response.ActualResponseTime = response.ResponseTime;
							// ResponseTime is overwritten in place on the fetched object, so this
							// item's original timestamp survives only in ActualResponseTime.
							response.ResponseTime = TimePeriodCalculator(response.ResponseTime, "commented", "ago", " ");
							response.ResponseContent = HttpUtility.HtmlEncode(SecurityHelper.SanitizeInput(HttpUtility.HtmlDecode(response.ResponseContent)));
							// Marks the response as the viewer's own when the responder matches
							// the logged-in user's display name.
							response.CurrentUserResponded = (response.Responder == LoginUserInfo.DisplayName) && !string.IsNullOrEmpty(response.ResponseState.ToString());
							// A null custom state becomes an empty string so the client always
							// receives a string.
							response.ResponseCustomState = string.IsNullOrEmpty(response.ResponseCustomState) ? string.Empty : response.ResponseCustomState;
							listResponse.Add(response);
						}
					}
					else if (response.ResponseState == Common.ResponseState.RemovedIterationStatement || response.ResponseState == Common.ResponseState.ApprovedIterationStatement || response.ResponseState == Common.ResponseState.ModificationRequestIterationStatement)
					{
						response.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { imageUri = "", userEmailAddress = UIUtility.GetValidUserAccountName(response.Responder), uiGuid = GetCurrentUiGuid() });
						DateTime responseTime;
						if (DateTime.TryParse(response.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseTime))
						{
							response.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseTime, formatExpression, timeZoneOffsetByUtcSetting, false, isTimeStampShow: isTimeStampShown);
						}
						else
						{
							response.TimePhraseTootip = GetTimePeriodToolTip(response.ResponseTime);
						}
						response.ActualResponseTime = response.ResponseTime;
						response.ResponseTime = TimePeriodCalculator(response.ResponseTime, "commented", "ago", " ");
						response.ResponseContent = SecurityHelper.SanitizeInput(HttpUtility.HtmlDecode(response.ResponseContent));
						response.CurrentUserResponded = (response.Responder == LoginUserInfo.DisplayName) && !string.IsNullOrEmpty(response.ResponseState.ToString());
						response.ResponseCustomState = string.IsNullOrEmpty(response.ResponseCustomState) ? string.Empty : response.ResponseCustomState;
						listResponse.Add(response);
					}
				}
			}
			// Comment items go after the statement items; when the flag is off this list is empty,
			// so the id-based order stands.
			listResponse.AddRange(listWorkItemFieldResponse);
			if (isWorkItemFieldsResponseMetaInfo)
			{
				// With field comments included, all items are re-ordered by actual time, newest
				// first. Each ActualResponseTime must match MM/dd/yyyy HH:mm:ss exactly, or
				// ParseExact throws.
				listResponse = listResponse.OrderByDescending(obj => DateTime.ParseExact(obj.ActualResponseTime, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)).ToList();
			}
			// Applies the grid's paging, sorting, filtering and grouping from the request to the
			// built list.
			var result = listResponse.ToDataSourceResult(request);
			var jsonResult = Json(result);
			// Lifts the serializer's length limit so long response lists are not rejected during
			// serialization.
			jsonResult.MaxJsonLength = int.MaxValue;
			DebugLogger.LogDebug("ReviewMngtController.PopulateReviewResponse(): End");
			return jsonResult;
		}

		#endregion
				

		/// <summary>
		/// Get all revision info for current review workitem
		/// </summary>
		/// <param name="workItemId">Work Item Id</param>
		/// <returns>Revision Information</returns>
		public JsonResult GetAllRevisionInfoAgainstWorkitem(int workItemId)
		{
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(GetAllRevisionInfoAgainstWorkitem));
			// Only negative ids are rejected; zero passes through to the lookup.
			if (workItemId < 0)
			{
				DebugLogger.LogDebug("Workitem id is null for getting revisions of Work Item");
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllRevisionInfoAgainstWorkitem));
				var jsonResultEmpty = Json(new { result = "", Success = false }, JsonRequestBehavior.AllowGet);
				jsonResultEmpty.MaxJsonLength = int.MaxValue;
				return jsonResultEmpty;
			}

			//Pull Revision Info for work item from database
			RevisionInfoCollection revisionInfoCollection = GetAllRevisionInfoOfWorkitem(workItemId);
			// Stays null when no revisions are found, so the client then gets Success true with a
			// null result rather than an empty array.
			List<RevisionInfo> revisionInfoList = null;

			//Merge Revision Info with history
			if (revisionInfoCollection != null && revisionInfoCollection.Count > 0)
			{
				// Besides sorting and labelling, the merge records the latest revision number in
				// the work item's status session.
				revisionInfoList = MergeRevisionRangeInfo(workItemId, revisionInfoCollection);

				// Update/set session variable
				SetRevisionRangeInfoSession(workItemId, revisionInfoList);
			}

			// AllowGet lets the client call this JSON endpoint with a plain GET request.
			var jsonResult = Json(new { result = revisionInfoList, Success = true }, JsonRequestBehavior.AllowGet);
			jsonResult.MaxJsonLength = int.MaxValue;
			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllRevisionInfoAgainstWorkitem));
			return jsonResult;
		}

		/// <summary>
		/// Get all update info for current review workitem
		/// </summary>
		/// <param name="workItemId">Work Item Id</param>
		/// <returns>update Information</returns>
		public JsonResult GetAllUpdateInfoAgainstWorkitem(int workItemId, bool fetchedLatest = false, bool isSmartView = false)
		{
			// Mirrors GetAllRevisionInfoAgainstWorkitem for update ids, passing fetchedLatest and
			// isSmartView through to the lookup.
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(GetAllUpdateInfoAgainstWorkitem));
			//Check if work item is valid and initialize revision fields
			if (workItemId < 0)
			{
				DebugLogger.LogDebug("Workitem id is null for getting updates of Work Item");
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllUpdateInfoAgainstWorkitem));
				var jsonResultEmpty = Json(new { result = "", Success = false }, JsonRequestBehavior.AllowGet);
				jsonResultEmpty.MaxJsonLength = int.MaxValue;
				return jsonResultEmpty;
			}

			//Pull Revision Info for work item from database
			UpdateIdInfoCollection updateInfoCollection = GetAllUpdateInfoOfWorkitem(workItemId, fetchedLatest, isSmartView);
			// Starts as an empty list, so a work item with no updates returns an empty array, not
			// null.
			List<UpdateIdInfo> updateInfoList = new List<UpdateIdInfo>();

			//Merge Revision Info with history
			if (updateInfoCollection != null && updateInfoCollection.Count > 0)
			{
				// MergeUpdateRangeInfo does not store the range itself; the session write below is
				// what makes the list available to GetAllUpdatesInfoAgainstWorkitemFromSession.
				updateInfoList = MergeUpdateRangeInfo(workItemId, updateInfoCollection);

				// Update/set session variable
				SetUpdateRangeInfoSession(workItemId, updateInfoList);
			}

			var jsonResult = Json(new { result = updateInfoList, Success = true }, JsonRequestBehavior.AllowGet);
			jsonResult.MaxJsonLength = int.MaxValue;
			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllUpdateInfoAgainstWorkitem));
			return jsonResult;
		}

		/// <summary>
		/// Builds the response-tab filter fields for a review, reusing the session copy when it
		/// belongs to the same review. Configuration actions are reapplied on every call, while the
		/// review's own actions are fetched only on refresh or the first time.
		/// </summary>
		public JsonResult GetAllResponseTabFilterFields(string reviewID, bool isRefresh)
		{
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(GetAllResponseTabFilterFields));
			if (string.IsNullOrEmpty(reviewID))
			{
				DebugLogger.LogDebug("Review id is null for getting filter fileds");
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllResponseTabFilterFields));
				var jsonResultEmpty = Json(new { result = "", Success = false }, JsonRequestBehavior.AllowGet);
                jsonResultEmpty.MaxJsonLength = int.MaxValue;
                return jsonResultEmpty;
			}

			int reviewid = 0;
			// Non-numeric text leaves reviewid at 0, which is then used as the review id for
			// lookups and caching.
			int.TryParse(reviewID, out reviewid);
			List<string> responseResult = new List<string>();
			bool isResponseActionRefreshed = false;
			if (isRefresh)
			{
				// Reloads the admin-panel custom state collection; its return value is discarded.
				_ = GetResponseCustomStateCollectionFromAdminPanel(CONST_RESPONSE_CUSTOM_STATE_KEY).Result;
				// On refresh the review's custom states are fetched now, and the flag below makes
				// them replace whatever the cached filter holds.
				responseResult = GetResponseCustomStatesOfReviewFromServer(reviewid).Result;
				isResponseActionRefreshed = true;
			}

			// The session holds one filter object at a time; requesting another review replaces it
			// with a fresh one.
			var responseActionFilterFields = this.ReviewResponseFieldFilterSession;
			if (responseActionFilterFields != null && responseActionFilterFields.ReviewId == reviewid)
			{
				// here we are treating configuration data as "unchangeable" during ter life cycle. Hence not refershing every time
				responseActionFilterFields.SetResponseActionsOfConfiguration(ResponseCustomStatesInfo);
			}
			else
			{
				// it could be a new entry
				responseActionFilterFields = new ReviewResponseFieldFilter();
				// Tagging the new filter with its review id lets the next call for the same review
				// reuse it.
				responseActionFilterFields.ReviewId = reviewid;
				responseActionFilterFields.SetResponseActionsOfConfiguration(ResponseCustomStatesInfo);
			}

			// Response actions
			if (isResponseActionRefreshed)
			{
				// Refreshed actions replace the review's actions and mark them fetched, so later
				// calls skip the server.
				responseActionFilterFields.SetResponseActionsOfReview(responseResult);
				responseActionFilterFields.IsResponseActionsOfReviewFetched = true;
			}
			else if (!responseActionFilterFields.IsResponseActionsOfReviewFetched) // only first time
			{
				// Without refresh, the server is queried only while the cached filter has not yet
				// been filled, for example right after switching reviews.
				responseResult = GetResponseCustomStatesOfReviewFromServer(reviewid).Result;
				responseActionFilterFields.SetResponseActionsOfReview(responseResult);
				responseActionFilterFields.IsResponseActionsOfReviewFetched = true;
			}

			// Written back every call so both the configuration actions and the fetched flag
			// persist for the next request.
			this.ReviewResponseFieldFilterSession = responseActionFilterFields; // saving it to session

			var jsonResult = Json(new { result = responseActionFilterFields, Success = true }, JsonRequestBehavior.AllowGet);
			jsonResult.MaxJsonLength = int.MaxValue;
			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllResponseTabFilterFields));
			return jsonResult;
		}

		/// <summary>
		/// Merge Revisions with history
		/// </summary>
		/// <param name="revisionInfo">Revision Info</param>
		/// <returns>Revision Info</returns>
		private List<RevisionInfo> MergeRevisionRangeInfo(int workItemId, List<RevisionInfo> revisionInfo)
		{
			// Sorts revisions newest first and labels them: the top entry as latest, and the
			// entries matching the session's last reviewed and last approved revisions. It also
			// records the latest revision number in the work item's status session and stores the
			// labelled list as the range session.
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(MergeRevisionRangeInfo));
			//Check if revision collection is empty
			if (revisionInfo == null || revisionInfo.Count == 0)
			{
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(MergeRevisionRangeInfo));
				return revisionInfo;
			}

			//Assign default empty/null status to revision list
			foreach (RevisionInfo revInfo in revisionInfo)
			{
				// Clearing every label first drops labels from an earlier merge of the same
				// session list, so only current positions carry a status.
				if (revInfo != null)
				{
					revInfo.ReviewStatus = string.Empty;
				}

			}

			// sorting revision in descending order as the selected big number will be showing in the first i.e., position '0' always and newly added number will be added as top priority in the drop down list.
			revisionInfo = revisionInfo.OrderByDescending(rev => rev.RevisionNumber).ToList();

			//Latest revision being present at position zero
			revisionInfo[0].ReviewStatus = revisionInfo[0].RevisionNumber + " (Latest Revision)";

			//Get revision response status of work item from session and initialize latest revision number
			RevisionResponseStatusInfo statusInfo = GetRevisionResponseInfoSession(workItemId);

			//Initialize default policies if not present in history and assign 
			if (statusInfo == null || statusInfo.WorkitemId != workItemId)
			{
				statusInfo = new RevisionResponseStatusInfo();
			}

			statusInfo.WorkitemId = workItemId;
			// Taken from the sorted list, so it is the largest revision number present.
			statusInfo.LatestRevisionNumber = revisionInfo[0].RevisionNumber;
			SetRevisionResponseInfoSession(workItemId, statusInfo);


			//Finding new positions and assigning values to Last Review Response Type / Last Review Response Status field
			int positionIndex;
			// When one revision is both last reviewed and last approved, it gets a single combined
			// label. If it is also the latest, that label replaces "(Latest Revision)".
			if (statusInfo.LastReviewedRevision == statusInfo.LastApprovedRevision && statusInfo.LastApprovedRevision > 0)
			{
				positionIndex = revisionInfo.FindIndex(x => x.RevisionNumber == statusInfo.LastApprovedRevision);
				if (positionIndex > -1)
				{
					// Removing and reinserting at the same index keeps the sort order; only the
					// label text changes.
					RevisionInfo revInfo = revisionInfo[positionIndex];
					revisionInfo.RemoveAt(positionIndex);
					revInfo.ReviewStatus = revInfo.RevisionNumber + " (Last Approved/Last Reviewed)";
					// The revision goes back to its old index, which always lies within the list
					// after removal. For [5,4] with revision 5 marked, removing index 0 leaves [4],
					// and Insert at 0 gives [5,4].
					if (positionIndex <= revisionInfo.Count)
					{
						revisionInfo.Insert(positionIndex, revInfo);
					}
					else
					{
						revisionInfo.Add(revInfo);
					}
				}
			}
			else
			{

				//Check if last approved position exists and move it up in revision list
				//in this case Review should be assigned first cause latest revision can be either Reviewed/Approved
				
				if (statusInfo.LastReviewedRevision > 0)
				{
					positionIndex = revisionInfo.FindIndex(x => x.RevisionNumber == statusInfo.LastReviewedRevision);
					if (positionIndex > -1)
					{
						RevisionInfo revInfo = revisionInfo[positionIndex];
						revisionInfo.RemoveAt(positionIndex);
						revInfo.ReviewStatus = revInfo.RevisionNumber + " (Last Reviewed)";
						if (positionIndex <= revisionInfo.Count)
						{
							revisionInfo.Insert(positionIndex, revInfo);
						}
						else
						{
							revisionInfo.Add(revInfo);
						}
					}
				}

				// If the last approved revision is the latest one, its latest label is overwritten
				// by "(Last Approved)".
				if (statusInfo.LastApprovedRevision > 0)
				{
					positionIndex = revisionInfo.FindIndex(x => x.RevisionNumber == statusInfo.LastApprovedRevision);
					if (positionIndex > -1)
					{
						RevisionInfo revInfo = revisionInfo[positionIndex];
						revisionInfo.RemoveAt(positionIndex);
						revInfo.ReviewStatus = revInfo.RevisionNumber + " (Last Approved)";
						if (positionIndex <= revisionInfo.Count)
						{
							revisionInfo.Insert(positionIndex, revInfo);
						}
						else
						{
							revisionInfo.Add(revInfo);
						}
					}
				}
			}
			

			// Update/set session variable
			SetRevisionRangeInfoSession(workItemId, revisionInfo);

			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(MergeRevisionRangeInfo));
			return revisionInfo;
		}

		/// <summary>
		/// Merge Updates with history
		/// </summary>
		/// <param name="updateInfos">UpdateInfo List</param>
		/// <returns>UpdateInfo List</returns>
		private List<UpdateIdInfo> MergeUpdateRangeInfo(int workItemId, List<UpdateIdInfo> updateInfos)
		{
			// Applies the same labelling as MergeRevisionRangeInfo to update ids, with "(Latest
			// Version)" for the top entry. It updates the update-status session but leaves storing
			// the list to its callers.
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(MergeUpdateRangeInfo));
			//Check if update collection is empty
			if (updateInfos == null || updateInfos.Count == 0)
			{
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(MergeUpdateRangeInfo));
				return updateInfos;
			}

			//Assign default empty/null status to revision list
			foreach (UpdateIdInfo updateInfo in updateInfos)
			{
				if (updateInfo != null)
				{
					updateInfo.ReviewStatus = string.Empty;
				}
			}

			// sorting updates in descending order
			updateInfos = updateInfos.OrderByDescending(u => u.UpdateId).ToList();

            //Latest update being present at position zero
            updateInfos[0].ReviewStatus = updateInfos[0].UpdateId + " (Latest Version)";


            //Get update response status of work item from session and initialize latest update id
            UpdateResponseStatusInfo statusInfo = GetUpdateResponseInfoSession(workItemId);

            // Status info stored for another work item is replaced, so its last reviewed or
            // approved ids are not carried across items.
            if (statusInfo == null || statusInfo.WorkitemId != workItemId)
            {
                statusInfo = new UpdateResponseStatusInfo();
            }

            statusInfo.WorkitemId = workItemId;
            statusInfo.LatestUpdateId = updateInfos[0].UpdateId;
            SetUpdateResponseInfoSession(workItemId, statusInfo);

            //Finding new positions and assigning values to Last Update Response Type / Last Update Response Status field
            int positionIndex;
			// A shared last reviewed and approved id gets one combined label. Example: [9, 6, 2]
			// with both set to 6 gives "6 (Last Approved/Last Reviewed)".
			if (statusInfo.LastReviewedUpdateId == statusInfo.LastApprovedUpdateId && statusInfo.LastApprovedUpdateId > 0)
			{
				positionIndex = updateInfos.FindIndex(x => x.UpdateId == statusInfo.LastApprovedUpdateId);
				if (positionIndex > -1)
				{
					UpdateIdInfo updateInfo = updateInfos[positionIndex];
					updateInfos.RemoveAt(positionIndex);
					updateInfo.ReviewStatus = updateInfo.UpdateId + " (Last Approved/Last Reviewed)";
					// Reinserted at its old index, which always lies within the list after
					// removal.
					if (positionIndex <= updateInfos.Count)
					{
						updateInfos.Insert(positionIndex, updateInfo);
					}
					else
					{
						updateInfos.Add(updateInfo);
					}
				}
			}
			else
			{
				// Reviewed is labelled first, then approved; either label replaces "(Latest
				// Version)" when it falls on the top entry.
				if (statusInfo.LastReviewedUpdateId > 0)
				{
					positionIndex = updateInfos.FindIndex(x => x.UpdateId == statusInfo.LastReviewedUpdateId);
					if (positionIndex > -1)
					{
						UpdateIdInfo updateInfo = updateInfos[positionIndex];
						updateInfos.RemoveAt(positionIndex);
						updateInfo.ReviewStatus = updateInfo.UpdateId + " (Last Reviewed)";
						if (positionIndex <= updateInfos.Count)
						{
							updateInfos.Insert(positionIndex, updateInfo);
						}
						else
						{
							updateInfos.Add(updateInfo);
						}
					}
				}

				if (statusInfo.LastApprovedUpdateId > 0)
				{
					positionIndex = updateInfos.FindIndex(x => x.UpdateId == statusInfo.LastApprovedUpdateId);
					if (positionIndex > -1)
					{
						UpdateIdInfo updateInfo = updateInfos[positionIndex];
						updateInfos.RemoveAt(positionIndex);
						updateInfo.ReviewStatus = updateInfo.UpdateId + " (Last Approved)";
						if (positionIndex <= updateInfos.Count)
						{
							updateInfos.Insert(positionIndex, updateInfo);
						}
						else
						{ 
							updateInfos.Add(updateInfo);
						}
					}
				}
			}
			

			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(MergeUpdateRangeInfo));

			return updateInfos;
		}

		/// <summary>
		/// Get all revision info for current review workitem from session
		/// </summary>
		/// <param name="workItemId">Work Item Id</param>
		/// <returns>Revision Information</returns>
		public JsonResult GetAllRevisionInfoAgainstWorkitemFromSession(int workItemId)
		{
			// Re-labels the revision list cached by GetAllRevisionInfoAgainstWorkitem using the
			// current status session, without fetching revisions again.
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(GetAllRevisionInfoAgainstWorkitemFromSession));
			if (workItemId< 0)
			{
				DebugLogger.LogDebug("Workitem id is null for getting revisions of Work Item");
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllRevisionInfoAgainstWorkitemFromSession));
				var jsonResultEmpty = Json(new { result = "", Success = false }, JsonRequestBehavior.AllowGet);
				jsonResultEmpty.MaxJsonLength = int.MaxValue;
				return jsonResultEmpty;
			}

			//Pull Revision Info from session
			List<RevisionInfo> revisionInfoList = GetRevisionRangeInfoSession(workItemId);

			//Merge Revision Info with history
			if (revisionInfoList != null && revisionInfoList.Count > 0)
			{
				// The merge writes the re-labelled list back to the range session, so the cached
				// list follows the latest status info.
				revisionInfoList = MergeRevisionRangeInfo(workItemId, revisionInfoList);
			}

			var jsonResult = Json(new { result = revisionInfoList, Success = true }, JsonRequestBehavior.AllowGet);
			jsonResult.MaxJsonLength = int.MaxValue;
			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllRevisionInfoAgainstWorkitemFromSession));
			return jsonResult;
		}

		/// <summary>
		/// Get all update info for current review workitem from session
		/// </summary>
		/// <param name="workItemId">Work Item Id</param>
		/// <returns>Revision Information</returns>
		public JsonResult GetAllUpdatesInfoAgainstWorkitemFromSession(int workItemId)
		{
			// Re-labels the cached update list against the current update-status session, without
			// fetching updates again.
			DebugLogger.LogStart(nameof(ReviewMngtController), nameof(GetAllUpdatesInfoAgainstWorkitemFromSession));
			if (workItemId < 0)
			{
				DebugLogger.LogDebug("Workitem id is null for getting updates of Work Item");
				DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllUpdatesInfoAgainstWorkitemFromSession));
				var jsonResultEmpty = Json(new { result = "", Success = false }, JsonRequestBehavior.AllowGet);
				jsonResultEmpty.MaxJsonLength = int.MaxValue;
				return jsonResultEmpty;
			}

			//Pull Update Info from session
			List<UpdateIdInfo> updateInfoList = GetUpdateRangeInfoSession(workItemId);

			//Merge Revision Info with history
			if (updateInfoList != null && updateInfoList.Count > 0)
			{
				// The re-labelled list is returned to the client; nothing in this method writes it
				// back to the range session.
				updateInfoList = MergeUpdateRangeInfo(workItemId, updateInfoList);
			}

			var jsonResult = Json(new { result = updateInfoList, Success = true }, JsonRequestBehavior.AllowGet);
			jsonResult.MaxJsonLength = int.MaxValue;
			DebugLogger.LogEnd(nameof(ReviewMngtController), nameof(GetAllUpdatesInfoAgainstWorkitemFromSession));
			return jsonResult;
		}

		#endregion
	}
}
