using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.BAL
{
    /// <summary>
    /// This class is used for performing review specific operations on the TFS server.  
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        #region "Private Methods"

        #region Responses work


        /// <summary>
        /// To get the response peding, comments responses details.
        /// </summary>
        /// <param name="reviewMetaInfo">Review Information</param>
        /// <param name="reviewResponseMetaInfos">Review Response details</param>
        /// <returns>Returns the status summary of all responses on a work item</returns>
        private WorkItemReviewersSummary GetWorkItemReviewedStatusSummary(ReviewMetaInfo reviewMetaInfo, List<ReviewResponseMetaInfo> reviewResponseMetaInfos
            , List<ReviewResponseMetaInfo> reviewTextResponseMetaInfos = null)
        {
            DebugLogger.LogStart("ReviewRepository", "GetWorkItemReviewedStatusSummary");

            WorkItemReviewersSummary reviewDetails = new WorkItemReviewersSummary();
            // Only the initiator gets a filled summary. Anyone else gets an empty object with zero
            // totals and null lists, so callers must handle null lists.
            if (reviewMetaInfo.InitiatorUserInfo.Id != mPersistenceServer.TfsLoggedInUserInfo.Id)
            {
                DebugLogger.LogDebug("User is not initiator.");
            }
            else
            {

                #region Approvers

                if (reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Count > 0)
                {
                    reviewDetails.TotalNumberOfApprovers = reviewMetaInfo.Approvers.Count;
                    foreach (Web.Common.UserInfo approver in reviewMetaInfo.Approvers)
                    {
                        // Only the first rated response of each approver counts. A response whose
                        // rating is still Default counts as no response, and the approver falls
                        // through to the not-responded branch.
                        ReviewResponseMetaInfo approverResponseMetaInfo = reviewResponseMetaInfos == null ? null : reviewResponseMetaInfos.FirstOrDefault(response => response.Responded && response.ResponderId == approver.Id && response.ResponderRating != ResponseState.NotRated);

                        ReviewerSummary approverInfo = new ReviewerSummary() { IsUserApprover = true };
                        string accountNameSuffix = " (" + ResponderRoles.Approver.ToString() + ")";

                        // An initiator who is also an approver gets the combined role suffix in
                        // place of the plain approver suffix.
                        if (reviewMetaInfo.InitiatorUserInfo.Id == approver.Id)
                        {
                            accountNameSuffix = CONST_REVIEW_SUMMARY_INITIATOR_APPROVER_ROLE;
                        }

                        if (approverResponseMetaInfo != null)
                        {
                            approverInfo.AccountName = approverResponseMetaInfo.ResponderInfo.AccountName;

                            if (approverResponseMetaInfo.ResponderRating == ResponseState.Approved)
                            {
                                reviewDetails.ApprovedBy = reviewDetails.ApprovedBy ?? new List<ReviewerSummary>();
                                reviewDetails.ApprovedBy.Add(approverInfo);
                            }
                            else if (approverResponseMetaInfo.ResponderRating == ResponseState.Rejected)
                            {
                                reviewDetails.RejectedBy = reviewDetails.RejectedBy ?? new List<ReviewerSummary>();
                                reviewDetails.RejectedBy.Add(approverInfo);
                            }
                            else
                            {
                                reviewDetails.NotResponded = reviewDetails.NotResponded ?? new List<ReviewerSummary>();
                                // This branch is reached only for a rating that is neither
                                // Approved, Rejected nor Default. The role suffix is appended so
                                // the UI can tell the listed role.
                                approverInfo.AccountName = approverInfo.AccountName + accountNameSuffix;
                                reviewDetails.NotResponded.Add(approverInfo);
                            }
                        }
                        else
                        {
                            approverInfo.AccountName = approver.AccountName + accountNameSuffix;
                            reviewDetails.NotResponded = reviewDetails.NotResponded ?? new List<ReviewerSummary>();
                            reviewDetails.NotResponded.Add(approverInfo);
                        }
                    }
                }

                #endregion

                #region Reviewers

                if (reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Count > 0)
                {
                    reviewDetails.TotalNumberOfReviewers = reviewMetaInfo.StakeHolders.Count;
                    foreach (Web.Common.UserInfo reviewer in reviewMetaInfo.StakeHolders)
                    {
                        // Reviewers take every rated response, not just the first. Each matching
                        // response adds an entry, so a reviewer with two rated responses can
                        // appear twice across the lists.
                        List<ReviewResponseMetaInfo> reviewerResponseMetaInfo = reviewResponseMetaInfos == null ? null : reviewResponseMetaInfos.Where(response => response.Responded && response.ResponderId == reviewer.Id && response.ResponderRating != ResponseState.NotRated).ToList();
                        ReviewerSummary reviewerInfo = new ReviewerSummary() { IsUserApprover = false };
                        string accountNameSuffix = " (" + ResponderRoles.Reviewer.ToString() + ")";

                        // An initiator who is also a reviewer gets the combined role suffix in
                        // place of the plain reviewer suffix.
                        if (reviewMetaInfo.InitiatorUserInfo.Id == reviewer.Id)
                        {
                            accountNameSuffix = CONST_REVIEW_SUMMARY_INITIATOR_REVIEWER_ROLE;
                        }

                        if (reviewerResponseMetaInfo != null && reviewerResponseMetaInfo.Count > 0)
                        {
                            foreach (ReviewResponseMetaInfo reviewerResponse in reviewerResponseMetaInfo)
                            {
                                reviewerInfo.AccountName = reviewerResponse.ResponderInfo.AccountName;

                                // Only Approved counts as a submitted review for a reviewer. Any
                                // other rating lists the reviewer as not responded, under the
                                // reviewer's own account name.
                                if (reviewerResponse.ResponderRating == ResponseState.Approved)
                                {
                                    reviewDetails.ReviewSubmittedBy = reviewDetails.ReviewSubmittedBy ?? new List<ReviewerSummary>();
                                    reviewDetails.ReviewSubmittedBy.Add(reviewerInfo);
                                }
                                else
                                {
                                    reviewDetails.NotResponded = reviewDetails.NotResponded ?? new List<ReviewerSummary>();
                                    reviewerInfo.AccountName = reviewer.AccountName + accountNameSuffix;
                                    reviewDetails.NotResponded.Add(reviewerInfo);
                                }

                            }
                        }
                        else
                        {
                            reviewerInfo.AccountName = reviewer.AccountName + accountNameSuffix;
                            reviewDetails.NotResponded = reviewDetails.NotResponded ?? new List<ReviewerSummary>();
                            reviewDetails.NotResponded.Add(reviewerInfo);
                        }
                    }
                }

                #endregion

                #region Responses

                // The count adds comments from both the text-response list and the response list.
                // It is stored only when the response list is non-null. For example, text
                // responses with 2 and 3 comments and one response with 1 comment store 6.
                var commentCount = 0;

                if (reviewTextResponseMetaInfos != null)
                {
                    // Text responses go into CommentedBy first and without a duplicate check. This
                    // order matters because the next loop skips any responder whose Id is already
                    // present. Swapping the loops would change which suffix and name survive.
                    foreach (ReviewResponseMetaInfo reviewTextResponseMetaInfo in reviewTextResponseMetaInfos)
                    {
                        var accountRole = GetRespondersRole(reviewMetaInfo, reviewTextResponseMetaInfo.ResponderInfo);
                        var accountNameSuffix = " (" + accountRole.ToString() + ")";
                        if (reviewTextResponseMetaInfo.IsCommented == true)
                        {
                            if (reviewTextResponseMetaInfo.ReviewResponseData != null && reviewTextResponseMetaInfo.ReviewResponseData.Comments != null)
                            {
                                commentCount = commentCount + reviewTextResponseMetaInfo.ReviewResponseData.Comments.Count;
                            }

                            // The two overrides run in sequence, and at most one can match.
                            // Combined initiator roles therefore get their constant suffix, and
                            // other roles keep "(Role)".
                            accountNameSuffix = (accountRole == ResponderRoles.InitiatorAndReviewer) ? CONST_REVIEW_SUMMARY_INITIATOR_REVIEWER_ROLE : accountNameSuffix;
                            accountNameSuffix = (accountRole == ResponderRoles.InitiatorAndApprover) ? CONST_REVIEW_SUMMARY_INITIATOR_APPROVER_ROLE : accountNameSuffix;

                            reviewDetails.CommentedBy = reviewDetails.CommentedBy ?? new List<ReviewerSummary>();
                            reviewDetails.CommentedBy.Add(new ReviewerSummary() { AccountName = reviewTextResponseMetaInfo.ResponderInfo.AccountName + accountNameSuffix, Id = reviewTextResponseMetaInfo.ResponderInfo.Id });
                        }
                    }
                }

                if (reviewResponseMetaInfos != null)
                {
                    foreach (ReviewResponseMetaInfo reviewResponseMetaInfo in reviewResponseMetaInfos)
                    {
                        var accountRole = GetRespondersRole(reviewMetaInfo, reviewResponseMetaInfo.ResponderInfo);
                        var accountNameSuffix = " (" + accountRole.ToString() + ")";
                        if (reviewResponseMetaInfo.IsCommented == true)
                        {
                            if (reviewResponseMetaInfo.ReviewResponseData != null && reviewResponseMetaInfo.ReviewResponseData.Comments != null)
                            {
                                commentCount = commentCount + reviewResponseMetaInfo.ReviewResponseData.Comments.Count;
                            }

                            accountNameSuffix = (accountRole == ResponderRoles.InitiatorAndReviewer) ? CONST_REVIEW_SUMMARY_INITIATOR_REVIEWER_ROLE : accountNameSuffix;
                            accountNameSuffix = (accountRole == ResponderRoles.InitiatorAndApprover) ? CONST_REVIEW_SUMMARY_INITIATOR_APPROVER_ROLE : accountNameSuffix;

                            reviewDetails.CommentedBy = reviewDetails.CommentedBy ?? new List<ReviewerSummary>();
                            // This keeps one CommentedBy entry per responder Id across both loops.
                            // Duplicates can still come from the text-response loop above.
                            if (!reviewDetails.CommentedBy.Any(account => account.Id == reviewResponseMetaInfo.ResponderInfo.Id))
                            {
                                reviewDetails.CommentedBy.Add(new ReviewerSummary() { AccountName = reviewResponseMetaInfo.ResponderInfo.AccountName + accountNameSuffix, Id = reviewResponseMetaInfo.ResponderInfo.Id });
                            }
                        }
                    }

                    // This is set even when no response was commented, so the total is 0 rather
                    // than left unset.
                    reviewDetails.NumberOfCommentsByAllResponders = commentCount;
                }

                if (reviewTextResponseMetaInfos != null && reviewTextResponseMetaInfos.Count > 0)
                {
                    foreach (ReviewResponseMetaInfo reviewTextResponseMetaInfo in reviewTextResponseMetaInfos)
                    {
                        if (reviewTextResponseMetaInfo.Responded == true)
                        {
                            reviewDetails.TextCommentedBy = reviewDetails.TextCommentedBy ?? new List<ReviewerSummary>();
                            // The list of text commenters is distinct by responder Id. The count
                            // below counts every responded text response, so 3 responses from one
                            // person give one name and a count of 3.
                            if (!reviewDetails.TextCommentedBy.Any(account => account.Id == reviewTextResponseMetaInfo.ResponderInfo.Id))
                            {
                                var accountRole = GetRespondersRole(reviewMetaInfo, reviewTextResponseMetaInfo.ResponderInfo);
                                var accountNameSuffix = " (" + accountRole.ToString() + ")";
                                accountNameSuffix = (accountRole == ResponderRoles.InitiatorAndReviewer) ? CONST_REVIEW_SUMMARY_INITIATOR_REVIEWER_ROLE : accountNameSuffix;
                                accountNameSuffix = (accountRole == ResponderRoles.InitiatorAndApprover) ? CONST_REVIEW_SUMMARY_INITIATOR_APPROVER_ROLE : accountNameSuffix;

                                reviewDetails.TextCommentedBy.Add(new ReviewerSummary() { AccountName = reviewTextResponseMetaInfo.ResponderInfo.AccountName + accountNameSuffix, Id = reviewTextResponseMetaInfo.ResponderInfo.Id });
                            }
                        }
                    }

                    reviewDetails.NumberOfTextCommentsByAllResponders = reviewTextResponseMetaInfos.Count(obj => obj.Responded);
                }

                #endregion

            }

            DebugLogger.LogEnd("ReviewRepository", "GetWorkItemReviewedStatusSummary");
            return reviewDetails;
        }

        #endregion

        /// <summary>
        /// This method sets the template as the last selected template by default on the tfs side, once they have selected the same.
        /// This has been developed keeping in mind the audit report being created, in which we are allowing the user to select
        /// their template for the reports they will be creating but the default has to be the respective ones selected the last time a
        /// work item was done.
        /// </summary>
        /// <param name="reviewMetaInfo">Review information as a whole</param>
        /// <param name="requestServerElement">Server element for the work item being processed</param>
        /// <param name="reportType">Report for which the selected template needs to be filtered out on the TFS side.</param>
        /// <returns>Returns the path to the default template to be shown for audit and other reports.</returns>
        public string GetLastSelectedReportTemplate(ReviewMetaInfo reviewMetaInfo, IServerElement requestServerElement, ReviewReportType reportType)
        {
            DebugLogger.LogStart("ReviewRepository", "GetLastSelectedReportTemplate");
            string reportTemplatePath = string.Empty;

            try
            {
                ReviewAttachment reviewReportAttachment = null;
                if (reviewMetaInfo.ReviewAttachment != null)
                {
                    // FindAll returns an empty list rather than null when nothing matches, so the
                    // Count check is what decides.
                    List<ReviewAttachment> reportsAttachement = reviewMetaInfo.ReviewAttachment.FindAll(attachment => attachment.AttachmentType == reportType);
                    if (reportsAttachement != null && reportsAttachement.Count > 0) // review report attachment found on the word item fetched
                    {
                        IServerElementAttachmentCollection attachedFiles = requestServerElement.Attachments;
                        bool foundReviewReportAttachment = false;
                        // Stored attachments of this type are tried in order. The first one whose
                        // AttachmentId still exists among the work item's server attachments wins.
                        // Stored entries whose file was removed from the work item are skipped.
                        for (int storedReviewAttachmentIndex = 0; storedReviewAttachmentIndex < reportsAttachement.Count; storedReviewAttachmentIndex++)
                        {
                            if (foundReviewReportAttachment)
                            {
                                break;
                            }

                            ReviewAttachment storedReviewAttachment = reportsAttachement[storedReviewAttachmentIndex];
                            for (int linkedFileIndex = 0; linkedFileIndex < attachedFiles.Count; linkedFileIndex++)
                            {
                                if (attachedFiles[linkedFileIndex].Id == storedReviewAttachment.AttachmentId)
                                {
                                    reviewReportAttachment = storedReviewAttachment;
                                    foundReviewReportAttachment = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The default template is used when no stored attachment is still linked or its
                // template path is empty. If an exception is thrown, the method returns an empty
                // string instead.
                if (reviewReportAttachment == null)
                {
                    reportTemplatePath = GetDefaultTemplateForAuditReports(reportType);
                }
                else
                {
                    if (string.IsNullOrEmpty(reviewReportAttachment.AttachmentTemplatePath))
                    {
                        reportTemplatePath = GetDefaultTemplateForAuditReports(reportType);
                    }
                    else
                    {
                        reportTemplatePath = reviewReportAttachment.AttachmentTemplatePath;
                    }
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetLastSelectedReportTemplate");

            return reportTemplatePath;
        }

        /// <summary>
        /// This method returns the default template to be fetched for different reports being generated by the system.
        /// As of version 4.0.2509 we have three different reports and hence three different report types
        ///     1) LegacyReport aka audit report already existing earlier
        ///     2) ApprovalReport 
        ///     3) ReviewReport
        /// Based on this report type we decide which template folder and the template file to be fetched from.
        /// </summary>
        /// <param name="reportType">Current report type whose last state will be checked</param>
        /// <returns>Final strign sent along for the template path to be fetched in the UI</returns>
        private string GetDefaultTemplateForAuditReports(ReviewReportType reportType)
        {
            DebugLogger.LogStart("ReviewRepository", "GetDefaultTemplateForAuditReports");

            // The base folder is built first, and a report-type folder is inserted only for the
            // three known types. For example, LegacyReport gives
            // Workspace\torneTo4TFS\Templates\Word Templates\Review Reports Default\Legacy Audit
            // Report\Default\ followed by the default template name.
            string templateDefaultPath = string.Format("{0}\\{1}\\{2}\\{3}", CommonUtility.WorkspaceFolder,
                "torneTo4TFS", "Templates", "Word Templates");

            if (reportType == ReviewReportType.LegacyReport)
            {
                templateDefaultPath = string.Format("{0}\\{1}\\{2}", templateDefaultPath,
                "Review Reports Default", "Legacy Audit Report");
            }
            else if(reportType == ReviewReportType.ReviewResultsReport)
            {
                templateDefaultPath = string.Format("{0}\\{1}\\{2}", templateDefaultPath,
                "Review Reports Default", "Review Results Report");
            }
            else if(reportType == ReviewReportType.ApprovalAuditReport)
            {
                templateDefaultPath = string.Format("{0}\\{1}\\{2}", templateDefaultPath,
                "Review Reports Default", "Approval Audit Report");
            }

            // This runs for every type. A type not listed above therefore gets the base folder
            // plus Default and the template name, with no report subfolder.
            templateDefaultPath = string.Format("{0}\\{1}\\{2}", templateDefaultPath,
                "Default", CONST_DEFAULT_TEMPLATE_NAME);

            DebugLogger.LogEnd("ReviewRepository", "GetDefaultTemplateForAuditReports");

            return templateDefaultPath;
        }

        /// <summary>
        /// This method sets similar behavior as described in the method above but here we are interested in finding the state 
        /// i.e. whether the reports have already been attached with the given work item or not. This code is once again similar
        /// but fetches us different information based on whether the reports were attached previously or not.
        /// </summary>
        /// <param name="reviewMetaInfo">Review information as a whole</param>
        /// <param name="requestServerElement">Server element for the work item being processed</param>
        /// <param name="attachedReportName">This parameter is to be used when the report attachment has been freshly done i.e. there is an ongoing active flow</param>
        /// <param name="isNewReportAttached">If set to true, we also append the name of the report passed as a parameter</param>
        /// <returns>Returns the status of either audit report or other reports shown as a combination of all of them combined.</returns>
        public string GetAuditReportsAttachedStatus(ReviewMetaInfo reviewMetaInfo, IServerElement requestServerElement, string attachedReportName = null, bool isNewReportAttached = false)
        {
            DebugLogger.LogStart("ReviewRepository", "GetAuditReportsAttachedStatus");
            string reviewReportName = string.Empty;

            // fetching review reports being fetched now
            IEnumerable<ReviewReportType> reviewReportsType = Enum.GetValues(typeof(ReviewReportType)).Cast<ReviewReportType>();

            // these are the review reports being fetched
            Dictionary<string, bool> alreadyReportsAttached = new Dictionary<string, bool>();
            // Every enum member starts as false and is keyed by its name. The JSON therefore
            // always lists every type even if lookup fails, e.g.
            // {"LegacyReport":false,"ReviewReport":true,...}.
            foreach (ReviewReportType reviewReport in reviewReportsType)
            {
                // default setting the reviewReport to be false and updating this as we go
                alreadyReportsAttached.Add(reviewReport.ToString(), false);
            }

            try
            {
                // This is called before the Count loops below read the attachment collection, so
                // the matching works on the work item's current attachments.
                requestServerElement.Attachments.RefreshCount();
                ReviewAttachment reviewReportAttachment = null;
                List<ReviewAttachment> attachmentInfo = reviewMetaInfo.ReviewAttachment;

                if (attachmentInfo != null)
                {
                    foreach (ReviewReportType reportType in reviewReportsType)
                    {
                        // This is reset for each report type so that a match found for an earlier
                        // type does not mark the next type as attached.
                        reviewReportAttachment = null;
                        List<ReviewAttachment> reportsAttachement = attachmentInfo.FindAll(attachment => attachment.AttachmentType == reportType);
                        if (reportsAttachement != null && reportsAttachement.Count > 0) // review report attachment found on the word item fetched
                        {
                            IServerElementAttachmentCollection attachedFiles = requestServerElement.Attachments;
                            bool foundReviewReportAttachment = false;
                            for (int storedReviewAttachmentIndex = 0; storedReviewAttachmentIndex < reportsAttachement.Count; storedReviewAttachmentIndex++)
                            {
                                if (foundReviewReportAttachment)
                                {
                                    break;
                                }

                                ReviewAttachment storedReviewAttachment = reportsAttachement[storedReviewAttachmentIndex];
                                for (int linkedFileIndex = 0; linkedFileIndex < attachedFiles.Count; linkedFileIndex++)
                                {
                                    if (attachedFiles[linkedFileIndex].Id == storedReviewAttachment.AttachmentId)
                                    {
                                        reviewReportAttachment = storedReviewAttachment;
                                        foundReviewReportAttachment = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // The key is the enum name, so attachedReportName must equal that name
                        // exactly, including case, to be counted.
                        reviewReportName = reportType.ToString();
                        if (reviewReportAttachment == null)
                        {
                            // A report attached in the current flow may not yet appear in the
                            // stored metadata. The caller's flag and name mark it attached anyway.
                            if (isNewReportAttached && attachedReportName == reviewReportName)
                                alreadyReportsAttached[reviewReportName] = true;
                        }
                        else
                        {
                            alreadyReportsAttached[reviewReportName] = true;
                        }
                    }

                }

            }
            catch (Exception exception)
            {
                // On failure the types already processed keep their values and the rest stay
                // false. The serialized dictionary is still returned.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetAuditReportsAttachedStatus");

            return JsonConvert.SerializeObject(alreadyReportsAttached);
        }

        /// <summary>
        /// This method returns the context role based on whether either initiator or a stakeholder has a reviewer or approver role.
        /// Initially it was problematic to identify the person, he/she initiated the review and is also present in the list of reviewers 
        /// or approvers, thus we handled them with the use of roles.
        /// </summary>
        /// <param name="reviewMetaInfo">Complete information about the review</param>
        /// <param name="responderInfo">Responder information</param>
        /// <returns>A combination of all values for the context role</returns>
        private ResponderRoles GetRespondersRole(ReviewMetaInfo reviewMetaInfo, TfsUserInfo responderInfo)
        {
            DebugLogger.LogStart("ReviewRepository", "GetRespondersRole");
            ResponderRoles responderRole = ResponderRoles.NotAPartOfReview;

            // Initiator is only an intermediate value here. It is combined with an approver or
            // reviewer role below, or returned as is if the responder holds neither role.
            if (reviewMetaInfo.InitiatorUserInfo.Id == responderInfo.Id)
            {
                responderRole = ResponderRoles.Initiator;
            }

            // Approver membership is checked before stakeholder membership, so someone on both
            // lists is reported as an approver. A null Approvers or StakeHolders list counts as
            // holding no one.
            if (reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Any(a => a.Id == responderInfo.Id))
            {
                responderRole = responderRole == ResponderRoles.Initiator ? ResponderRoles.InitiatorAndApprover : ResponderRoles.Approver;
            }
            else if (reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Any(a => a.Id == responderInfo.Id))
            {
                responderRole = responderRole == ResponderRoles.Initiator ? ResponderRoles.InitiatorAndReviewer : ResponderRoles.Reviewer;
            }

            DebugLogger.LogEnd("ReviewRepository", "GetRespondersRole");
            return responderRole;
        }


        /// <summary>
        /// Retrieves the layout information of work item type based on inputs defined in WorkITemLayoutInfo object
        /// </summary>
        public WorkItemLayoutInfo GetWorkItemLayoutinfo(List<string> workItemtype, string accessToken)
        {
            // A new empty object is created up front, so callers get an empty layout rather than
            // null when the lookup fails or returns no dictionary.
            WorkItemLayoutInfo workItemLayoutInfo = new WorkItemLayoutInfo();

            DebugLogger.LogStart("ReviewRepository", "GetWorkItemLayoutinfo");
            try
            {
                // Only the first type in the list is returned, although all listed types are
                // requested. An empty list throws here, and the exception is caught, logged and
                // the empty layout returned.
                string workItemTypeIdentifier = workItemtype[0];
                Dictionary<string, WorkItemLayoutInfo> workItemLayoutInfoDictionary = mPersistenceServer.GetWorkItemsLayoutInfos(workItemtype, accessToken, false);

                if (workItemLayoutInfoDictionary != null)
                {
                    // A dictionary without the first type's key throws KeyNotFoundException. That
                    // exception is caught below with the same empty result.
                    workItemLayoutInfo = workItemLayoutInfoDictionary[workItemTypeIdentifier];
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("ReviewRepository", "GetWorkItemLayoutinfo");
            return workItemLayoutInfo;
        }
        #endregion
    }

}
