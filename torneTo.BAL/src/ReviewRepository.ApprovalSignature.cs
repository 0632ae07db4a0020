/*
 * Builds report and list views of review responses. It reads review and response metadata from
 * Mongo and from a persistence server. The approval-signature method loads a review's header, its
 * approvers and its released response rows. It groups the responses by work item, keeps one latest
 * state per responder, and derives an overall status and time from whether the review is open or
 * closed. The work-item method lists released responses for one work item and can back-fill a
 * missing request revision from the review's item list, writing it to storage in the background. A
 * paged method converts one page of filtered responses, and a helper tests whether a user is an
 * approver.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using HttpStatusCode = System.Net.HttpStatusCode;
using System.Diagnostics;

namespace torneTo.BAL {
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta {

        /// <summary>
        /// Returns null when the review id is missing or not a positive integer, when the review
        /// meta lacks items or approvers, or when no approver user info resolves. Otherwise it
        /// returns a model with per-work-item responses, one summary row per responder, and an
        /// overall status and time. Every time string is formatted with the caller's date format,
        /// time-zone offset and timestamp flag.
        /// </summary>
        public async Task<ReviewReportApprovalSignature> GetReviewApprovalSignatureForReport(SmartReportParamCollection smartReportParam) {
            DebugLogger.LogStart("ReviewRepository", "GetReviewApprovalSignatureForReport");

            int reviewId = -1;
            // The order of the checks matters, because TryParse runs only on a non-empty string.
            // Inputs such as "0", "-5" or "abc" all end here with null.
            if (smartReportParam == null || string.IsNullOrEmpty(smartReportParam.ReviewId) || !int.TryParse(smartReportParam.ReviewId, out reviewId) || reviewId <= 0) {
                DebugLogger.LogDebug("invalid parameter");
                DebugLogger.LogEnd("ReviewRepository", "GetReviewApprovalSignatureForReport");
                return null;
            }

            Stopwatch sw = Stopwatch.StartNew();
            // Items and Approvers are both required below, because the item count sets how many
            // responses each approver owes.
            ReviewMetaInfo reviewHeaderInfo = this.GetReviewMetaInfoFromMongo(reviewId, false);
            if (reviewHeaderInfo == null || reviewHeaderInfo.Items == null || reviewHeaderInfo.Approvers == null) {
                DebugLogger.LogDebug($"Feedback Request with id: {reviewId} did not have valid meta info");
                DebugLogger.LogEnd("ReviewRepository", "GetReviewApprovalSignatureForReport");
                return null;
            }

            // When this list is null or empty, model stays null and the method returns null after
            // logging.
            List<UserInfo> approvers = GetApproversUserInfo(reviewHeaderInfo);
            ReviewReportApprovalSignature model = null;

            if (approvers != null && approvers.Count > 0) {
                // Rows come from the persistence server, not from the Mongo helpers in this class.
                // A null result is treated as zero rows.
                List<ReviewResponseMetaInfo> result = mPersistenceServer.ReviewPersistence.GetReviewApprovalSignatureForReport(reviewId);
                int dataResultCount = result == null ? 0 : result.Count;
                // Counts every row that is neither null nor unreleased, including rows whose later
                // processing throws, since the increment comes first. For a closed review it is
                // compared against approvers times items.
                int releasedCount = 0;
                ReviewResponseMetaInfo row = null;
                List<ReviewReportWorkitemApproval> responses = new List<ReviewReportWorkitemApproval>();

                ReviewReportApprovalResponse approvalComment = null;
                ReviewReportWorkitemApproval approvalResponse = null;

                // tempTime ends as the latest tracked time of any state. approvedTime is reused
                // for each row's parsed time and later for each responder's stored time.
                DateTime tempTime = DateTime.MinValue;
                DateTime approverLatestResponseTime = DateTime.MinValue;
                DateTime approvedTime = DateTime.MinValue;
                string timeStr = string.Empty;
                // Per-responder latest response time and its state name. The two dictionaries
                // always hold the same keys because they are added to and updated together, which
                // lets approversStatus be indexed directly below.
                Dictionary<string, DateTime> approversResponsetime = new Dictionary<string, DateTime>();
                Dictionary<string, string> approversStatus = new Dictionary<string, string>();

                string responderId = string.Empty;
                
                // hasApprovers is set when any released row is Approved, and hasAnyRejection when
                // any is Rejected. Both can be true at once.
                bool hasApprovers = false;
                bool hasAnyRejection = false;

                DateTime latestApprovedTime = DateTime.MinValue, latestRejectedTime = DateTime.MinValue;
                // One entry is appended per qualifying row, not per user, so a user who answered
                // three rows appears three times. The pending pass later counts these entries
                // against the item count.
                List<string> distinctResponders = new List<string>();

                // Each row is handled in its own try block, so a failing row is logged and the
                // remaining rows are still processed.
                for (int i = 0; i < dataResultCount; i++) {
                    try {
                        row = result[i];

                        // do not consider un released changes for review
                        if (row == null || row.ResponderRating == ResponseState.UnRelease) continue;
                        releasedCount++;

                        //get the values
                        timeStr = string.Empty;
                        // Reset on every row, so a failed parse leaves MinValue rather than the
                        // previous row's time.
                        approvedTime = DateTime.MinValue;
                        if (row.ReviewResponseData != null) {
                            timeStr = row.ReviewResponseData.ResponseTime;
                            
                            // When the raw time parses with the invariant culture, it is replaced
                            // by the user-formatted string. Otherwise the raw string is kept and
                            // approvedTime stays MinValue. The row still enters the latest-time
                            // tracking below, because timeStr is not empty.
                            if (DateTime.TryParse(timeStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out approvedTime)) {
                                timeStr = CommonUtility.GetFormattedDateTimePattern(approvedTime, format: smartReportParam.UserDateTimeFormat, userTimeZoneOffset: smartReportParam.UserTimeZoneOffset, isDateToUTCApplied: false, isTimeStampShow: smartReportParam.UserIsTimeStampShow);
                            }
                        }

                        // State holds the enum name, e.g. "Approved". The summary pass compares
                        // these strings against ResponseState names.
                        approvalComment = new ReviewReportApprovalResponse() {
                            Id = row.ResponseId,
                            State = row.ResponderRating.ToString(),
                            ResponseTime = timeStr
                        };

                        if (row.ResponderInfo != null && !string.IsNullOrEmpty(row.ResponderInfo.Id)) {
                            approvalComment.ResponderId = row.ResponderInfo.Id;
                        }

                        // The first row for a work item creates its entry with that row's revision
                        // and update id. Later rows for the same work item only append, so the
                        // entry keeps the first row's revision.
                        approvalResponse = responses.FirstOrDefault(x => x.WorkItemId == row.ReviewingWorkItemId);
                        
                        // This stays empty when the row has no responder id. Such rows are still
                        // listed under their work item but skip the per-user tracking.
                        responderId = approvalComment.ResponderId;

                        if (approvalResponse == null) {
                            approvalResponse = new ReviewReportWorkitemApproval {
                                WorkItemId = row.ReviewingWorkItemId,
                                RevisionNumber = row.ReviewingItemRequestRev,
                                UpdateId = row.ReviewingItemRequestUpdateId
                            };

                            approvalResponse.Responses = new List<ReviewReportApprovalResponse>();
                            approvalResponse.Responses.Add(approvalComment);
                            responses.Add(approvalResponse);
                        } else {
                            if (approvalResponse.Responses == null) {
                                approvalResponse.Responses = new List<ReviewReportApprovalResponse>();
                            }

                            approvalResponse.Responses.Add(approvalComment);
                        }

                        //Find the latest response date for both approval and rejection for each user
                        if (!string.IsNullOrEmpty(responderId) && !string.IsNullOrEmpty(timeStr)) {
                            // For a user seen before, a row with the same state wins only with a
                            // strictly later time. A different state wins only if the new row is
                            // Approved, whatever its time. Example: Rejected at 10:00 then
                            // Approved at 09:00 ends as Approved at 09:00, while Approved at 10:00
                            // then Rejected at 11:00 stays Approved at 10:00.
                            if (approversResponsetime.TryGetValue(responderId, out approverLatestResponseTime)) {
                                //found the data
                                bool isLatestVersion = false;
                                distinctResponders.Add(responderId);

                                if (approversStatus[responderId] == approvalComment.State) {
                                    //Found the same response type("Approval or Rejection")
                                    if (DateTime.Compare(approvedTime, approverLatestResponseTime) > 0) {
                                        isLatestVersion = true;
                                    }
                                } else {
                                    //we found different response types
                                    if (row.ResponderRating == ResponseState.Approved) {
                                        isLatestVersion = true;
                                    }
                                }

                                if (isLatestVersion) {
                                    approversResponsetime[responderId] = approvedTime;
                                    approversStatus[responderId] = approvalComment.State;
                                }
                            } else {
                                // The first sighting stores the row's time and state
                                // unconditionally, even MinValue from a time that did not parse.
                                distinctResponders.Add(responderId);
                                //we need to add the data for the first time
                                approversResponsetime.Add(responderId, approvedTime);
                                approversStatus.Add(responderId, approvalComment.State);
                            }
                        }

                        //Find the latest date in which the review was Approved/Rejected
                        if (!hasAnyRejection && row.ResponderRating == ResponseState.Rejected) {
                            // Only the first rejection sets the flag. The continue skips just the
                            // approval check, which a rejected row could not pass anyway.
                            hasAnyRejection = true;
                            // Having a rejection as latest response : means this revision has some issue and wont be considered completed anyway
                            continue;
                        }

                        if (!hasApprovers && row.ResponderRating == ResponseState.Approved) {
                            hasApprovers = true;
                        }
                    } catch (Exception ex) {
                        DebugLogger.LogError("exception while iteration the model");
                        DebugLogger.LogError(ex);
                    }
                }

                // Builds one summary entry per tracked responder, in the dictionary's enumeration
                // order.
                List<ReviewReportApprovalSignatureSummary> approvalsummary = new List<ReviewReportApprovalSignatureSummary>();
                // latestApprovedTimeStr keeps this text only if no responder was tracked and no
                // later branch replaces it. The status is set only in the open and closed branches
                // below, so it stays empty for any other review state.
                string latestApprovedTimeStr = "Not Avaliable";
                string latestResponseStatus = "";
                string noResponseTime = "";
                string stateVal = string.Empty;
                if (approversResponsetime != null && approversResponsetime.Count > 0) {
                    tempTime = DateTime.MinValue;
                    // After this loop, tempTime is the latest time across all responders whatever
                    // their state. latestApprovedTime is the latest among Approved responders, set
                    // only when any approval exists, and latestRejectedTime does the same for
                    // Rejected.
                    foreach (KeyValuePair<string, DateTime> keyPairRow in approversResponsetime) {
                        try {
                            stateVal = string.Empty;
                            if (approversStatus.ContainsKey(keyPairRow.Key)) {
                                stateVal = approversStatus[keyPairRow.Key];
                            }

                            approvedTime = keyPairRow.Value;
                            // Summary times are reformatted from the stored DateTime, so a time
                            // that did not parse shows as formatted MinValue rather than as the
                            // raw text.
                            timeStr = CommonUtility.GetFormattedDateTimePattern(approvedTime, format: smartReportParam.UserDateTimeFormat, userTimeZoneOffset: smartReportParam.UserTimeZoneOffset, isDateToUTCApplied: false, isTimeStampShow: smartReportParam.UserIsTimeStampShow);

                            approvalsummary.Add(new ReviewReportApprovalSignatureSummary {
                                ResponderId = keyPairRow.Key,
                                ResponseTime = timeStr,
                                State = stateVal
                            });

                            if (DateTime.Compare(approvedTime, tempTime) > 0) {
                                tempTime = approvedTime;
                            }

                            if (hasApprovers) {
                                if (stateVal == ResponseState.Approved.ToString() && DateTime.Compare(approvedTime, latestApprovedTime) > 0) {
                                    latestApprovedTime = approvedTime;
                                    // The continue skips only the rejection check, which an
                                    // Approved state cannot pass.
                                    continue;
                                }
                            }

                            if (hasAnyRejection) {
                                if (stateVal == ResponseState.Rejected.ToString() && DateTime.Compare(approvedTime, latestRejectedTime) > 0) {
                                    latestRejectedTime = approvedTime;
                                }
                            }
                        } catch (Exception ex) {
                            DebugLogger.LogDebug("error while converting the datetime");
                            DebugLogger.LogError(ex);
                        }
                    }

                    // This runs after the loop over responders. MinValue is formatted as is when
                    // every tracked time failed to parse.
                    latestApprovedTimeStr = CommonUtility.GetFormattedDateTimePattern(tempTime, format: smartReportParam.UserDateTimeFormat, userTimeZoneOffset: smartReportParam.UserTimeZoneOffset, isDateToUTCApplied: false, isTimeStampShow: smartReportParam.UserIsTimeStampShow);
                }

                // An open review overrides what was computed above. Both time strings become the
                // not-applicable message and the status becomes Pending, so the pass below marks
                // every approver who has not answered every item.
                if (reviewHeaderInfo.State == ReviewStates.Openned) {
                    latestApprovedTimeStr = "Date is not applicable as review is still Open.";
                    noResponseTime = latestApprovedTimeStr;
                    latestResponseStatus = "Pending";
                } else if (reviewHeaderInfo.State == ReviewStates.Closed) {
                    // EndDate is formatted with the same user settings as the response times.
                    string reviewClosedDate = CommonUtility.GetFormattedDateTimePattern(reviewHeaderInfo.EndDate, format: smartReportParam.UserDateTimeFormat, userTimeZoneOffset: smartReportParam.UserTimeZoneOffset, isDateToUTCApplied: false, isTimeStampShow: smartReportParam.UserIsTimeStampShow);
                    noResponseTime = "Review Closed at, " + reviewClosedDate;

                    //To check whether any of the approvers has pending workitems
                    int totalPendingChecks = 0;
                    if (approvers.Count() > 0 && reviewHeaderInfo.Items != null && reviewHeaderInfo.Items.Count() > 0) {
                        // The expected number of responses is approvers times items. For example,
                        // 3 approvers and 4 items give 12. If fewer rows came back, the closed
                        // review is Pending. releasedCount leaves out unreleased and null rows
                        // that the loop skipped.
                        totalPendingChecks = approvers.Count() * reviewHeaderInfo.Items.Count();
                    }

                    // For a closed review, missing responses take precedence, then any approval,
                    // then rejection. A review with both approvals and rejections and enough rows
                    // therefore reports Approved with the latest approved time. Example: 2
                    // approvers, 3 items and 5 released rows give 6 > 5, so the status is Pending.
                    if (totalPendingChecks > 0 && totalPendingChecks > releasedCount) {
                        latestApprovedTimeStr = noResponseTime;
                        latestResponseStatus = "Pending";
                    } else if (hasApprovers) {
                        latestResponseStatus = ResponseState.Approved.ToString();
                        latestApprovedTimeStr = CommonUtility.GetFormattedDateTimePattern(latestApprovedTime, format: smartReportParam.UserDateTimeFormat, userTimeZoneOffset: smartReportParam.UserTimeZoneOffset, isDateToUTCApplied: false, isTimeStampShow: smartReportParam.UserIsTimeStampShow);
                    } else if (hasAnyRejection) {
                        latestResponseStatus = ResponseState.Rejected.ToString();
                        latestApprovedTimeStr = CommonUtility.GetFormattedDateTimePattern(latestRejectedTime, format: smartReportParam.UserDateTimeFormat, userTimeZoneOffset: smartReportParam.UserTimeZoneOffset, isDateToUTCApplied: false, isTimeStampShow: smartReportParam.UserIsTimeStampShow);
                    }
                }

                //mark the approvers who have not responded to every item as pending
                int totalItems = 0;
                // totalItems stays 0 for an empty item list, which turns off the pending pass.
                if (approvers.Count() > 0 && reviewHeaderInfo.Items != null && reviewHeaderInfo.Items.Count() > 0) {
                    totalItems = reviewHeaderInfo.Items.Count();
                }

                // Runs only when the overall status is Pending, that is, for an open review or a
                // closed one short on rows. Example: with 2 items, an approver with one entry in
                // distinctResponders (1 < 2) or none is pending, while one with 2 entries keeps
                // its own summary row.
                if (totalItems > 0 && latestResponseStatus == "Pending") {
                    string userId = string.Empty;
                    bool isPending = false;
                    int countApprovers = 0;
                    for (int i = 0; i < approvers.Count; i++) {
                        userId = approvers[i].Id;
                        isPending = false;
                        if (distinctResponders.Count > 0 && distinctResponders.Contains(userId)) {
                            countApprovers = distinctResponders.FindAll(x => x == userId).Count();
                            if (totalItems > countApprovers) {
                                isPending = true;
                            }
                        } else {
                            isPending = true;
                        }

                        if (isPending) {
                            // Replacing rather than adding keeps at most one summary row per user,
                            // since the dictionary keys made the earlier rows unique. The pending
                            // row carries the overall time text, not the user's own time.
                            if (approvalsummary.Count > 0) {
                                if (approvalsummary.Exists(x => x.ResponderId == userId)) {
                                    var index = approvalsummary.FindIndex(x => x.ResponderId == userId);
                                    approvalsummary.RemoveAt(index);
                                }
                            }
                            approvalsummary.Add(new ReviewReportApprovalSignatureSummary {
                                ResponderId = userId,
                                ResponseTime = latestApprovedTimeStr,
                                State = latestResponseStatus
                            });
                        }
                    }
                }

                // Approvers, work-item groups and summary are returned as built. The three strings
                // carry the overall outcome computed above.
                model = new ReviewReportApprovalSignature() {
                    Approvers = approvers,
                    ReviewId = reviewId,
                    WorkitemApprovals = responses,
                    Summary = approvalsummary,
                    LatestResponseTime = latestApprovedTimeStr,
                    LatestResponseStatus = latestResponseStatus,
                    NoResponseTime = noResponseTime
                };
            }

            // The logged dataCount is the approver count, not the number of response rows.
            sw.Stop();
            int count = approvers == null ? 0 : approvers.Count;
            DebugLogger.LogDebug($"Time taken to GetReviewApprovalSignatureForReport with reviewId:{reviewId}  dataCount:{count} time:{sw.Elapsed}");
            DebugLogger.LogEnd("ReviewRepository", "GetReviewApprovalSignatureForReport");
            return model;
        }    

        /// <summary>
        /// Method to get the all the reviewresponses from mongo
        /// </summary>
        /// <param name="reviewId"></param>
        /// <returns></returns>
        private List<ReviewResponseMetaInfo> GetAllReviewResponsesFromMongo(int reviewId) {
            // Returns the response rows of one review in the current project, excluding unreleased
            // rows at query level.
            DebugLogger.LogStart("ReviewRepository", "GetAllReviewResponsesFromMongo");
            ResponseState rating = ResponseState.UnRelease;
            List<string> responseIds = new List<string>();
            
            // Filter clauses alternate with And operators: the project id and review id must
            // match, and ResponderRating must not be UnRelease. The rating value is sent with an
            // int type.
            var filters = new List<ISearchPart>() {
                new SearchParam() { Name = "ProjectId", Value = mProjectId, Operator = OperatorInParam.In, TypeofValue = typeof(string) },
                new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And },
                new SearchParam() { Name = "ReviewId", Value = reviewId, Operator = OperatorInParam.In, TypeofValue = typeof(int) },
                new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And },
                new SearchParam() { Name = "ResponderRating", Value = rating, Operator = OperatorInParam.Nin, TypeofValue = typeof(int) }
            };

            // The empty responseIds list is passed to the search helper as is.
            List<ReviewResponseMetaInfo> result = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, filters, responseIds);
            DebugLogger.LogEnd("ReviewRepository", "GetAllReviewResponsesFromMongo");
            return result;
        }

        /// <summary>
        /// Method to get all the responses directly from mongo against workitem
        /// </summary>
        /// <param name="workItemId"></param>
        /// <returns></returns>
        public List<ReviewResponseItem> GetAllResponsesAgainstWorkitem(int workItemId, bool isBackwardCompForReviewWIRequestRev) {
            // Lists released responses for one work item across reviews. With the
            // backward-compatibility flag set, rows whose request revision is zero or less get it
            // filled from the matching review's item list. The fill appears in the returned items
            // and is also written to storage through a background call. An empty list is returned
            // when the query yields null.
            DebugLogger.LogStart("ReviewRepository", "GetAllResponsesAgainstWorkitem");
            Stopwatch sw = Stopwatch.StartNew();
            List<ReviewResponseItem> reviewResponseCollection = new List<ReviewResponseItem>();
            // This query has no rating filter, so unreleased rows arrive and are skipped in the
            // loop.
            List<ReviewResponseMetaInfo> result = this.GetAllResponsesAgainstWorkItemFromMongo(workItemId);
            List<int> reviewIds = new List<int>();
            List<ReviewResponseMetaInfo> reviewWIRequestRevMissedData = new List<ReviewResponseMetaInfo>();

            int reviewResponseRev = 0, reviewWIRequestRev = 0, reviewWIRequestUpdateId = 0, reviewWIResponseUpdateId = 0, reviewId = 0;
            if (result != null) {
                foreach (ReviewResponseMetaInfo row in result) {
                    if (row != null) {
                        var responseState = row.ResponderRating;
                        if (responseState != ResponseState.UnRelease) {
                            // The default time is DateTime.MaxValue in invariant format, and it is
                            // kept when the row has no response data.
                            string timeStr = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);
                            // This starts as an empty object but can become null from the response
                            // data, hence the null check when ResponseCustomState is read.
                            ResponseCustomStateInfo customStateInfo = new ResponseCustomStateInfo();
                            bool isApprover = false;

                            reviewResponseRev = row.ReviewingItemResponseRev;
                            reviewWIRequestRev = row.ReviewingItemRequestRev;
                            reviewId = row.ReviewId;
                            reviewWIRequestUpdateId = row.ReviewingItemRequestUpdateId;
                            reviewWIResponseUpdateId = row.ReviewingItemResponseUpdateId;

                            ReviewResponseData reviewResponseData = row.ReviewResponseData;
                            if (reviewResponseData != null) {
                                timeStr = reviewResponseData.ResponseTime;
                                customStateInfo = reviewResponseData.ResponseCustomStateInfos;
                                isApprover = reviewResponseData.ResponderIsApprover;
                            }

                            // Responder here is the row's CreatedBy, whereas the paged method
                            // takes ResponderInfo.Id.
                            reviewResponseCollection.Add(new ReviewResponseItem {
                                ResponseItemId = row.ResponseId,
                                Responder = row.CreatedBy,
                                ResponseContent = row.Description,
                                ResponseState = responseState,
                                ResponderIsApprover = isApprover,
                                ResponseTime = timeStr,
                                ResponseCustomState = customStateInfo != null ? customStateInfo.ResponseCustomState : string.Empty,
                                ReviewingWorkItemId = workItemId,
                                ReviewId = reviewId,
                                ReviewResponseRevisionNumber = reviewResponseRev,
                                ReviewResponseUpdateId = reviewWIResponseUpdateId,
                                ReviewRequestUpdateId = reviewWIRequestUpdateId,
                                ReviewRequestRevisionNumber = reviewWIRequestRev,
                                DataToHighlight = row.DataToHighlight
                            });

                            //where ReviewWIRequestRev = 0
                            if (reviewWIRequestRev <= 0 && isBackwardCompForReviewWIRequestRev) {
                                // A review id is added for each such row, so the same id can
                                // appear more than once.
                                reviewIds.Add(reviewId);
                                reviewWIRequestRevMissedData.Add(row);
                            }
                        }
                    }
                }

                if (isBackwardCompForReviewWIRequestRev && reviewWIRequestRevMissedData != null && reviewWIRequestRevMissedData.Count > 0) {
                    List<torneTo.Web.Common.ReviewMetaInfo> reviewMetaInfoCollection = null;

                    string projectId = mProjectId;
                    Guid projectGuid;
                    // The review lookup needs the project id as a Guid. If it does not parse,
                    // nothing is back-filled and those rows keep their missing revision.
                    if (!string.IsNullOrEmpty(projectId) && Guid.TryParse(projectId, out projectGuid)) { 
                        reviewMetaInfoCollection = GetReviewMetaInfoFromMongo(workItemId, reviewIds, projectGuid);
                    }

                    // Initialised to -1 but read only after a successful FindIndex has set them.
                    int requestUniqueItemInfoRevNo = -1, requestUniqueItemUpdateId = -1;
                    int tempIndex = -1;
                    List<ReviewResponseMetaInfo> currentBatchWithUpdatedReviewWIRequest = new List<ReviewResponseMetaInfo>();
                    ReviewResponseMetaInfo crrRevMetaInfo = null;

                    if (reviewMetaInfoCollection != null && reviewMetaInfoCollection.Count > 0) {
                        foreach (ReviewMetaInfo crrReviewMeta in reviewMetaInfoCollection) {
                            if (crrReviewMeta != null && crrReviewMeta.Items != null && crrReviewMeta.Items.Count > 0) {
                                //find the request rev against this workitem
                                tempIndex = crrReviewMeta.Items.FindIndex(x => x.ItemId == workItemId && x.ItemRevisionNumber > 0);
                                if (tempIndex > -1) {
                                    requestUniqueItemInfoRevNo = crrReviewMeta.Items[tempIndex].ItemRevisionNumber;
                                    requestUniqueItemUpdateId = crrReviewMeta.Items[tempIndex].ItemUpdateId;

                                    // This matches a revision of exactly 0, so rows collected
                                    // above with a negative revision are not patched. Only the
                                    // first matching row of that review is updated for each review
                                    // meta entry.
                                    crrRevMetaInfo = reviewWIRequestRevMissedData.FirstOrDefault(x => x.ReviewId == crrReviewMeta.ReviewId && x.ReviewingItemRequestRev == 0);
                                    if (crrRevMetaInfo != null) {
                                       
                                        // Mutates the row object in place, so the batch written
                                        // below carries the new values.
                                        crrRevMetaInfo.ReviewingItemRequestRev = requestUniqueItemInfoRevNo;
                                        crrRevMetaInfo.ReviewingItemRequestUpdateId = requestUniqueItemUpdateId;

                                        currentBatchWithUpdatedReviewWIRequest.Add(crrRevMetaInfo);

                                        // Only the first returned item with this review id
                                        // receives the new revision and update id.
                                        tempIndex = reviewResponseCollection.FindIndex(x => x.ReviewId == crrRevMetaInfo.ReviewId);
                                        if (tempIndex > -1) {
                                            reviewResponseCollection[tempIndex].ReviewRequestRevisionNumber = requestUniqueItemInfoRevNo;
                                            reviewResponseCollection[tempIndex].ReviewRequestUpdateId = requestUniqueItemUpdateId;
                                        }
                                    }
                                }
                            }
                        }

                        //Fire the updates
                        if (currentBatchWithUpdatedReviewWIRequest.Count > 0) {
                           // The returned task is not awaited, so this method returns its list
                           // without waiting for the write, and a failure of the write does not
                           // reach this caller.
                           UpdateReviewingItemRequestRevPropertySilently(currentBatchWithUpdatedReviewWIRequest);
                        }


                    }
                }
            }

            sw.Stop();
            int count = reviewResponseCollection == null ? 0 : reviewResponseCollection.Count;
            DebugLogger.LogDebug($"Time taken to GetAllResponsesAgainstWorkitem from mongo with dataCount:{count} time:{sw.Elapsed}");
            DebugLogger.LogEnd("ReviewRepository", "GetAllResponsesAgainstWorkitem");
            return reviewResponseCollection;
        }

        /// <summary>
        /// Method to get the review responses data(mentioned filtering parameter) in a paged mode
        /// </summary>
        /// <param name="responseParam"></param>
        /// <returns></returns>
        private torneTo.Web.Common.ReviewResponseItemFilteredCollection GetAllFilteredPageReviewResponses(torneTo.Web.Common.ResponseMetaInfoFilterParam responseParam) {
            // Loads one page of filtered responses through the persistence server and converts the
            // released rows into ReviewResponseItem objects. The review id, page number, page
            // count and total count are copied from the stored collection.
            DebugLogger.LogStart("ReviewRepository", "GetAllFilteredPageReviewResponses");

            Stopwatch sw = Stopwatch.StartNew();
            List<ReviewResponseItem> reviewResponseCollection = new List<ReviewResponseItem>();
            ReviewResponseItemFilteredCollection reviewResponseFilteredCollection = new ReviewResponseItemFilteredCollection();
            var result = mPersistenceServer.ReviewPersistence.GetAllResponsesPageDataFromMongo(responseParam);
            // A null result, a non-success status or a missing Tag raises a WebFaultException
            // carrying HTTP 500 and the status value set below, after the method end is logged.
            if (result == null || result.OperationStatus != OperationStatusTypes.Success || result.Tag == null) {
                var ex = new ExceptionDetails();
                
                ex.Status = 37;
                DebugLogger.LogEnd("ReviewRepository", "GetAllFilteredPageReviewResponses");
                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
            }
            // If Tag holds another type, the cast yields null and the method returns an empty item
            // list with default page fields.
            ReviewResponseMetaCollection reviewResponseMCol = result.Tag as ReviewResponseMetaCollection;
            List<ReviewResponseMetaInfo> mongoList = null;

            if(reviewResponseMCol!=null) {
                reviewResponseFilteredCollection.ReviewId = reviewResponseMCol.ReviewId;
                reviewResponseFilteredCollection.CurrentPageNumber = reviewResponseMCol.CurrentPageNumber;
                reviewResponseFilteredCollection.TotalPageCount = reviewResponseMCol.TotalPageCount;
                reviewResponseFilteredCollection.TotalResponseCount = reviewResponseMCol.TotalResponseCount;
                mongoList = reviewResponseMCol.ReviewResponseMetaItems;
            }

            ReviewResponseItem tempItem = null;
            
            if (mongoList != null) {
                foreach (ReviewResponseMetaInfo crrMongoData in mongoList) {
                    if (crrMongoData != null) {
                        var responseState = crrMongoData.ResponderRating;
                        if (responseState != ResponseState.UnRelease) {
                            // These are the same defaults as in the per-work-item listing:
                            // MaxValue time text, and an empty custom-state object that the
                            // response data may replace with null.
                            string timeStr = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);
                            ResponseCustomStateInfo customStateInfo = new ResponseCustomStateInfo();
                            bool isApprover = false;

                            //get the datetime from the mongo
                            ReviewResponseData reviewResponseData = crrMongoData.ReviewResponseData;
                            if (reviewResponseData != null) {
                                timeStr = reviewResponseData.ResponseTime;
                                customStateInfo = reviewResponseData.ResponseCustomStateInfos;
                                isApprover = reviewResponseData.ResponderIsApprover;
                            }

                            // Unlike the per-work-item listing, no revision or update ids are
                            // copied here.
                            tempItem = new ReviewResponseItem {
                                ResponseItemId = crrMongoData.ResponseId,
                                ResponseContent = crrMongoData.Description,
                                ResponseState = responseState,
                                ResponderIsApprover = isApprover,
                                ResponseTime = timeStr,
                                ResponseCustomState = customStateInfo != null ? customStateInfo.ResponseCustomState : string.Empty,
                                ReviewingWorkItemId = crrMongoData.ReviewingWorkItemId,
                                ReviewId = crrMongoData.ReviewId
                            };

                            // Responder stays null when the row has no ResponderInfo.
                            if (crrMongoData.ResponderInfo != null) {
                                tempItem.Responder = crrMongoData.ResponderInfo.Id;
                            }

                            reviewResponseCollection.Add(tempItem);

                        }
                    }
                }
            }

            sw.Stop();
            int count = reviewResponseCollection == null ? 0 : reviewResponseCollection.Count;
            // responseParam.ReviewId is read here only for the log message.
            DebugLogger.LogDebug($"Time taken to GetAllFilteredPageReviewResponses from mongo with reviewId:{responseParam.ReviewId}  dataCount:{count} time:{sw.Elapsed}");
            
            reviewResponseFilteredCollection.ResponseItems = reviewResponseCollection;

            DebugLogger.LogEnd("ReviewRepository", "GetAllFilteredPageReviewResponses");
            return reviewResponseFilteredCollection;
        }

        /// <summary>
        /// Runs the persistence update on a thread-pool thread. Because the call is awaited inside,
        /// any failure is carried by the returned task.
        /// </summary>
        private async Task UpdateReviewingItemRequestRevPropertySilently(List<ReviewResponseMetaInfo> responseMetaInfos) {
            await Task.Run(() => mPersistenceServer.ReviewPersistence.UpdateReviewingItemRequestRevProperty(responseMetaInfos));
        }

        /// <summary>
        /// Queries responses for this project and work item across all reviews, with no rating
        /// filter, so callers must skip unreleased rows themselves.
        /// </summary>
        private List<ReviewResponseMetaInfo> GetAllResponsesAgainstWorkItemFromMongo(int workItemId) {
            DebugLogger.LogStart("ReviewRepository", "GetAllResponsesAgainstWorkItemFromMongo");
            
            List<string> responseIds = new List<string>();

            var filters = new List<ISearchPart>() {
                new SearchParam() { Name = "ProjectId", Value = mProjectId, Operator = OperatorInParam.In, TypeofValue = typeof(string) },
                new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And },
                new SearchParam() { Name = "ReviewingWorkItemId", Value = workItemId, Operator = OperatorInParam.In, TypeofValue = typeof(int) }
            };

            List<ReviewResponseMetaInfo> result = MongoSearchHelper.FindMetaFiles<ReviewResponseMetaInfo>(ReviewResponseMetaInfo.CollectionName, filters, responseIds);
            DebugLogger.LogEnd("ReviewRepository", "GetAllResponsesAgainstWorkItemFromMongo");
            return result;
        }


        /// <summary>
        /// Method to check whether the current login user is listed as approver in the review
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="currentUserId"></param>
        /// <returns></returns>
        private bool IsCurrentUserApprover(ReviewMetaInfo reviewMetaInfo, string currentUserId) {
            // Returns true only when a non-null approver has an Id equal to currentUserId by
            // ordinal string comparison. Any exception, such as one from a null reviewMetaInfo, is
            // logged and yields false.
            bool isApprover = false;
            DebugLogger.LogStart("ReviewRepository", "SendResponse");
            try {
                var approvers = reviewMetaInfo.Approvers;
                if (approvers != null && approvers.Any(a => a != null && a.Id == currentUserId)) {
                    isApprover = true;
                }
            } catch (Exception ex) {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewRepository", "SendResponse");
            return isApprover;
        }
    }
}
