/*
 * Holds the constants and entry actions of the review-management controller. ReviewMngt sends a
 * telemetry event, puts an editor serial code, a stakeholder-license flag and the isFileOpening
 * flag into ViewBag, and renders its view. StartupReviewMngt and PopupReviewMngt render their
 * views with no model. Most of the code is string templates: email bodies and subjects whose
 * bracket and brace tokens are filled in by string replacement, plus key strings, tree node texts
 * with their ids, and slash-joined paths. Several fragment constants only work while they stay
 * character-for-character equal to text inside a larger template.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.Common;

using torneTo.Web.UI.Areas.ReviewMngt.Models;
namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        private ExceptionDetails mLastExceptionOccured;
        private ReviewResponseFieldFilter mAllResponsesFilterData;

        #region Constants
        /// <summary>
        /// Generic user-facing error texts. They point to the logs instead of giving exception
        /// details.
        /// </summary>
        private const string CONST_SENDING_REQUEST_ERROR = "Some Error occured in sending review request. (see logs for error)";
        private const string CONST_SENDING_RESPONSE_ERROR = "Some Error occured in sending review response. (see logs for error)";
        private const string CONST_SENDING_RESEND_REMINDER_INVALID_PARAM_ERROR = "Invalid parameter to send resend reminder.";
        /// <summary>
        /// Starts with a space so it can follow a list of user names directly. Its {0} must be
        /// filled by String.Format, so this text must not gain any other literal braces.
        /// </summary>
        private const string CONST_DUPLICATE_USER = " is/are already added, please remove to {0} the review";

        /// <summary>
        /// Key strings for per-user stored state. Every value here and in
        /// SESSION_FOUND_WORKITEM_INFO_COLLECTION is distinct, so entries under different keys
        /// never overwrite each other. A new key must not reuse an existing value.
        /// </summary>
        private const string SESSION_WORK_ITEMS_INFO = "workitemsinfo";
        private const string SESSION_REVIEWING_ITEMS_INFO = "reviewingitemsinfo";
        private const string SESSION_MY_REVIEW_ITEMS_INFO = "myreviewitemsinfo";
        private const string SESSION_WORKITEM_REVISION_RANGE_INFO = "workitemrevisionrangeinfo";
        private const string SESSION_WORKITEM_REVISION_RESPONSE_INFO = "workitemrevisionresponseinfo";
        private const string SESSION_WORKITEM_UPDATE_RANGE_INFO = "workitemupdaterangeinfo";
        private const string SESSION_WORKITEM_UPDATE_RESPONSE_INFO = "workitemupdateresponseinfo";
        private const string SESSION_REVIEW_RESPONSE_FIELD_FILTER = "reviewresponsefieldfilter";
        private const string SESSION_MY_EXPIRED_REVIEW_ITEMS_INFO = "myexpiredreviewitemsinfo";
        private const string SESSION_ASSIGNED_TO_ME_ITEMS_INFO = "assignedtoitemsinfo";
        private const string SESSION_RESP_CUSTOM_STATES_INFO = "customstateinfo";
        private const string SESSION_SHOW_REVIEW_RESPONSE_ACTIONS = "showreviewresponseactions";
        private const string SESSION_AREA_PATH_FILTER_INFO = "areapathfilterinfo";
        private const string SESSION_SELECTED_TEAM_INFO = "selectedteaminfo";

        /// <summary>
        /// Pipe-separated tab descriptor; adding or removing a '|' shifts every later field for
        /// whatever splits it.
        /// </summary>
        private const string CONST_REVIEWMNGT_TAB_STRING = "REVIEW MANAGEMENT|ReviewMngt|ReviewMngt|ReviewMngt" +
            "|ig-reviewmngt-container|torneTo.Web.ReviewManagement";

        /// <summary>
        /// Uses positional {0} and {1} placeholders, so it is filled with String.Format rather than
        /// token replacement.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_SUBJECT = "{0} is inviting you to provide review on {1}";
        /// <summary>
        /// Token replaced with generated item markup in CONST_REVIEW_ITEM_REJECT_EMAIL_CONTENT.
        /// </summary>
        private const string CONST_REVIEW_ITEMS_TAG = "[rvmitems]";
        private const string CONST_REVIEW_DESC_HEADING_TAG = "[rvmdescheading]";
        /// <summary>
        /// Contains its own [rvmpurposecontent] token, which has to be replaced after this fragment
        /// is inserted.
        /// </summary>
        private const string CONST_REVIEW_PURPOSE_EMAIL_CONTENT = "<p style='font-weight:bold;padding-top:10px;margin-bottom: 4px;'>Review Message</p><p>[rvmpurposecontent]</p></br>";
        private const string CONST_REVIEW_WI_DETAIL_CONTENT = "<p>[rvmwidetail]</p>";
        private const string CONST_REVIEW_DESC_HEADING_CONTENT = "<p style='font-weight:bold;padding-top:10px;margin-bottom: 4px;'>Review Message</p>";

        /// <summary>
        /// Contains [rvmworkitemtitle], the same token as CONST_REVIEW_WI_TITLE_TAG, so one
        /// replacement fills it.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_CONTENT_WI_ID_TITLE = "Following are the stakeholders of a review \"[rvmworkitemtitle]\":";

        private const string CONST_REVIEW_DESC_HEADING_CONTENT_APPROVERS = "<p style='font-weight:bold;padding-top:10px;margin-bottom: 4px;'>Approver(s):</p>";
        private const string CONST_REVIEW_DESC_HEADING_CONTENT_REVIEWERS = "<p style='font-weight:bold;padding-top:10px;margin-bottom: 4px;'>Reviewer(s):</p>";
        /// <summary>
        /// One line per stakeholder, built by replacing [Name], [AccountName], [Role] and [Status].
        /// For a user with no status, removing CONST_REVIEW_USER_STATUS_STYLE_TAG drops the bold
        /// status entirely; for example the line becomes "&lt;p&gt;N &amp;lt;A&amp;gt; **[R]**
        /// &lt;/p&gt;".
        /// </summary>
        private const string CONST_REVIEW_USERS_NAMES_CONTENT = "<p>[Name] &lt;[AccountName]&gt; **[[Role]]** <b>([Status])</b></p>";

        private const string CONST_REVIEW_PURPOSE_WI_ID_TITLE_CONTENT = "<p>Following are the stakeholders of a review";
        private const string CONST_REVIEW_WI_ID_TITLE_CONTENT = "<p style=\"padding-left:15px;\">Following are the stakeholders of a review";

        private const string CONST_REVIEW_USER_NAME_TAG = "[Name]";
        private const string CONST_REVIEW_USER_ACCOUNT_NAME_TAG = "[AccountName]";
        private const string CONST_REVIEW_USER_ROLE_TAG = "[Role]";
        /// <summary>
        /// Matches a substring of CONST_REVIEW_USERS_NAMES_CONTENT exactly, so the whole role
        /// decoration can be cut out by replacing it with an empty string. This must be done before
        /// [Role] is replaced, or the fragment no longer matches.
        /// </summary>
        private const string CONST_REVIEW_USER_ROLE_STYLE_TAG = " **[[Role]]**";
        /// <summary>
        /// Same idea for the status: this text matches the status part of the stakeholder line only
        /// while [Status] is still unreplaced.
        /// </summary>
        private const string CONST_REVIEW_USER_STATUS_STYLE_TAG = "<b>([Status])</b>";
        private const string CONST_REVIEW_USER_STATUS_TAG = "[Status]";

        private const string CONST_REVIEW_DESC = "[rvmdesc]";
        public const string CONST_REVIEW_SENDER_TAG = "[senderName]";
        public const string CONST_REVIEW_WI_TITLE_TAG = "[rvmworkitemtitle]";
        public const string CONST_REVIEW_PROJECT_TAG = "[projectName]";

        public const string CONST_REVIEW_EMAIL_FIRST_ROW_TAG = "[emailtoprow]";
        public const string CONST_REVIEW_WI_DETAIL_TAG = "[rvmwidetail]";
        /// <summary>
        /// Equals the closing description block of CONST_REVIEW_EMAIL, so replacing it swaps or
        /// removes the whole description div instead of only the [rvmdesc] token.
        /// </summary>
        public const string CONST_REVIEW_UPDATE_REVIEW_PURPOSE_DESC = "<div style='margin-bottom: 15px;'>[rvmdesc]</div>";
        public const string CONST_REVIEW_EMAIL_FIRST_ROW_CONTENT = "Please provide your review by clicking on the following link:";

        /// <summary>
        /// Same visible link as CONST_REVIEW_SESSION_ANCHOR_TAG but with a non-navigating href.
        /// Swapping it in for the anchor disables the link.
        /// </summary>
        public const string CONST_REVIEW_SESSION_NO_LINK = "<a href=\"javascript:void(0)\" style='font-size:150%;'>Start your review session</a>";
        /// <summary>
        /// Identical to the anchor inside CONST_REVIEW_EMAIL. That match only holds until
        /// [reviewlink] is replaced, so any swap must come first.
        /// </summary>
        public const string CONST_REVIEW_SESSION_ANCHOR_TAG = "<a href=\"[reviewlink]\" style='font-size:150%;'>Start your review session</a>";

        /// <summary>
        /// Request email body with tokens [emailtoprow], [reviewlink], [rvmdescheading] and
        /// [rvmdesc]. The outermost div is left open here, and CONST_REVIEW_SENDER_NAME supplies
        /// the final closing tag, so the two must be joined for well-formed markup.
        /// </summary>
        private const string CONST_REVIEW_EMAIL = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'>" +
            "<div id='emailcontent'>" +
            "<p>Hi All,</p>" +
            "<div></br>" +
            "<p>[emailtoprow]</p>" +
            "</div>" +
            "</div></br>" +
            "<p><a href=\"[reviewlink]\" style='font-size:150%;'>Start your review session</a></p></br>" +
            "[rvmdescheading]" +
            "<div style='margin-bottom: 15px;'>[rvmdesc]</div>";

        /// <summary>
        /// Sign-off appended after CONST_REVIEW_EMAIL. Its last &lt;/div&gt; closes the outer div
        /// that the body opened.
        /// </summary>
        private const string CONST_REVIEW_SENDER_NAME = "</br><p>Thanks,</br><p>[senderName]</p></p></div>";

        /// <summary>
        /// Filled by replacing [DueDate] and [senderName]. CONST_REVIEW_EMAIL_DUEDATE_CLEAR has no
        /// [DueDate] token, so only the sender needs filling there.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_DUEDATE_UPDATED = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'>" +
            "Hi All,<br/>" +
            "<br/>" +
            "The due date of a review has been extended till \"[DueDate]\". Now you can continue your work on this review, if you want. " +
            "Also you can re-evaluate your approval/rejection decisions on work item(s).<br/>" +
            "<br/>" +
            "Thanks,<br/>" +
            "[senderName]</div>";

        private const string CONST_REVIEW_EMAIL_DUEDATE_CLEAR = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'>" +
            "Hi All,<br/>" +
            "<br/>" +
            "The due date of a review has been removed. Now you can continue your work on this review, if you want. " +
            "Also you can re-evaluate your approval/rejection decisions on work item(s).<br/>" +
            "<br/>" +
            "Thanks,<br/>" +
            "[senderName]</div>";

        /// <summary>
        /// Shared [requestTitle] token for the two due-date subjects below and the invalid-attempts
        /// email.
        /// </summary>
        private const string CONST_REVIEW_TITLE_TAG = "[requestTitle]";
        private const string CONST_REVIEW_EMAILSUBJECT_DUEDATE_UPDATED = "Due Date of Review \"[requestTitle]\" is extended till [DueDate]";
        private const string CONST_REVIEW_EMAILSUBJECT_DUEDATE_REMOVED = "Due Date of Review \"[requestTitle]\" is remove by initiator";
        /// <summary>
        /// Opens the table and writes only the header row (ID, Work Item Type, Title). Item rows
        /// and the closing &lt;/table&gt; have to be appended by the caller.
        /// </summary>
        private const string CONST_REVIEW_WORKITEM_TABLE = "<table style='margin: 10px;margin-left: 15px;width:860px; border: 1px solid black;border-collapse:collapse;'>" +
            "<tr style=' color: white; background-color: #007ACC;'>" +
            "<td valign=top  style='padding-left:4px;width:100px;border:1px solid black;'><p style='margin: 0in; margin-bottom: .0001pt; " +
            "font-size: 11.0pt; font-family:Calibri,sans-serif; text-align:left'><b><span>ID</span></b></p></td><td valign=top style='padding-left:4px;width:200px; border:1px solid black'>" +
            "<p style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif; text-align:left'><b><span>Work Item Type</span></b></p>" +
            "</td><td valign=top  style='padding-left:4px;border:1px solid black'><p style='margin: 0in; margin-bottom: .0001pt; " +
            "font-size: 11.0pt; font-family:Calibri,sans-serif; text-align:left'><b><span>Title</span></b></p></td>" +
            "</tr>";

        /// <summary>
        /// Notification body. [reviewlink] appears twice, once as href and once as visible URL;
        /// string.Replace fills every occurrence in one call. Also needs [respondername],
        /// [invalidattemptscount], [reviewid], [requestTitle] and [projectName].
        /// </summary>
        private const string CONST_RESPONSE_INVALID_ATTEMPTS_EMAIL = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'>Hi,<br/><br/>" +
            "This is an automatically generated review e-signature notification.<br/><br/>" +
            "This is to notify that the following user '[respondername]' has performed '[invalidattemptscount]' " +
            "consecutive invalid attempts while performing an approval " +
            "on work item by e-signature in the following review of project:<br/><br/>" +
            "Review: <a href=\"[reviewlink]\" style='font-size:100%;margin-left:13px;'>[reviewid]</a> - [requestTitle]<br/><br/>" +
            "Project: [projectName]<br/><br/>" +
            "URL: [reviewlink]<br/><br/>" +
            "Thanks,<br/><br/>" +
            "PeldaDex</div>";


        private const string CONST_RESPONSE_INVALID_ATTEMPTS_EMAIL_SUBJECT = "[Notification] E-Signature invalid attempt limit exceeded";

        /// <summary>
        /// Token names used with string.Replace on the templates above; changing one needs the same
        /// change in every template that holds it.
        /// </summary>
        private const string CONST_REVIEW_LINK = "[reviewlink]";
        private const string CONST_REVIEW_INVALID_ATTEMPTS_COUNT = "[invalidattemptscount]";
        private const string CONST_REVIEW_RESPONDER_NAME_TAG = "[respondername]";
        private const string CONST_REVIEW_ID_TAG = "[reviewid]";
        private const string CONST_REVIEW_NO_TOTLE = "No Title";
        private const string CONST_RESPONSE_CUSTOM_STATE_KEY = "ReviewResponseCustomState";

        /// <summary>
        /// Tree node texts paired with string ids. Ids are unique only within a group: the
        /// requested group and the assigned-to group both use "-1" to "-3".
        /// </summary>
        private const string CONST_MY_REQUESTED_REVIEWS_TEXT = "My Requested Reviews";
        private const string CONST_MY_REQUESTED_ACTIVE_REVIEWS_TEXT = "Active Requests";
        private const string CONST_MY_REQUESTED_CLOSE_REVIEWS_TEXT = "Closed Reviews";
        private const string CONST_MY_REQUESTED_REVIEWS_ID = "-1";
        private const string CONST_MY_REQUESTED_ACTIVE_REVIEWS_ID = "-2";
        private const string CONST_MY_REQUESTED_CLOSE_REVIEWS_ID = "-3";

        private const string CONST_ASSIGNED_TO_REVIEWS_TEXT = "Reviews Assigned To Me";
        private const string CONST_ASSIGNED_TO_ACTIVE_REVIEWS_TEXT = "Active Requests";
        private const string CONST_ASSIGNED_TO_ACTIVE_APPROVALS_TEXT = "Active Approvals";
        private const string CONST_ASSIGNED_TO_CLOSE_REVIEWS_TEXT = "Closed Reviews";
        private const string CONST_ASSIGNED_TO_COMPLETE_REVIEWS_TEXT = "Completed Reviews";
        /// <summary>
        /// The assigned-to ids run from "-1" to "-5", but the texts are declared in a different
        /// order, so Active Approvals has "-5", not "-3".
        /// </summary>
        private const string CONST_ASSIGNED_TO_REVIEWS_ID = "-1";
        private const string CONST_ASSIGNED_TO_ACTIVE_REVIEWS_ID = "-2";
        private const string CONST_ASSIGNED_TO_CLOSE_REVIEWS_ID = "-3";
        private const string CONST_ASSIGNED_TO_COMPLETED_REVIEWS_ID = "-4";
        private const string CONST_ASSIGNED_TO_ACTIVE_APPROVALS_ID = "-5";
        private const string CONST_OTHER_REVIEWS_ID = "-1";

        /// <summary>
        /// Each path joins node texts with '/', for example "/My Requested Reviews" plus "/Active
        /// Requests". Renaming a text constant without updating its path breaks the match.
        /// </summary>
        private const string COST_ASSIGN_TO_ME_PATH = "/Reviews Assigned To Me";
        private const string COST_MY_REQUEST_REVIEW_ACTIVE_REQUEST_PATH = "/My Requested Reviews/Active Requests";
        private const string COST_MY_REQUEST_REVIEW_CLOSED_REVIEW_PATH = "/My Requested Reviews/Closed Reviews";
        private const string COST_REVIEW_ASSIGN_TO_ME_ACTIVE_REQUEST_PATH = "/Reviews Assigned To Me/Active Requests";
        private const string COST_REVIEW_ASSIGN_TO_ME_ACTIVE_APPROVAL_PATH = "/Reviews Assigned To Me/Active Approvals";
        private const string COST_REVIEW_ASSIGN_TO_ME_CLOSED_REVIEW_PATH = "/Reviews Assigned To Me/Closed Reviews";
        private const string COST_REVIEW_ASSIGN_TO_ME_COMPLETE_REVIEW_PATH = "/Reviews Assigned To Me/Completed Reviews";
        private const string COST_REVIEW_OTHER_REVIEWS = "/Other Review(s)";
        private const string CONST_MR_DATA = "MR-Data";

        /// <summary>
        /// Pipe-separated admin tab descriptor, including an empty field between pipes; field
        /// positions matter as in CONST_REVIEWMNGT_TAB_STRING.
        /// </summary>
        private const string CONST_ADMIN_REVIEW_TAB = "Review|ReviewMngt|ReviewMngt|ReviewAdminSettings||" +
            "ig-admin-reviewmngt-container|torneTo.Web.ReviewManagement|true|true||true";
        
        private const string CREATE_REQUEST_REVIEW_OPERATION = "createrequestreview";
        private const string CONST_REVIEW_EMAIL_RESPONSER_ACTION = "ResponserAction";

        /// <summary>
        /// Brace tokens such as {WiId} are not numeric, so String.Format would throw
        /// FormatException on this and the templates below. They are filled with string.Replace
        /// only.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_SUBJECT_CUSTOM_STATE = "{initiator/Approver/reviewer name} is providing status on review item {WiId}";

        /// <summary>
        /// Needs {Approver/reviewer name}, {WiId}, {Title}, {review name},
        /// {initiator/approver/reviewer}, {initiator/Approver/reviewer name}, {ReviewerAction} and
        /// [reviewlink]. The token casing differs between the lowercase role token and the
        /// capitalised name token, and replacement is case-sensitive.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_CONTENT_CUSTOM_STATE = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi " +
            "{Approver/reviewer name}" + "<br><br>It is to inform you that following action(s) are performed on your provided comment against the review item '" + "{WiId} - {Title}'" +
            " in a review '[{review name}]' by the {initiator/approver/reviewer}'" + "[{initiator/Approver/reviewer name}]" +
            "'.</div> <ol><li>" + "{ReviewerAction}" + "</li></ol><p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p></br><p style = 'padding-left:15px;' > Thanks,<p style = 'padding-left:15px;' >" + "{initiator/Approver/reviewer name}" + "</p></p></div>";

        private const string CONST_REVIEW_COMPLETE_EMAIL_SUBJECT = "{Approver/reviewer name} is providing status on {review name}";

        /// <summary>
        /// {Approver/reviewer name} appears twice, in the sentence and in the sign-off, while
        /// {approver/reviewer} is a separate lowercase token for the role word.
        /// </summary>
        private const string CONST_REVIEW_COMPLETE_EMAIL_CONTENT = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi " +
            "{Review initiator name}" + "<br><br>It is to inform you that review '" + "{review name}" + "' has been completed by the {approver/reviewer} '" + "{Approver/reviewer name}" +
            "'.</div><p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks,<p style = 'padding-left:15px;' >" + "{Approver/reviewer name}" + "</p></p></div>";

        private const string CONST_REVIEW_ITEM_REJECT_SUBJECT_CONTENT = "{Approver name} is providing status on {review name}";

        /// <summary>
        /// The rejected items list goes in through [rvmitems] (CONST_REVIEW_ITEMS_TAG); the rest is
        /// brace tokens plus [reviewlink].
        /// </summary>
        private const string CONST_REVIEW_ITEM_REJECT_EMAIL_CONTENT = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi " +
            "{Review initiator name}" + "<br><br>It is to inform you that the following review item(s) has been rejected by the approver '" + "{Approver name}" + "'.</div>" + "<div> " +
            "[rvmitems]" + " </div> <p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks,<p style = 'padding-left:15px;' >" + "{Approver name}" + "</p></p></div>";

        /// <summary>
        /// {EmailContent} takes one of the two sentences below. Each sentence ends with "the
        /// approver", so the quoted approver name that follows completes it.
        /// </summary>
        private const string CONST_REVIEW_ITEM_REJECTALL_EMAIL_CONTENT = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi " +
            "{Review initiator name}" + "<br><br>" + "{EmailContent}" + " '" + "{Approver name}" + "'.</div><p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks,<p style = 'padding-left:15px;' >" + "{Approver name}" + "</p></p></div>";

        /// <summary>
        /// Chosen for {EmailContent} in CONST_REVIEW_ITEM_REJECTALL_EMAIL_CONTENT: this one when
        /// every item is rejected, the next one when only some are.
        /// </summary>
        private const string CONST_REJECTALL_EMAIL_CONTENT = "It is to inform you that all review items have been rejected by the approver";
        private const string CONST_SOME_APPROVE_SOME_REJECTALL_EMAIL_CONTENT = "It is to inform you that some of the review items have been rejected by the approver";

        private const string CONST_EMAIL_CONTENT_TAG = "{EmailContent}";

        private const string CONST_REVIEWER_ACTION = "{ReviewerAction}";

        private const string CONST_DECISION_PERFORMED_REVIEW_ACTION = "Decision performed on review action.";
        private const string CONST_ADDED_COMMENT = "Added comment(s)";
        private const string CONST_ADDED_WI_UPDATED = "Added work item Link(s) or updated";
        /// <summary>
        /// Key string for stored state, distinct from the SESSION_ keys declared above.
        /// </summary>
        private const string SESSION_FOUND_WORKITEM_INFO_COLLECTION = "FoundWorkitemInfoCollection";

        private const string CONST_REVIEW_ACTION_NOTDECIDED = "Not decided";

        private const string CONST_SMART_DOCS_COMPONENT = "torneToWebSmartDocs";

        #endregion //Constants

        #region Public Methods

        /// <summary>
        /// Main page action. isFileOpening defaults to false and is only passed to the view through
        /// ViewBag.
        /// </summary>
        public ActionResult ReviewMngt(bool isFileOpening = false)
        {
            MvcApplication.AppInsights.TrackEvent("Review Management",
                    new Dictionary<string, string> { { "Module", "Review Management" } });
            // Set to false first so the view always gets a value; it turns true only when
            // IsFeaturesAllowedForStakeholder returns true.
            ViewBag.IsStakeHolderLicense = false;

            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;

            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.IsStakeHolderLicense = true;
            }

            ViewBag.isFileOpening = isFileOpening;
            return View();
        }

        /// <summary>
        /// Returns the result of GetCollectionSettingsFromService unchanged. Both debug log entries
        /// are written before that call, so they do not time the service request.
        /// </summary>
        private CollectionSettings GetCollectionAllSettings(string collectionName, string collectionId)
        {
            DebugLogger.LogStart("ReviewMngtController", "GetCollectionAllSettings");




            DebugLogger.LogEnd("ReviewMngtController", "GetCollectionAllSettings");

            return GetCollectionSettingsFromService(collectionName, collectionId);
        }




        /// <summary>
        /// Returns the default view with no model and no ViewBag values.
        /// </summary>
        public ActionResult StartupReviewMngt()
        {
            return View();
        }

        /// <summary>
        /// Returns the default view with no model, like StartupReviewMngt.
        /// </summary>
        public ActionResult PopupReviewMngt()
        {
            return View();
        }
        #endregion Public Methods
    }
}
