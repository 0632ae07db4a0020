/*
 * Builds email previews for review requests and review reminders and renders them as partial
 * views, and also stores posted work-item info in session. Both preview actions turn a posted
 * ReviewRequestPreviewParam into recipients, subject, body and a due date reformatted with the
 * user's date pattern. They then put these, along with the review options, into ViewBag for the
 * partial view to read. Reminders and request previews get their text from ReviewEmailContent,
 * while due-date updates fill string templates directly. UpdateWorkItemsInSession deserializes one
 * form field and hands it to SetWorItemsInfoSession.
 */
#region Includes
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Syncfusion.HtmlConverter;
using log4net;

#endregion Includes

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// Handles two ReminderSender values; for any other value the email strings stay empty but
        /// the review options are still copied to ViewBag.
        /// </summary>
        [HttpPost]
        public ActionResult ReviewReminderPreview(int reqItemId, ReviewRequestPreviewParam reviewReminderPreviewParams)
        {
            DebugLogger.LogDebug("RevieMngt.ReviewReminderPreview(): Start");


            if (reviewReminderPreviewParams != null)
            {
                string emailTo = string.Empty;
                string dueDate = string.Empty;
                string emailContent = string.Empty;
                string emailSubject = string.Empty;
                // Fetched once so that both branches reformat a parsed due date the same way.
                string datePattern = GetDatePattern();

                DateTime requiredDateTime;

                if (reviewReminderPreviewParams.ReminderSender == ReminderSenders.ReviewReminder)
                {
                    ReviewEmailDetails reviewEmailDetails = new ReviewEmailDetails
                    {
                        Reviewers = reviewReminderPreviewParams.ReviewersInfo,
                        Approvers = reviewReminderPreviewParams.ApproversInfo,
                        Description = reviewReminderPreviewParams.ReviewDescription,
                        IsUpdateReview = false,
                        EmailIds = reviewReminderPreviewParams.SelectedEmailIds,
                        Title = reviewReminderPreviewParams.ReviewTitle
                    };
                    // The logged-in user's display name is passed as sender, and the third
                    // argument is true here where ReviewRequestPreview passes false.
                    ReviewEmailModel reviewEmailModel = ReviewEmailContent(reviewEmailDetails, LoginUserInfo.DisplayName, true);
                    emailTo = reviewEmailModel.EmailTo;
                    emailSubject = reviewEmailModel.EmailSubject;
                    emailContent = reviewEmailModel.EmailContent;
                    if (reviewReminderPreviewParams.DueDate != null)

                    {
                        // Only a month/day/year string with one- or two-digit month and day and a
                        // four-digit year parses in the invariant culture. Any other text, such as
                        // a year-first string, is shown exactly as posted.
                        if (DateTime.TryParseExact(reviewReminderPreviewParams.DueDate, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out requiredDateTime))
                        {
                            dueDate = CommonUtility.GetFormattedDateTimePattern(requiredDateTime, datePattern, 0, false);
                        }
                        else
                        {
                            dueDate = reviewReminderPreviewParams.DueDate;
                        }
                    }
                }
                else if (reviewReminderPreviewParams.ReminderSender == ReminderSenders.DueDateUpdated)
                {
                    // Without selected ids emailTo stays empty, and the preview still renders.
                    if (reviewReminderPreviewParams.SelectedEmailIds != null)
                    {
                        // Recipients become a single comma-separated string, for example two ids
                        // give "a,b".
                        emailTo = string.Join(",", reviewReminderPreviewParams.SelectedEmailIds.ToArray());
                    }
                    if (reviewReminderPreviewParams.DueDate != null)

                    {
                        if (DateTime.TryParseExact(reviewReminderPreviewParams.DueDate, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out requiredDateTime))
                        {
                            dueDate = CommonUtility.GetFormattedDateTimePattern(requiredDateTime, datePattern, 0, false);
                        }
                        else
                        {
                            dueDate = reviewReminderPreviewParams.DueDate;
                        }
                    }
                    // The sender shown is the request's CreatedBy value, not the logged-in user
                    // used in the reminder branch.
                    string senderName = reviewReminderPreviewParams.CreatedBy;
                    // An empty dueDate comes either from a null DueDate or from an empty string,
                    // which fails the parse and falls back to itself. In both cases the "due date
                    // removed" templates are chosen.
                    if (String.IsNullOrEmpty(dueDate))
                    {
                        emailContent = CONST_REVIEW_EMAIL_DUEDATE_CLEAR;
                        emailSubject = CONST_REVIEW_EMAILSUBJECT_DUEDATE_REMOVED;
                    }
                    else
                    {
                        // Both templates carry a [DueDate] placeholder that takes the already
                        // formatted date.
                        emailContent = (CONST_REVIEW_EMAIL_DUEDATE_UPDATED).Replace("[DueDate]", dueDate);
                        emailSubject = (CONST_REVIEW_EMAILSUBJECT_DUEDATE_UPDATED).Replace("[DueDate]", dueDate);
                    }
                    emailContent = emailContent.Replace(CONST_REVIEW_SENDER_TAG, senderName);
                    string requestTitle = reviewReminderPreviewParams.ReviewTitle;
                    // Only the subject gets the shortened title. A 30-character title keeps its
                    // first 25 characters plus "...", giving 28.
                    if (requestTitle.Length > 25)
                    {
                        requestTitle = requestTitle.Substring(0, 25);
                        requestTitle += "...";
                    }
                    emailSubject = emailSubject.Replace(CONST_REVIEW_TITLE_TAG, requestTitle);
                }

                // These ViewBag keys are what the partial view reads, so renaming one here means
                // changing the view too.
                ViewBag.emailTo = emailTo;
                ViewBag.emailSubject = emailSubject;
                ViewBag.emailContent = emailContent;
                ViewBag.dueDate = dueDate;

                ViewBag.approveAsPackage = reviewReminderPreviewParams.ApproveAsPackage;
                ViewBag.passwordOnApproval = reviewReminderPreviewParams.PasswordOnApproval;
                ViewBag.postState = reviewReminderPreviewParams.PostState;
                ViewBag.changeState = reviewReminderPreviewParams.ChangeState;
                // Stored as the enum's integer value, so the view sees a number rather than the
                // enum name.
                ViewBag.reminderSender = (int)reviewReminderPreviewParams.ReminderSender;
                ViewBag.autoCloseReviewRule = reviewReminderPreviewParams.AutoCloseRuleApplied;
            }


            // When the params are null nothing is set in ViewBag, yet the partial view is still
            // rendered below.
            DebugLogger.LogDebug("RevieMngt.ReviewReminderPreview(): End");
            return PartialView();
        }

        /// <summary>
        /// Expects the "workItemsCollection" form field to hold JSON for a WorkItemInfoCollection.
        /// A JSON "null" deserializes to null and leaves the session untouched.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateWorkItemsInSession()
        {
            DebugLogger.LogDebug("RevieMngt.UpdateWorkItemsInSession(): Start");

            var workItemInfoCollection = JsonConvert.DeserializeObject<WorkItemInfoCollection>(this.Request.Form["workItemsCollection"]);
            if (workItemInfoCollection != null)
            {
                SetWorItemsInfoSession(workItemInfoCollection);
            }

            DebugLogger.LogDebug("RevieMngt.UpdateWorkItemsInSession(): End");

            // The empty JsonResult carries no data; the caller only learns that the request
            // completed.
            return new JsonResult();
        }

        /// <summary>
        /// Unlike the reminder preview, this one formats the due date before building the email. It
        /// also passes removed reviewers and approvers plus IsUpdateReview, so update previews can
        /// reflect changes to the participant list.
        /// </summary>
        [HttpPost]
        public ActionResult ReviewRequestPreview (ReviewRequestPreviewParam reqReviewPreviewParams)
        {
            DebugLogger.LogDebug("RevieMngt.ReviewRequestPreview(): Start");

            string datePattern = GetDatePattern();

            if (reqReviewPreviewParams != null)
            {
                DateTime requiredDateTime;
                string dueDate = string.Empty;
                string emailTo = string.Empty;
                string emailSubject = string.Empty;
                string emailContent = string.Empty;

                // Uses the same M/d/yyyy rule as the reminder preview: a parsed date is
                // reformatted with datePattern, and unparsable text is kept as posted.
                if (reqReviewPreviewParams.DueDate != null)
                {
                    if (DateTime.TryParseExact(reqReviewPreviewParams.DueDate, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out requiredDateTime))
                    {
                        dueDate = CommonUtility.GetFormattedDateTimePattern(requiredDateTime, datePattern, 0, false);
                    }
                    else
                    {
                        dueDate = reqReviewPreviewParams.DueDate;
                    }
                }

                ReviewEmailDetails reviewEmailDetails = new ReviewEmailDetails
                {
                    Reviewers = reqReviewPreviewParams.ReviewersInfo,
                    DeletedReviewers = reqReviewPreviewParams.DeletedReviewersInfo,
                    Approvers = reqReviewPreviewParams.ApproversInfo,
                    DeletedApprovers = reqReviewPreviewParams.DeletedApproversInfo,
                    Description = reqReviewPreviewParams.ReviewDescription,
                    EmailIds = reqReviewPreviewParams.SelectedEmailIds,
                    IsUpdateReview = reqReviewPreviewParams.IsUpdateReview,
                    Title = reqReviewPreviewParams.ReviewTitle
                };
                // Passes false as the third argument, while the reminder branch passes true for
                // the same helper.
                ReviewEmailModel reviewEmailModel = ReviewEmailContent(reviewEmailDetails, LoginUserInfo.DisplayName, false);
                emailTo = reviewEmailModel.EmailTo;
                emailSubject = reviewEmailModel.EmailSubject;
                // The session anchor placeholder is swapped for the no-link constant, so the
                // preview body shows no session link.
                emailContent = reviewEmailModel.EmailContent.Replace(CONST_REVIEW_SESSION_ANCHOR_TAG, CONST_REVIEW_SESSION_NO_LINK);

                ViewBag.emailTo = emailTo;
                ViewBag.emailSubject = emailSubject;
                ViewBag.emailContent = emailContent;
                ViewBag.dueDate = dueDate;
                // These option flags are passed through unchanged for the view to display next to
                // the email.
                ViewBag.approveAsPackage = reqReviewPreviewParams.ApproveAsPackage;
                ViewBag.passwordOnApproval = reqReviewPreviewParams.PasswordOnApproval;
                ViewBag.postState = reqReviewPreviewParams.PostState;
                ViewBag.changeState = reqReviewPreviewParams.ChangeState;
                ViewBag.AutoCloseReviewRule = reqReviewPreviewParams.AutoCloseRuleApplied;
            }

            DebugLogger.LogDebug("RevieMngt.ReviewRequestPreview(): End");
            return PartialView();
        }
    }
}
