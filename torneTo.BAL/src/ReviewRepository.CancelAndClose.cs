/*
 * Handles cancelling a review request and supplies private helpers for closing reviews, building
 * audit and report data, and checking reviewer progress. Cancellation looks up the request's
 * server element and its meta info (read through GetReviewMetaInfoFromMongo). It marks both as
 * cancelled and saves the element before the meta info. It can then email the assignee with
 * approvers and stakeholders on copy, and starts a background update of the auto-email data. The
 * helpers share the persistence server held in mPersistenceServer and the logged-in user it
 * exposes, and they read the meta info's stakeholder, approver, discussion and per-user state
 * lists to decide completion, assignment and the final closed status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel.Web;
using torneTo.Web.Persistence;
using torneTo.Web.Common;
using System.IO;
using System.ComponentModel.DataAnnotations;
using System.Net.Configuration;
using System.Globalization;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;
using Aspose.Words;
using Aspose.Words.Saving;
using Aspose.Words.Layout;
using HtmlAgilityPack;
using torneTo.Web.Common.Interfaces.Mongo;
using MongoDB.Driver;
using System.Threading.Tasks;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        /// <summary>
        /// This method marks the mentioned feedback request as cancelled.
        /// </summary>
        /// <param name="requestId"></param>
        /// <returns></returns>
        public WAStatusCode CancelReviewRequest(int requestId, bool isEmailSend, SmtpSection smtpSection)
        {
            // Each non-throwing path below overwrites this starting value, so GetContentFailed is
            // never what a caller receives; every failure before the saves is raised as a
            // WebFaultException instead.
            DebugLogger.LogDebug("ReviewRepository.CancelReviewRequest::Start");
            WAStatusCode cancelReviewStatusCode = WAStatusCode.GetContentFailed;

            // Zero and negative ids go straight to the InvalidParameter fault at the end of the
            // method without touching the server.
            if (requestId > 0)
            {
                // Only one id is requested, so at most the first returned element is used below;
                // an empty or null result means the request does not exist.
                IServerElementBase[] serverElement = mPersistenceServer.ServerElements.Get(new[] { requestId });

                if (serverElement == null || serverElement.Length < 1)
                {
                    ExceptionDetails exception = new ExceptionDetails
                    {
                        Status = ExceptionCode.FeedbackNotFound
                    };
                    DebugLogger.LogDebug("ReviewRepository.CancelReviewRequest::End");
                    throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
                }
                // The cast uses "as", so a returned element that is not an IServerElement leaves
                // reviewRequest null and the next call fails.
                IServerElement reviewRequest = serverElement[0] as IServerElement;
                // The element is partially opened before its properties are written and saved
                // below.
                reviewRequest.PartialOpen();
                // The meta info is valid if it has items and at least one of the approver or
                // stakeholder lists; either list may be null, which the CC list below allows for.
                var reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId, false);
                // Failing this check raises FeedbackReadFailed before anything has been changed or
                // saved, so a bad meta record leaves the review untouched.
                if (reviewMetaInfo == null || reviewMetaInfo.Items == null || (reviewMetaInfo.Approvers == null && reviewMetaInfo.StakeHolders == null))
                {
                    DebugLogger.LogDebug("Feedback Request with id: " + reviewRequest.Id + " did not have valid meta info");
                    ExceptionDetails exception = new ExceptionDetails
                    {
                        Status = ExceptionCode.FeedbackReadFailed,
                        Details = "Feedback Request with id: " + reviewRequest.Id + " did not have valid meta info"
                    };
                    DebugLogger.LogDebug("ReviewRepository.CancelReviewRequest::End");
                    throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
                }

                //Hook Baseline and Review
                if (!string.IsNullOrEmpty(reviewMetaInfo.RelServerPath))
                {
                    // Only reviews linked to a server path get this call, which passes -1, an
                    // empty string and false along with that path; it runs before any save, so its
                    // effect stays even if a later save fails.
                    BaselineRepository baselineRepositoryObj = new BaselineRepository(mPersistenceServer);
                    baselineRepositoryObj.BindReviewWithBaseline(reviewMetaInfo.RelServerPath, -1, string.Empty, false);
                }

                //Set IsCancel Flag in ReviewMetaInfo
                reviewMetaInfo.IsCancelled = true;

                // A review that is already closed keeps its closed state and only gets the
                // cancelled history entry; any other state is moved to the failed-state value, the
                // same value that GetReviewDetailsForAuditReport treats as cancelled.
                if (reviewRequest.State!=CONST_REVIEW_CLOSED_STATE_VALUE)
                {
                    reviewRequest.Properties["System.State"].Value = CONST_REVIEW_FAILED_STATE_VALUE;
                }
                reviewRequest.History = CONST_REVIEW_CANCELLED;
                // The element is saved first and the meta info only after it succeeds, so an
                // element save failure leaves the meta info with IsCancelled unsaved and returns
                // UpdateContentFailed.
                OperationResult result = reviewRequest.Save();
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    OperationResult metaInforesult = mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo);
                    if (metaInforesult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Email sending affects only the returned code: the cancellation is
                        // already saved, so a failed dispatch yields EmailDispatchFailed, not a
                        // rollback.
                        if (isEmailSend)
                        {
                            // The assignee's name is used for the subject, the body and the To
                            // entry, while the To address is the logged-in user's email, so the
                            // single recipient pairs those two values.
                            string sender = reviewRequest.Properties["System.AssignedTo"].Value as string;
                            string reviewTitle = reviewRequest.Title;
                            string toEmail = mPersistenceServer.TfsLoggedInUserInfo.EmailAddress;
                            // The subject template receives the sender as its first format
                            // argument and the title as its second; the body instead has its
                            // sender and title tags replaced by plain string substitution.
                            string subject = string.Format(CONST_REVIEW_CANCEL_EMAIL_SUBJECT, sender, reviewTitle);
                            string content = CONST_REVIEW_CANCEL_EMAIL_CONTENT;
                            content = content.Replace(CONST_REVIEW_SENDER_TAG, sender);
                            content = content.Replace(CONST_REVIEW_TITLE_TAG, reviewTitle);
                            UserInfo userInfo = new UserInfo
                            {
                                Name = sender,
                                EmailId = toEmail
                            };
                            List<UserInfo> ToList = new List<UserInfo>
                            {
                                userInfo
                            };
                            // The copy list collects approvers and then stakeholders; a user in
                            // both lists appears twice, since nothing removes duplicates.
                            List<UserInfo> ccList = new List<UserInfo>();
                            if(reviewMetaInfo.Approvers!=null)
                            {
                                ccList.AddRange(reviewMetaInfo.Approvers);
                            }

                            if (reviewMetaInfo.StakeHolders != null)
                            {
                                ccList.AddRange(reviewMetaInfo.StakeHolders);
                            }
                            // When the configured state is set, the SMTP section passed in is
                            // replaced by one built from the admin panel settings for this
                            // collection's id and name, so the caller's section then serves only
                            // as input to that lookup.
                            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.Configured))
                            {
                                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                                smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
                            }
                            if (SendEmail(smtpSection, ccList, content, subject, ToList, requestId).OperationStatus == OperationStatusTypes.Success)
                            {
                                DebugLogger.LogDebug("Successfull in sending email alert during cancel review.");
                                cancelReviewStatusCode = WAStatusCode.NoError;
                            }
                            else
                            {
                                DebugLogger.LogDebug("Failed in sending email alert during cancel review.");
                                cancelReviewStatusCode = WAStatusCode.EmailDispatchFailed;
                            }
                        }
                        else
                        {
                            cancelReviewStatusCode = WAStatusCode.NoError;
                        }
                        
                            //to update auto email status during cancellation
                        List<Tuple<int, string, ReviewMetaInfo>> reviewMetaInfoTuple = new List<Tuple<int, string, ReviewMetaInfo>>()
                                {
                                    new Tuple<int, string, ReviewMetaInfo>(reviewRequest.Id, reviewRequest.Name, reviewMetaInfo)
                                };
                        // The update is started on the thread pool and not awaited; the method
                        // returns its status without waiting, and an exception thrown there does
                        // not reach this caller. It runs only when both saves succeed, whether or
                        // not an email was sent.
                        Task.Run(() => { UpdateAutoEmailInfoInRedis(reviewMetaInfoTuple, false); });
                        
                    }
                    else
                    {
                        // Prefers logging the exception object when the save reported one, falling
                        // back to the result message otherwise; the element save failure below is
                        // logged the same way.
                        if (metaInforesult.ExceptionObject != null)
                        {
                            DebugLogger.LogError(metaInforesult.ExceptionObject);
                        }
                        else
                        {
                            DebugLogger.LogError(metaInforesult.Message);
                        }
                        cancelReviewStatusCode = WAStatusCode.UpdateContentFailed;
                    }
                }
                else
                {
                    if (result.ExceptionObject != null)
                    {
                        DebugLogger.LogError(result.ExceptionObject);
                    }
                    else
                    {
                        DebugLogger.LogError(result.Message);
                    }
                    cancelReviewStatusCode = WAStatusCode.UpdateContentFailed;
                }
            }
            else
            {
                // The InvalidParameter fault is raised with HTTP 500, the same status as the
                // not-found and read-failed faults above.
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails exception = new ExceptionDetails
                {
                    Status = ExceptionCode.InvalidParameter
                };
                DebugLogger.LogDebug("ReviewRepository.CancelReviewRequest::End");
                throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);

            }
            DebugLogger.LogDebug("ReviewRepository.CancelReviewRequest::End");
            return cancelReviewStatusCode;
        }

        /// <summary>
        /// Get Review specific details which are utilized in the Audit Report
        /// </summary>
        /// <param name="requestId"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        /// <exception cref="WebFaultException{ExceptionDetails}"></exception>
        public async System.Threading.Tasks.Task<ReviewMetaInfo> GetReviewDetailsForAuditReport(int requestId, string currentUser)
        {
            // Returns the meta info of a review for the audit report, raising a WebFaultException
            // if the review is cancelled, missing or has no usable meta info. Unlike cancellation,
            // this check lets an id of zero through to the server lookup.
            DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::Start");
            if (requestId < 0)
            {
                DebugLogger.LogError(CONST_REVIEW_INVALID_PARAMETERS);
                ExceptionDetails exception = new ExceptionDetails
                {
                    Status = ExceptionCode.InvalidParameter
                };
                DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
            }

            ReviewMetaInfo reviewMetaInfo;
            try
            {
                string userId = mPersistenceServer.TfsLoggedInUserInfo.Id;

                //Get the request server element
                IServerElementBase[] serverElement = mPersistenceServer.ServerElements.Get(new[] { requestId }, true, true, true, queryString: null, shouldGetUpdateID: true, useCacheUpdates: true);
                if (serverElement != null && serverElement.Length > 0 && serverElement[0] is IServerElement)
                {
                    IServerElement reviewRequest = serverElement[0] as IServerElement;
                    // A review in the failed state is the one CancelReviewRequest leaves behind,
                    // so cancelled reviews are refused with FeedbackCancelled instead of being
                    // reported.
                    if (reviewRequest.State == CONST_REVIEW_FAILED_STATE_VALUE)
                    {
                        ExceptionDetails exception = new ExceptionDetails
                        {
                            Status = ExceptionCode.FeedbackCancelled
                        };
                        DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::Review Request is canceled");
                        DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                        throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
                    }

                    bool validReviewMetaInfoExists;
                    string vsoCustomReviewUserSettings = GetReviewUserSettings(CONST_MR_DATA, SettingsType.ConfigField);
                    // The custom user settings are read first and passed in; the out flag reports
                    // whether a valid meta record was found for this element.
                    reviewMetaInfo = GetReviewMetaInfo(reviewRequest, vsoCustomReviewUserSettings, out validReviewMetaInfoExists);
                    //Check if review is legacy review
                    if (!validReviewMetaInfoExists)
                    {
                        // A review without valid meta info is treated as legacy: it is first added
                        // to Mongo and then read back, so the report still gets meta info for it.
                        if (AddLegacyReviewToMongo(reviewRequest) == WAStatusCode.NoError)
                        {
                            reviewMetaInfo = GetReviewMetaInfoFromMongo(requestId, false);
                        }
                        else
                        {
                            // This exception is not a WebFaultException, so the general catch
                            // below turns it into a ReviewExistCheckFailed fault carrying this
                            // message.
                            throw new CustomWebServiceException(WAStatusCode.GetContentFailed, "Review does not exist in Mongo.");
                        }
                    }
                    // This check is stricter than the one in cancellation: approvers must be
                    // present, so a review with only stakeholders and no approver list fails here
                    // with FeedbackReadFailed.
                    if (reviewMetaInfo == null || reviewMetaInfo.Items == null || reviewMetaInfo.Approvers == null)
                    {
                        DebugLogger.LogDebug("Feedback Request with id: " + reviewRequest.Id + " did not have valid meta info");
                        ExceptionDetails exception = new ExceptionDetails
                        {
                            Status = ExceptionCode.FeedbackReadFailed,
                            Details = "Feedback Request with id: " + reviewRequest.Id + " did not have valid meta info"
                        };
                        DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                        throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Failed to get request work item");
                    ExceptionDetails exception = new ExceptionDetails
                    {
                        Status = ExceptionCode.FeedbackNotFound
                    };
                    DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                    throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails exception = new ExceptionDetails
                {
                    Status = ExceptionCode.ReviewExistCheckFailed,
                    Details = ex.Message
                };
                DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
                throw new WebFaultException<ExceptionDetails>(exception, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogDebug("ReviewRepository.GetReviewDetails::End");
            return reviewMetaInfo;
        }

        #region Private Methods

        /// <summary>
        /// Checks if review due date passed
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <returns></returns>
        private bool CheckReviewDueDateExpired(ReviewMetaInfo reviewMetaInfo)
        {
            // Returns true only when a due date can be parsed and the end of that day has passed;
            // a missing or unparsable date yields false.
            DebugLogger.LogStart("ReviewRepository", "CheckReviewDueDateExpired");
            //returning false by default if there is not due day
            bool dueDateExpired = false;
            string dateString = reviewMetaInfo.DueDate;
            DateTime dueDate;
            // The invariant culture is used so the stored date string parses the same way whatever
            // the server's regional settings are.
            bool isValid = DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate);
            if (!isValid)
            {
                //if the check is for legacy review, trim the string to expected length as legacy review dates are sometimes causing exception
                if(CheckForLegacyReview(reviewMetaInfo))
                {
                    // The fallback skips the first four characters and takes the next eleven,
                    // which must read as a three-letter month, a two-digit day and a four-digit
                    // year separated by spaces; the length check keeps Substring(4, 11) inside the
                    // string, and strings of 15 characters or fewer stay invalid.
                    if (dateString != null && dateString.Length > 15)
                    {
                        isValid = DateTime.TryParseExact(dateString.Substring(4, 11), "MMM dd yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate);
                    }
                }
            }

            if (isValid)
            {
                // Adding 23:59:59 moves the parsed date to the last second of its day, so a review
                // stays open for the whole due day and expires only after it.
                dueDate = dueDate.AddHours(23); //23
                dueDate = dueDate.AddMinutes(59); //59
                dueDate = dueDate.AddSeconds(59);
                // The current time is taken in UTC while the parsed due date is used as parsed, so
                // the comparison treats the stored date as a UTC date.
                DateTime currentDate = DateTime.Now.ToUniversalTime();
                if (DateTime.Compare(dueDate, currentDate) < 0)
                {
                    dueDateExpired = true;
                }
            }
            DebugLogger.LogEnd("ReviewRepository", "CheckReviewDueDateExpired");
            return dueDateExpired;
        }

        /// <summary>
        /// To change Review server element state to close and updates it with closed comments based on due date reached or review completion
        /// </summary>
        /// <param name="reviewElement"></param>
        /// <param name="dueDateExpired"></param>
        /// <returns></returns>
        private bool UpdateReviewElementStateToCloseWithComment(IServerElement reviewElement, bool dueDateExpired)
        {
            // Closes a review element and posts a closing discussion comment; the return value
            // reports only whether that comment was added, not whether the state change saved.
            DebugLogger.LogStart("ReviewRepository", "UpdateReviewElementStateToCloseWithComment");
            bool commentSuccessful = true;
            string comment = string.Empty;
            if (reviewElement == null)
            {
                commentSuccessful = false;
                DebugLogger.LogInfo("Parmeters null");
                DebugLogger.LogEnd("ReviewRepository", "UpdateReviewElementStateToCloseWithComment");
                return commentSuccessful;
            }
            // A review in the failed (cancelled) state keeps that state and is not moved to
            // closed, but it still gets the closing comment below.
            if (!string.Equals(reviewElement.State, CONST_REVIEW_FAILED_STATE_VALUE))
            {
                reviewElement.PartialOpen();
                reviewElement.Properties["System.State"].Value = CONST_REVIEW_CLOSED_STATE_VALUE;
                OperationResult updateReviewStatusResult = reviewElement.Save();
                // A failed state save is only logged and does not change the return value, so a
                // caller that sees true cannot assume the element is closed.
                if (updateReviewStatusResult.OperationStatus != OperationStatusTypes.Success)
                {
                    DebugLogger.LogInfo("Request server element state value change failed element id= " + reviewElement.Id.ToString());
                    if (updateReviewStatusResult.ExceptionObject != null)
                    {
                        DebugLogger.LogError(updateReviewStatusResult.ExceptionObject);
                    }
                }
            }
            // The caller's flag picks the wording: the due-date-expired comment for reviews closed
            // by their deadline, the completed comment otherwise.
            if (dueDateExpired)
            {
                comment = CONST_REVIEW_DATEEXPIRE_COMMENT;
            }
            else
            {
                comment = CONST_REVIEW_COMPLETED_COMMENT;
            }
            // Both templates carry the review id and title placeholders, filled in from the
            // element before posting.
            comment = comment.Replace("@reviewid", reviewElement.Id.ToString());
            comment = comment.Replace("@reviewtitle", reviewElement.Title);
            // The comment is added through AddDiscussions with the element id as text; a
            // non-success result is the only thing that makes this method return false.
            OperationResult addCommentResult = AddDiscussions(reviewElement.Id.ToString(), true, true, comment);
            if (addCommentResult.OperationStatus != OperationStatusTypes.Success)
            {
                commentSuccessful = false;
                DebugLogger.LogInfo("Comment could not be added successful in auto close review Id=" + reviewElement.Id.ToString());
            }
            DebugLogger.LogEnd("ReviewRepository", "UpdateReviewElementStateToCloseWithComment");
            return commentSuccessful;
        }

        /// <summary>
        /// To update the comment and account name for newly created comment to 
        /// server element and review meta info
        /// </summary>
        /// <param name="reviewServerElement"></param>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="comment"></param>
        public void UpdateCommentInReviewMetaInfoAndSeverElement(IServerElement ReviewServerElement, ReviewMetaInfo reviewMetaInfo, string comment)
        {
            // Records a new comment in two places: the server element's discussions and the review
            // meta info's discussion list. Each side is skipped on its own when its argument is
            // null, and this method does not save either one.
            DebugLogger.LogStart("ReviewRepository", "AddCommentInReviewMetaInfoAndSeverElement");
            // The parsed pair supplies the comment text with account names resolved; when its
            // value is null the raw comment is stored as the actual content instead.
            KeyValuePair<string, string> actualCommentWithAccountName = GetActualCommentWithAccountName(comment);
            if (ReviewServerElement == null)
            {
                DebugLogger.LogInfo("ReviewServerElement is null)");
            }
            else
            {
                // The raw comment, not the resolved one, goes to the server element; a null return
                // is only logged.
                IServerElementDiscussion reviewdiscussionsCollection = ReviewServerElement.Discussions.AddComment(comment);
                if (reviewdiscussionsCollection == null)
                {
                    DebugLogger.LogInfo("ReviewServerElement discussion not updated.");
                }
            }
            if (reviewMetaInfo != null)
            {
                // The discussion list is created on first use so the new entry can be appended to
                // a meta info that has no discussions yet.
                reviewMetaInfo.Discussions = reviewMetaInfo.Discussions ?? new DiscussionModelCollection();
                DiscussionModel discussionModel = new DiscussionModel
                {
                    Content = comment,
                    ActualContent = actualCommentWithAccountName.Value == null ? comment : actualCommentWithAccountName.Value,
                    Name = mPersistenceServer.TfsLoggedInUserInfo.DisplayName,
                    UserDetails = mPersistenceServer.TfsLoggedInUserInfo,
                    TimeStamp = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                    Exists = true
                };
                reviewMetaInfo.Discussions.Add(discussionModel);
            }
            DebugLogger.LogEnd("DiscussionRepository", "AddCommentInReviewMetaInfoAndSeverElement");
        }

        /// <summary>
        /// To get the reports from server elment attachment for a particular report type
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <param name="requestServerElement"></param>
        /// <param name="reportType"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private ReportResult GetReportFromWorkitemAttachment(ReviewMetaInfo reviewMetaInfo, IServerElement requestServerElement, ReviewReportType reportType, string name)
        {
            // Returns the stored report file for the given report type, or null when no attachment
            // of that type is found on the element or an exception occurs.
            DebugLogger.LogStart("ReviewRepository", "GetReportFromWorkitemAttachment");
            ReportResult reportResult = null;

            try
            {
                IServerElementAttachment pdfAttachmentRef = null;
                List<ReviewAttachment> reviewAttachements = reviewMetaInfo.ReviewAttachment;
                if (reviewAttachements != null)
                {
                    // Only meta-info attachments of the requested report type are considered; a
                    // null attachment list leaves pdfAttachmentRef null and the method returns
                    // null.
                    List<ReviewAttachment> reportReviewAttachements = reviewAttachements.FindAll(delegate (ReviewAttachment attachment)
                    {
                        return attachment.AttachmentType == reportType;
                    });
                    if (reportReviewAttachements != null && reportReviewAttachements.Count > 0)
                    {
                        IServerElementAttachmentCollection attachments = requestServerElement.Attachments;

                        bool found = false;
                        // The first meta-info attachment, in list order, whose id matches an
                        // attachment on the server element wins; the found flag stops the outer
                        // loop once the inner loop has matched.
                        for (int attachmentIndex = 0; attachmentIndex < reportReviewAttachements.Count; attachmentIndex++)
                        {
                            if (found)
                            {
                                break;
                            }
                            ReviewAttachment reviewAttachment = reportReviewAttachements[attachmentIndex];
                            for (int index = 0; index < attachments.Count; index++)
                            {
                                IServerElementAttachment elementAttachment = attachments[index];
                                if (elementAttachment.Id == reviewAttachment.AttachmentId)
                                {
                                    pdfAttachmentRef = elementAttachment;
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }

                }

                if (pdfAttachmentRef != null)
                {
                    // The temporary file takes the caller's name plus ".pdf" when the attachment's
                    // extension is ".pdf", and ".docx" for any other extension.
                    string reportFileName = Path.Combine(Path.GetTempPath(), name + (pdfAttachmentRef.Extension == ".pdf" ? ".pdf" : ".docx"));
                    byte[] pdfFileBytes = null;
                    // The download address is the attachment's own URI with its file-id query part
                    // swapped for the file-name GUID part, so the file is fetched by GUID rather
                    // than by id.
                    Uri sourceUri = new Uri(pdfAttachmentRef.Uri.ToString().Replace("FileID=" + pdfAttachmentRef.Id, "FileNameGuid=" + pdfAttachmentRef.FileGuid));
                    if (mPersistenceServer.DownloadFileFromTfsServer(sourceUri, reportFileName).OperationStatus == OperationStatusTypes.Success)
                    {
                        FileInfo fileinfo = new FileInfo(reportFileName);
                        pdfFileBytes = File.ReadAllBytes(fileinfo.FullName);
                    }
                    // A result is built whenever an attachment matched, even if the download did
                    // not succeed; in that case FileBytes is null, so callers need to check the
                    // bytes and not only Success.
                    reportResult = new ReportResult();
                    reportResult.ReportName = name;
                    if (pdfAttachmentRef.Extension == ".pdf")
                    {
                        reportResult.ReportOutputType = ReportOutputType.pdf;
                    }
                    else
                    {
                        reportResult.ReportOutputType = ReportOutputType.docx;
                    }
                    reportResult.Success = true;
                    reportResult.FileBytes = pdfFileBytes;
                    return reportResult;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd("ReviewRepository", "GetReportFromWorkitemAttachment");
            return reportResult;
        }

        /// <summary>
        /// Checks if review is assigned to current user or not
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <returns></returns>
        private bool CheckIfReviewAssignedToMe(ReviewMetaInfo reviewMetaInfo)
        {
            // True when the logged-in user's id appears in the stakeholder list or the approver
            // list; a null meta info or two null lists give false.
            DebugLogger.LogDebug("ReviewRepository.CheckIfReviewAssignedToMe::Start");
            string currentUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;
            bool assignedToMe = false;

            if (reviewMetaInfo != null)
            {
                if ((reviewMetaInfo.StakeHolders != null && reviewMetaInfo.StakeHolders.Exists(delegate (UserInfo user)
                {
                    return user.Id == currentUserId;
                }))
                ||
                (reviewMetaInfo.Approvers != null && reviewMetaInfo.Approvers.Exists(delegate (UserInfo user)
                {
                    return user.Id == currentUserId;
                }))
                )
                {
                    assignedToMe = true;
                }
            }
            DebugLogger.LogDebug("ReviewRepository.CheckIfReviewAssignedToMe::End");
            return assignedToMe;
        }

        /// <summary>
        /// Gets the closed review status from the approved, rejected and not rated
        /// counts of the stake holders, or of the approvers when there are no
        /// stake holders
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <returns></returns>
        private ClosedReviewStatus GetClosedReviewStatus(ReviewMetaInfo reviewMetaInfo)
        {
            // Starts from AllNotResponded, which is also the result when there is no reviewer info
            // at all.
            DebugLogger.LogDebug("ReviewRepository.GetClosedReviewStatus::Start");
            ClosedReviewStatus closedReviewStatus = ClosedReviewStatus.AllNotResponded;
            //Using the Reviewers Info list to get Reviewers count, approved count, rejected count and not rated on basis on discussion
            List<ReviewersInfo> reviewersInfoList = GetReviwersInfo(reviewMetaInfo);
            int stakeHoldersTotalCount = 0;
            int stakeHoldersApprovedCount = 0;
            int stakeHoldersRejectedCount = 0;
            int stakeHoldersNotRatedCount = 0;
            int approversTotalCount = 0;
            int approversApprovedCount = 0;
            int approversNotRatedCount = 0;
            if (reviewersInfoList != null && reviewersInfoList.Count > 0)
            {
                for (int index = 0; index < reviewersInfoList.Count; index++)
                {
                    ReviewersInfo reviewersInfo = reviewersInfoList[index];
                    if (reviewersInfo.ReviewerType == ReviewerType.StakeHolder)
                    {
                        stakeHoldersTotalCount = stakeHoldersTotalCount + reviewersInfo.TotalCount;
                        stakeHoldersApprovedCount = stakeHoldersApprovedCount + reviewersInfo.ApprovedCount;
                        stakeHoldersRejectedCount = stakeHoldersRejectedCount + reviewersInfo.RejectedCount;
                        stakeHoldersNotRatedCount = stakeHoldersNotRatedCount + reviewersInfo.NotRatedCount;
                    }
                    else if (reviewersInfo.ReviewerType == ReviewerType.Approver)
                    {
                        approversTotalCount = approversTotalCount + reviewersInfo.TotalCount;
                        approversApprovedCount = approversApprovedCount + reviewersInfo.ApprovedCount;
                        approversNotRatedCount = approversNotRatedCount + reviewersInfo.NotRatedCount;
                    }
                    //if stake holders available than checks review status on basis of stakeholders
                    if (stakeHoldersTotalCount > 0)
                    {
                        // Each all-branch needs the other two counts at zero and its own count
                        // equal to the total, so for example 2 of 2 approved with nothing rejected
                        // or unrated gives AllApproved.
                        if (stakeHoldersApprovedCount > 0 && stakeHoldersApprovedCount == stakeHoldersTotalCount && stakeHoldersRejectedCount == 0 && stakeHoldersNotRatedCount == 0)
                        {
                            //if all stake holder gives approval the review is approved
                            closedReviewStatus = ClosedReviewStatus.AllApproved;
                        }
                        else if (stakeHoldersRejectedCount > 0 && stakeHoldersRejectedCount == stakeHoldersTotalCount && stakeHoldersApprovedCount == 0 && stakeHoldersNotRatedCount == 0)
                        {
                            //if all stakeholder gives rejection the review is rejected
                            closedReviewStatus = ClosedReviewStatus.AllRejected;
                        }
                        else if (stakeHoldersNotRatedCount > 0 && stakeHoldersNotRatedCount == stakeHoldersTotalCount && stakeHoldersApprovedCount == 0 && stakeHoldersRejectedCount == 0)
                        {
                            //if there is no stack holder who given approval or rejection then review is not rated
                            closedReviewStatus = ClosedReviewStatus.StakeHolderAllNotResponded;
                        }
                        else if (stakeHoldersApprovedCount > 0 && stakeHoldersRejectedCount > 0 && stakeHoldersNotRatedCount == 0)
                        {
                            //some stake holders approved and the others rejected
                            closedReviewStatus = ClosedReviewStatus.SomeApprovedSomeRejected;
                        }
                        else if (stakeHoldersApprovedCount > 0 && stakeHoldersRejectedCount > 0 && stakeHoldersNotRatedCount > 0)
                        {
                            //some stake holders approved, some rejected and the others have given no comment
                            closedReviewStatus = ClosedReviewStatus.SomeApprovedSomeRejectedSomeNotResponded;
                        }
                        else if (stakeHoldersApprovedCount > 0 && stakeHoldersRejectedCount == 0 && stakeHoldersNotRatedCount > 0)
                        {
                            //review which is approved by some stakeholders and others have given no comment
                            closedReviewStatus = ClosedReviewStatus.SomeApprovedSomeNotRespondd;
                        }
                        else if (stakeHoldersApprovedCount == 0 && stakeHoldersRejectedCount > 0 && stakeHoldersNotRatedCount > 0)
                        {
                            //this case is considered as there is rejected comment then review is changes required
                            closedReviewStatus = ClosedReviewStatus.SomeRejectedSomeNotRespondd;
                        }
                    }
                    //if not there is no stack holders review then checks review status in acoius cases on basis of aprovers
                    else if (approversTotalCount > 0)//if no stack holders review
                    {
                        if (approversApprovedCount > 0 && approversApprovedCount == approversTotalCount && approversNotRatedCount == 0)
                        {
                            //if all approver gives approval the review is approved
                            closedReviewStatus = ClosedReviewStatus.AllApproved;
                        }
                        else if (approversNotRatedCount > 0 && approversNotRatedCount == approversTotalCount && approversApprovedCount == 0)
                        {
                            //if there is no approver who given approval or rejection then review is not rated
                            closedReviewStatus = ClosedReviewStatus.AllNotResponded;
                        }
                        else if (approversApprovedCount > 0 && approversNotRatedCount > 0)
                        {
                            //review which is approved by some approver and others have given no comment
                            closedReviewStatus = ClosedReviewStatus.SomeApprovedSomeNotRespondd;
                        }
                    }
                }
            }
            DebugLogger.LogDebug("ReviewRepository.GetClosedReviewStatus::End");
            return closedReviewStatus;
        }

        /// <summary>
        /// Checks if all reviewers has completed their review
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <returns></returns>
        private bool ReviewCompleted(ReviewMetaInfo reviewMetaInfo)
        {
            // Returns true only when every required reviewer has finished; a null meta info, or
            // empty or null stakeholder and approver lists, give false.
            DebugLogger.LogDebug("ReviewRepository.CheckAlLReviewersMarkCompletedtTheirReviews::Start");
            bool result = false;
            if (reviewMetaInfo != null)
            {
                List<UserInfo> reviewerInfos = reviewMetaInfo.StakeHolders;
                List<UserInfo> approversInfo = reviewMetaInfo.Approvers;
                List<UserBasedStateAtReview> userBaseStateInfo = reviewMetaInfo.UserBasedStateInfo;
                // With both stakeholders and approvers present, stakeholders are checked first
                // from the per-user state list and approvers only if every stakeholder passed.
                if ((reviewerInfos != null && reviewerInfos.Count > 0) && (approversInfo != null && approversInfo.Count > 0))
                {
                    //check reviewer is reviewer is completed from userBasedStateInfo
                    if (userBaseStateInfo != null)
                    {
                        // Each stakeholder needs a per-user state entry with the same id in the
                        // Closed state; the first stakeholder without one stops the loop with
                        // false.
                        for (int index = 0; index < reviewerInfos.Count; index++)
                        {
                            UserInfo reviewerInfo = reviewerInfos[index];
                            result = userBaseStateInfo.Exists(delegate (UserBasedStateAtReview reviewer)
                            {
                                return reviewer.ReviewerId == reviewerInfo.Id && reviewer.State == ReviewStates.Closed;
                            });
                            if (!result) { break; }
                        }
                    }
                    //Check approver is completed from discussion
                    if (result)
                    {
                        List<ReviewersInfo> reviewersInfoList = GetReviwersInfo(reviewMetaInfo);
                        for (int approverIndex = 0; approverIndex < approversInfo.Count; approverIndex++)
                        {
                            UserInfo reviewerInfo = approversInfo[approverIndex];
                            // An approver is checked only when reviewer info exists; if the list
                            // is null or empty the loop leaves result at true from the stakeholder
                            // check.
                            if (reviewersInfoList != null && reviewersInfoList.Count > 0)
                            {
                                result = reviewersInfoList.Exists(delegate (ReviewersInfo reviewer)
                                {
                                    // A match needs an entry with the approver's id and the
                                    // StakeHolder reviewer type that is either marked
                                    // review-completed or has no not-rated responses.
                                    return reviewer.Id == reviewerInfo.Id && reviewer.ReviewerType == ReviewerType.StakeHolder && (reviewer.ReviewCompleted || reviewer.NotRatedCount == 0);
                                });
                                if (!result) { break; }
                            }
                        }
                    }
                }
                //if there is no approvers and only with stakeholders
                else if (reviewerInfos != null && reviewerInfos.Count > 0 && userBaseStateInfo != null)
                {
                    for (int index = 0; index < reviewerInfos.Count; index++)
                    {
                        UserInfo reviewerInfo = reviewerInfos[index];
                        result = userBaseStateInfo.Exists(delegate (UserBasedStateAtReview reviewer)
                        {
                            return reviewer.ReviewerId == reviewerInfo.Id && reviewer.State == ReviewStates.Closed;
                        });
                        if (!result) { break; }
                    }
                }
                //if there is no stakholders and only with approvers
                else if (approversInfo != null && approversInfo.Count > 0)
                {
                    List<ReviewersInfo> reviewersInfoList = GetReviwersInfo(reviewMetaInfo);
                    for (int index = 0; index < approversInfo.Count; index++)
                    {
                        UserInfo reviewerInfo = approversInfo[index];
                        if (reviewersInfoList != null && reviewersInfoList.Count > 0)
                        {
                            result = reviewersInfoList.Exists(delegate (ReviewersInfo reviewer)
                            {
                                return reviewer.Id == reviewerInfo.Id && reviewer.ReviewerType == ReviewerType.StakeHolder && (reviewer.ReviewCompleted || reviewer.NotRatedCount == 0);
                            });
                            if (!result) { break; }
                        }
                    }
                }
            }
            DebugLogger.LogDebug("ReviewRepository.CheckAlLReviewersMarkCompletedtTheirReviews::End");
            return result;
        }

        /// <summary>
        /// Checks if current user responded to all review items
        /// </summary>
        /// <param name="reviewMetaInfo"></param>
        /// <returns></returns>
        private bool CheckIfCurrentUserRespondedAllItems(ReviewMetaInfo reviewMetaInfo)
        {
            // Compares the number of review items the logged-in user has responded to with the
            // total item count; Items must not be null, since the loop reads it directly.
            DebugLogger.LogDebug("ReviewRepository.CheckIfCurrentUserRespondedAllItems::Start");
            string currentUserId = mPersistenceServer.TfsLoggedInUserInfo.Id;
            int totalRespondedCount = 0;
            foreach (ReviewItemInfo item in reviewMetaInfo.Items)
            {
                if (item != null && item.ResponseMetaInfos != null)
                {
                    // The break counts an item at most once, even when the user has several
                    // responded entries on it.
                    foreach (ReviewResponseMetaInfo metaInfo in item.ResponseMetaInfos)
                    {
                        if (metaInfo.ResponderId == currentUserId && metaInfo.Responded)
                        {
                            totalRespondedCount++;
                            break;
                        }
                    }
                }
            }

            // Null items, or items without response data, are still part of Items.Count but never
            // counted, so they make the result false; an empty item list gives 0 == 0 and so true.
            bool result = totalRespondedCount == reviewMetaInfo.Items.Count;
            DebugLogger.LogDebug("ReviewRepository.CheckIfCurrentUserRespondedAllItems::End");
            return result;

        }
        #endregion
    }
}
