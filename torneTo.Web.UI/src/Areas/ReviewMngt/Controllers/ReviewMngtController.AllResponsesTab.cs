/*
 * Serves the all-responses grid of a review as Kendo DataSourceResult JSON: it fetches response
 * records from the server, orders them by work item and decorates each row for display. Both grid
 * actions follow the same path. They read the user's date pattern, time zone offset and time stamp
 * setting, block on the server fetch and sort. Then they fill in each row's responder image URL,
 * absolute-time tooltip and relative "commented ... ago" phrase, plus type and color code when the
 * session filter holds work item types. The unfiltered action expands each record's comments into
 * separate rows. The filtered one sends filter parameters and a configured page limit to the
 * server and keeps only decided states.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.Owin.Security.OpenIdConnect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web.Configuration;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        #region properties
        /// <summary>
        /// Gets all review responses list for given review id
        /// </summary>
        /// <param name="request">data source request for grid</param>
        /// <param name="reviewID">string, review works item id</param>
        /// <returns>jaon of all review responses</returns>
        public ActionResult PopulateAllReviewResponses([DataSourceRequest] DataSourceRequest request, string reviewID)
        {
            DebugLogger.LogStart("ReviewMngtController", "PopulateAllReviewResponses");
            // An empty or null id returns null with no JSON at all, so the grid gets neither data
            // nor an error entry.
            if (string.IsNullOrEmpty(reviewID))
            {
                DebugLogger.LogDebug("Review Id is null for getting responses");
                DebugLogger.LogEnd("ReviewMngtController", "PopulateAllReviewResponses");
                return null;
            }

            // reviewID must be a decimal integer string; Convert.ToInt32 throws FormatException or
            // OverflowException otherwise, and nothing here catches it.
            int reviewIdNum = Convert.ToInt32(reviewID);
            // The three display settings are read once here and reused for every row's tooltip
            // below.
            string dateTimePatternToDisplay = GetDateTimePattern(null);
            float timeZoneUtcOffsetToDisplay = GetTimeZoneOffsetByUtcSetting(null, null);
            bool timeStampShowSetting = GetTimeStampShowSetting();

            List<ReviewResponseListItem> allReviewResponsesDataList = new List<ReviewResponseListItem>();
            // Accessing Result blocks the request thread until the server fetch completes; a null
            // list is how the fetch signals failure to this method.
            List<ReviewResponseListItem> reviewResponseItemsList = GetAllReviewResponsesFromServer(reviewIdNum).Result;

            if (reviewResponseItemsList == null)
            {
                string errorMessage = string.Empty;
                // The message comes from the last exception recorded in mLastExceptionOccured, if
                // there is one; otherwise Errors is an empty string.
                if (mLastExceptionOccured != null)
                {
                    errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
                DebugLogger.LogEnd("ReviewMngtController", "PopulateAllReviewResponses");
                return Json(new DataSourceResult { Errors = errorMessage }); // to make request.Failed = true;
            }

            #region Retreiving all workitem list
           var responseFilterData = ReviewResponseFieldFilterSession;
             // True only when the session filter exists and holds at least one work item type
             // entry; the type and color lookups below run only then.
             bool workitemSectinosFilterAvailable = (responseFilterData != null && responseFilterData.AllResponsesWorkitemType != null && responseFilterData.AllResponsesWorkitemType.Count > 0) ? true : false;
            WorkitemTypeSelector workitemTypeSelector = null;
            #endregion Retreiving all workitem list

            if(reviewResponseItemsList!=null && reviewResponseItemsList.Count>0)
            {
                // sorting the whole list again by respose time.
                reviewResponseItemsList.Sort(delegate (ReviewResponseListItem wi1, ReviewResponseListItem wi2)
                {
                    // Newest-first comparison: DateTime.Compare(dt2, dt1) reverses the natural
                    // order, so 11:00 sorts ahead of 10:00. ResponseTime values that fail to parse
                    // with the current culture become DateTime.MaxValue and so sort ahead of every
                    // parseable time.
                    DateTime dt1, dt2;
                    if (!DateTime.TryParse(wi1.ResponseTime, out dt1))
                    {
                        dt1 = DateTime.MaxValue;
                    }
                    if (!DateTime.TryParse(wi2.ResponseTime, out dt2))
                    {
                        dt2 = DateTime.MaxValue;
                    }
                    return DateTime.Compare(dt2, dt1);
                });

                // sorting by wi id
                reviewResponseItemsList.Sort(delegate (ReviewResponseListItem wi1, ReviewResponseListItem wi2)
                {
                    // After this second sort the list is ordered by ReviewingWorkItemId ascending,
                    // which is the order in which rows are emitted below.
                    return wi1.ReviewingWorkItemId.CompareTo(wi2.ReviewingWorkItemId);
                });
            }

            // Each server record yields zero or more rows: one per comment, plus the record itself
            // when its state is Approved or ChangeRequested. A record with neither comments nor a
            // decided state produces no row.
            foreach (var resFromServer in reviewResponseItemsList)
            {
                if(resFromServer == null)
                {
                    continue;
                }

                if (resFromServer.ResponseComments!=null && resFromServer.ResponseComments.Count > 0)
                {
                    //sorting in revere order
                    for (int index = resFromServer.ResponseComments.Count - 1; index >= 0; index--)
                    {
                        ReviewResponseItem responseComment = resFromServer.ResponseComments[index];
                        // Each comment becomes a new list item rather than a change to the server
                        // record, so the record's own fields stay intact for the decided-state row
                        // added after its comments.
                        ReviewResponseListItem item = new ReviewResponseListItem();
                        // The image URL points at the Base controller's GetTfsUserProfileImage
                        // action with an empty id and the responder's account name as normalized
                        // by UIUtility.GetValidUserAccountName.
                        item.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { id = "", userName = UIUtility.GetValidUserAccountName(responseComment.Responder), uiGuid = GetCurrentUiGuid() });
                        DateTime responseComDateTime;
                        // The tooltip must be computed before ResponseTime is overwritten with the
                        // relative phrase, because it parses the raw time. An invariant-culture
                        // parse yields the user-formatted absolute time, and anything unparseable
                        // falls back to GetTimePeriodToolTip on the raw text.
                        if (DateTime.TryParse(responseComment.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out responseComDateTime))
                        {
                            item.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(responseComDateTime, dateTimePatternToDisplay,
                                timeZoneUtcOffsetToDisplay, false, timeStampShowSetting);
                        }
                        else
                        {
                            item.TimePhraseTootip = GetTimePeriodToolTip(responseComment.ResponseTime);
                        }

                        // Replaces the raw time with a phrase that TimePeriodCalculator builds
                        // from "commented", the elapsed period and "ago", joined with spaces.
                        item.ResponseTime = TimePeriodCalculator(responseComment.ResponseTime, "commented", "ago", " ");
                        item.ResponseContent = responseComment.ResponseContent;
                        item.ResponderIsApprover = responseComment.ResponderIsApprover;
                        item.ResponseState = responseComment.ResponseState;
                        item.Responder = responseComment.Responder;
                        allReviewResponsesDataList.Add(item);
                    }

                    // add the recent one
                    if (resFromServer.ResponseState == Common.ResponseState.Approved ||
                        resFromServer.ResponseState == Common.ResponseState.ChangeRequested)
                    {
                        // The decided-state row reuses and mutates the server record itself and is
                        // added after its comment rows, so within a work item the decision follows
                        // its comments.
                        resFromServer.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { id = "", userName = UIUtility.GetValidUserAccountName(resFromServer.Responder), uiGuid = GetCurrentUiGuid() });
                        DateTime stateDateTime;
                        if (DateTime.TryParse(resFromServer.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out stateDateTime))
                        {
                            resFromServer.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(stateDateTime, dateTimePatternToDisplay,
                                timeZoneUtcOffsetToDisplay, false, timeStampShowSetting);
                        }
                        else
                        {
                            resFromServer.TimePhraseTootip = GetTimePeriodToolTip(resFromServer.ResponseTime);
                        }
                        resFromServer.ResponseTime = TimePeriodCalculator(resFromServer.ResponseTime, "commented", "ago", " ");
                        // Compares the login user's display name with Responder exactly as the
                        // server sent it.
                        resFromServer.CurrentUserResponded = resFromServer.Responder == LoginUserInfo.DisplayName &&
                            !string.IsNullOrEmpty(resFromServer.ResponseState.ToString());
                        if (workitemSectinosFilterAvailable)
                        {
                            // The first session entry whose Id equals the row's work item id
                            // supplies type and color; with no match both fields keep their server
                            // values.
                            workitemTypeSelector = responseFilterData.AllResponsesWorkitemType.FirstOrDefault(x =>
                             x != null && x.Id == resFromServer.ReviewingWorkItemId);
                            if (workitemTypeSelector != null)
                            {
                                resFromServer.WorkItemType = workitemTypeSelector.Type;
                                resFromServer.WorkItemColorCode = workitemTypeSelector.ColorCode;
                            }
                        }
                        allReviewResponsesDataList.Add(resFromServer);
                    }
                }
                else
                {
                    // no comments, but status can be there
                    if (resFromServer.ResponseState == Common.ResponseState.Approved ||
                        resFromServer.ResponseState == Common.ResponseState.ChangeRequested)
                    {
                        // Same decoration as the commented branch: a record without comments is
                        // shown only when it carries a decided state.
                        resFromServer.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { id = "", userName = UIUtility.GetValidUserAccountName(resFromServer.Responder), uiGuid = GetCurrentUiGuid() });
                        DateTime stateDateTime;
                        if (DateTime.TryParse(resFromServer.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out stateDateTime))
                        {
                            resFromServer.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(stateDateTime, dateTimePatternToDisplay,
                                timeZoneUtcOffsetToDisplay, false, timeStampShowSetting);
                        }
                        else
                        {
                            resFromServer.TimePhraseTootip = GetTimePeriodToolTip(resFromServer.ResponseTime);
                        }
                        resFromServer.ResponseTime = TimePeriodCalculator(resFromServer.ResponseTime, "commented", "ago", " ");
                        resFromServer.CurrentUserResponded = resFromServer.Responder == LoginUserInfo.DisplayName &&
                            !string.IsNullOrEmpty(resFromServer.ResponseState.ToString());
                        if (workitemSectinosFilterAvailable)
                        {
                            workitemTypeSelector = responseFilterData.AllResponsesWorkitemType.FirstOrDefault(x =>
                             x != null && x.Id == resFromServer.ReviewingWorkItemId);
                            if (workitemTypeSelector != null)
                            {
                                resFromServer.WorkItemType = workitemTypeSelector.Type;
                                resFromServer.WorkItemColorCode = workitemTypeSelector.ColorCode;
                            }
                        }
                        allReviewResponsesDataList.Add(resFromServer);
                    }
                }
            }

            // ToDataSourceResult applies the grid request's paging, sorting, filtering and
            // grouping to the in-memory list.
            DataSourceResult allResponsesResult = allReviewResponsesDataList.ToDataSourceResult(request);

            JsonResult result = Json(allResponsesResult);
            // Raised to int.MaxValue so that long response lists are not rejected by the JSON
            // serializer's default maximum length.
            result.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("ReviewMngtController", "PopulateAllReviewResponses");
            return result;
        }

        /// <summary>
        /// Grid action for the filtered view. It returns null when responseParam is missing or its
        /// ReviewId is not positive; otherwise it responds with the grid result plus page metadata
        /// from the server.
        /// </summary>
        public ActionResult PopulateAllReviewResponsesFiltered([DataSourceRequest] DataSourceRequest request, ResponseMetaInfoFilterParam responseParam)
        {
            DebugLogger.LogStart("ReviewMngtController", "PopulateAllReviewResponsesFiltered");
            if (responseParam == null || responseParam.ReviewId <= 0)
            {
                DebugLogger.LogDebug("Review param is null for getting responses");
                DebugLogger.LogEnd("ReviewMngtController", "PopulateAllReviewResponsesFiltered");
                return null;
            }

            int reviewIdNum = Convert.ToInt32(responseParam.ReviewId);
            // Any page limit sent by the client is overwritten with the configured value.
            responseParam.PageLimit = GetAllResponsesTabPageLimitFromWebconfig();

            // seding not decided state as null to server
            if (responseParam.ResponseCustomState != null && responseParam.ResponseCustomState.Count>0
                && responseParam.ResponseCustomState.Remove(ReviewResponseFieldFilter.ResponseActionNotDecided))
            {
                // The not-decided marker is removed (first occurrence only) and replaced with
                // null, the value the server receives for the undecided state; e.g. [Approved,
                // not-decided] becomes [Approved, null]. A list without the marker is sent
                // unchanged, because the add runs only when Remove succeeds.
                responseParam.ResponseCustomState.Add(null);
            }

    
            #region performance stopwatch
            // Timing covers the filter setup, the blocking server fetch, sorting and row
            // decoration, and is logged once the loop ends.
            Stopwatch serializationStopWatch = new Stopwatch();
            serializationStopWatch.Start();
            #endregion

            #region section filter
            var responseFilterData = ReviewResponseFieldFilterSession;
            bool workitemSectinosFilterAvailable = (responseFilterData != null && responseFilterData.AllResponsesWorkitemType != null && responseFilterData.AllResponsesWorkitemType.Count > 0) ? true : false;
            WorkitemTypeSelector workitemTypeSelector = null;

            if (workitemSectinosFilterAvailable
                && responseParam.ReviewingWorkItemTypes != null &&
                responseParam.ReviewingWorkItemTypes.Count > 0)
            {
                string wiType = string.Empty;
                List<int> wiIdsForType = null;
                // When both the session type list and the requested types are non-empty, any
                // ReviewingWorkItemIds from the client are discarded. The list is rebuilt from the
                // session entries whose Type matches a requested type, and empty type names are
                // skipped.
                responseParam.ReviewingWorkItemIds = new List<int>(); 
                for (int index = 0; index < responseParam.ReviewingWorkItemTypes.Count; index++)
                {
                    wiType = responseParam.ReviewingWorkItemTypes[index];
                    if (!string.IsNullOrEmpty(wiType))
                    {
                        wiIdsForType = responseFilterData.AllResponsesWorkitemType.FindAll(x => x != null && x.Type == wiType)
                            .Select(x => x.Id).ToList();
                        if (wiIdsForType != null && wiIdsForType.Count > 0)
                        {
                            responseParam.ReviewingWorkItemIds.AddRange(wiIdsForType);
                        }
                    }
                }
                // Ids are sorted ascending after collection; if no requested type matches, an
                // empty id list is sent.
                responseParam.ReviewingWorkItemIds.Sort();
            }           
            #endregion

            string dateTimePatternToDisplay = GetDateTimePattern(null);
            float timeZoneUtcOffsetToDisplay = GetTimeZoneOffsetByUtcSetting(null, null);
            bool timeStampShowSetting = GetTimeStampShowSetting();

            List<ReviewResponseListItem> allReviewResponsesDataList = new List<ReviewResponseListItem>();
            // Blocks until the filtered fetch completes; the returned collection also supplies the
            // page numbers and totals echoed back in the response.
            ReviewResponseListItemFilteredCollection allReviewResponses = GetAllFilteredReviewResponsesFromServer(responseParam).Result;

            List<ReviewResponseListItem> reviewResponseItemsList = allReviewResponses.ResponseItems;
            
            // A null item list is treated as a failure and returned as an error-only
            // DataSourceResult, as in the unfiltered action.
            if (reviewResponseItemsList == null)
            {
                string errorMessage = string.Empty;
                if (mLastExceptionOccured != null)
                {
                    errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                }
                DebugLogger.LogEnd("ReviewMngtController", "PopulateAllReviewResponsesFiltered");
                return Json(new DataSourceResult { Errors = errorMessage }); // to make request.Failed = true;
            }

            if (reviewResponseItemsList != null && reviewResponseItemsList.Count > 0)
            {
                // sorting the whole list again by respose time.
                reviewResponseItemsList.Sort(delegate (ReviewResponseListItem wi1, ReviewResponseListItem wi2)
                {
                    // Same newest-first ordering as the unfiltered action, followed by a second
                    // sort by ReviewingWorkItemId ascending.
                    DateTime dt1, dt2;
                    if (!DateTime.TryParse(wi1.ResponseTime, out dt1))
                    {
                        dt1 = DateTime.MaxValue;
                    }
                    if (!DateTime.TryParse(wi2.ResponseTime, out dt2))
                    {
                        dt2 = DateTime.MaxValue;
                    }
                    return DateTime.Compare(dt2, dt1);
                });

                // sorting by wi id
                reviewResponseItemsList.Sort(delegate (ReviewResponseListItem wi1, ReviewResponseListItem wi2)
                {
                    return wi1.ReviewingWorkItemId.CompareTo(wi2.ReviewingWorkItemId);
                });
            }

            // The session filter is read again here for its Stakeholders list, which maps the
            // server's responder ids to names.
            var currentFilterData = ReviewResponseFieldFilterSession;
            UserInfo currentResponderData = null;

            foreach (var resFromServer in reviewResponseItemsList)
            {
                if (resFromServer == null)
                {
                    continue;
                }

                #region not considering commentes and showing only the latest one state
                // add the latest one, ignoring the comments
                if (resFromServer.ResponseState == Common.ResponseState.Approved ||
                    resFromServer.ResponseState == Common.ResponseState.ChangeRequested)
                {
                    // Reset for each record so that a stakeholder matched for an earlier record is
                    // never applied to this one. Only Approved and ChangeRequested records produce
                    // rows here, and comments are not expanded.
                    currentResponderData = null;
                    DebugLogger.LogDebug(string.Format(
                        "responderdata serverdata: review id:{0}  wiId:{1}  responder:{2}", resFromServer.ReviewId,
                        resFromServer.ReviewingWorkItemId, resFromServer.Responder));

                    // populate the user name, if exists in db.
                    if (currentFilterData!=null && currentFilterData.Stakeholders!=null)
                    {
                        // Stakeholders are matched by exact, case-sensitive equality between their
                        // Id and the server's Responder value.
                        currentResponderData = currentFilterData.Stakeholders.FirstOrDefault(x => string.Equals(x.Id, resFromServer.Responder));
                    }

                    // A missing match, or a match whose Id is empty, leaves Responder as the
                    // server sent it and builds the image URL from it. The debug lines that follow
                    // record the stakeholder count and first entry to help trace the failed
                    // lookup.
                    if (currentResponderData == null || string.IsNullOrEmpty(currentResponderData.Id))
                    {
                        resFromServer.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { id = "", userName = UIUtility.GetValidUserAccountName(resFromServer.Responder), uiGuid = GetCurrentUiGuid() });
                        DebugLogger.LogDebug(string.Format(
                        "responderdata null: review id:{0}  wiId:{1}  responder:{2}", resFromServer.ReviewId,
                        resFromServer.ReviewingWorkItemId, resFromServer.Responder));

                        if (currentFilterData != null && currentFilterData.Stakeholders!=null && currentFilterData.Stakeholders.Count>0)
                        {
                            
                            int stakeholdersCount = currentFilterData.Stakeholders.Count; 
                            string firtsStakeholderText =
                                string.Format("Id:{0}  Name:{1}",
                                currentFilterData.Stakeholders[0].Id, currentFilterData.Stakeholders[0].Name);
                            DebugLogger.LogDebug(string.Format(
                            "responderdata null: stakeholder count:{0} firstUser {1}",
                            stakeholdersCount, firtsStakeholderText));
                        }
                        
                    }
                    else
                    {
                       // On a match, Responder is replaced by the stakeholder's Name and the
                       // tooltip shows AccountName, extended with the role when one is set, e.g.
                       // "acct (Approver)".
                       resFromServer.Responder = currentResponderData.Name;
                        resFromServer.ResponderTootip = currentResponderData.AccountName;
                        if (!string.IsNullOrEmpty(currentResponderData.Role)) 
                        {
                            resFromServer.ResponderTootip = string.Format("{0} ({1})", currentResponderData.AccountName, currentResponderData.Role);
                        }

                        string currentResponderText =
                        string.Format("Id:{0}  Name:{1}  AcountName:{2}", currentResponderData.Id,
                        currentResponderData.Name, currentResponderData.AccountName);
                        // Built after Responder was replaced, so the image lookup uses the
                        // stakeholder Name rather than the server's id.
                        resFromServer.ResponderImageUrl = Url.Action("GetTfsUserProfileImage", "Base", new { id = "", userName = UIUtility.GetValidUserAccountName(resFromServer.Responder), uiGuid = GetCurrentUiGuid() });
                        
                        DebugLogger.LogDebug(string.Format(
                        "responderdata processing: review id:{0}  wiId:{1}  responder:{2}", resFromServer.ReviewId,
                        resFromServer.ReviewingWorkItemId, currentResponderText));
                    }
                    

                    DateTime stateDateTime;
                    // As in the unfiltered action, the tooltip is taken from the raw time before
                    // ResponseTime is replaced by the relative phrase.
                    if (DateTime.TryParse(resFromServer.ResponseTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out stateDateTime))
                    {
                        resFromServer.TimePhraseTootip = CommonUtility.GetFormattedDateTimePattern(stateDateTime, dateTimePatternToDisplay,
                            timeZoneUtcOffsetToDisplay, false, timeStampShowSetting);
                    }
                    else
                    {
                        resFromServer.TimePhraseTootip = GetTimePeriodToolTip(resFromServer.ResponseTime);
                    }
                    resFromServer.ResponseTime = TimePeriodCalculator(resFromServer.ResponseTime, "commented", "ago", " ");
                    // Because Responder may now hold the stakeholder Name, in that case the login
                    // display name is compared with that name.
                    resFromServer.CurrentUserResponded = resFromServer.Responder == LoginUserInfo.DisplayName &&
                        !string.IsNullOrEmpty(resFromServer.ResponseState.ToString());
                    if (workitemSectinosFilterAvailable)
                    {
                        // Same lookup rule as the unfiltered action: the first session entry with
                        // a matching Id sets type and color, and no match leaves both fields
                        // unchanged.
                        workitemTypeSelector = responseFilterData.AllResponsesWorkitemType.FirstOrDefault(x =>
                         x != null && x.Id == resFromServer.ReviewingWorkItemId);
                        if (workitemTypeSelector != null)
                        {
                            resFromServer.WorkItemType = workitemTypeSelector.Type;
                            resFromServer.WorkItemColorCode = workitemTypeSelector.ColorCode;
                        }
                    }
                    allReviewResponsesDataList.Add(resFromServer);
                }
                #endregion not considering commentes and showing only the latest one state

            }

            #region performance timing
            serializationStopWatch.Stop();
            // The logged count is the number of decorated rows, before the grid request's paging
            // is applied.
            int totalItemCount = allReviewResponsesDataList == null ? 0 : allReviewResponsesDataList.Count();
            DebugLogger.LogDebug(string.Format("Time taken to PopulateAllReviewResponsesFiltered data of count:{0} in {1} time. ", totalItemCount, serializationStopWatch.Elapsed));

            #endregion

            // The server collection's items are replaced with the decorated rows, so its page
            // metadata travels with the rows sent to the client.
            allReviewResponses.ResponseItems = allReviewResponsesDataList;
            DataSourceResult allResponsesResult = allReviewResponsesDataList.ToDataSourceResult(request);

            CommonUtility.Serialize<ReviewResponseListItemFilteredCollection>(allReviewResponses);

            // The client receives the grid result under listData, together with the server's
            // review id as pageId, the current page number, the total response and page counts,
            // and useListResult set to true.
            JsonResult result = Json(new
            {
                listData = allResponsesResult,
                pageId = allReviewResponses.ReviewId,
                currentPageNumber = allReviewResponses.CurrentPageNumber,
                totalResponseCount = allReviewResponses.TotalResponseCount,
                totalPageCount = allReviewResponses.TotalPageCount,
                useListResult = true
            });

            result.MaxJsonLength = int.MaxValue;
            DebugLogger.LogEnd("ReviewMngtController", "PopulateAllFilteredReviewResponses");
            return result;
        }

        /// <summary>
        /// Gets the review responses fetch page count from web.config
        /// </summary>
        /// <returns> integer.</returns>
        private int GetAllResponsesTabPageLimitFromWebconfig()
        {
            // Falls back to 100 when the Review.AllResponseTab.PageLimit app setting is missing or
            // not an integer. The reassignment is needed because a failed TryParse sets the out
            // value to 0. Any integer that parses, including zero or a negative, is returned as
            // is.
            int pageLimit = 100;
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.AllResponseTab.PageLimit"], out pageLimit))
            {
                pageLimit = 100; // default is 100
            }
            return pageLimit;
        }
        #endregion

        #region private utility methods
        /// <summary>
        /// Gets review link and title attribute for share this review.
        /// </summary>
        /// <param name="reviewId">integer, review work item id</param>
        /// <returns>string</returns>
        private string GetLinkForReview(int reviewId)
        {
            // Builds the share link from CompleteUrlForVSO with a reviewId query parameter and
            // appends a teamId fragment only when TeamGUID is set. For example, review 42 gives
            // the base URL plus "?reviewId=42", followed by "#teamId=" and TeamGUID when a team is
            // set.
            string teamGuidStr = string.Empty;
            //User in public tool watching same review as in tfs.
            string getLink = CompleteUrlForVSO + "?reviewId=" + reviewId.ToString();
            if (!string.IsNullOrEmpty(TeamGUID))
            {
                teamGuidStr = string.Format("{0}{1}", "#teamId=", TeamGUID);  //To zoom to specified Team work items
            }
            return getLink + teamGuidStr;
        }
        #endregion private utility
    }
}
