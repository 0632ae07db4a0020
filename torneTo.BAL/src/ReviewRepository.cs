/*
 * Holds the shared settings of the review repository: WIQL query templates for feedback requests
 * and responses, HTML templates for work item comments and emails, field names, rating and state
 * values, and folder names for report templates. Placeholders come in several styles: numbered
 * string.Format slots such as {0}, WIQL macros such as @project and @me, and literal tokens such
 * as [requestTitle], @reviewid or {review name} that need text replacement. Each instance keeps
 * the persistence server passed to its constructor and, when built with an access token key, the
 * connected project id resolved from it.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;


using torneTo.Web.Persistence;


using Newtonsoft.Json;
using SFUtility;
using Aspose.Words;



using System;
using System.Web;
using System.Xml;
using System.Net.Mail;
using System.Collections.Generic;
using HtmlAgilityPack;

namespace torneTo.BAL
{
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, Web.Common.Interfaces.Mongo.IIndexableMongoMeta
    {
        /// <summary>
        /// Set by both constructors and never reassigned here, so every instance keeps the server
        /// it was built with.
        /// </summary>
        IPersistenceServer mPersistenceServer;

        // Constants

        private const string CONST_REVIEWMANAGEMENT_SMART_REPORT_TEMPLATE_FOLDER = "SmartReport Templates\\ReviewManagement";

        /// <summary>
        /// A verbatim string, so the single backslash is literal and gives the same separator as
        /// the escaped "\\" in the template folder name above.
        /// </summary>
        private const string CONST_SMART_REPORT_CONFIGURATION_XML_FOLDER = @"Configuration\Xml";

        /// <summary>
        /// Relative folder path for CSS configuration, written in the same verbatim style as the
        /// XML folder above.
        /// </summary>
        private const string CONST_SMART_REPORT_CONFIGURATION_CSS_FOLDER = @"Configuration\Css";

        /// <summary>
        /// Relative folder path for XSD configuration, with one literal backslash between the two
        /// segments.
        /// </summary>
        private const string CONST_SMART_REPORT_CONFIGURATION_XSD_FOLDER = @"Configuration\Xsd";

        /// <summary>
        /// Parent folder name; the review management template folder above begins with this same
        /// text.
        /// </summary>
        private const string CONST_SMART_WORD_TEMPLATE_FOLDER = "SmartReport Templates";

        /// <summary>
        /// A single folder name with no separator, unlike the configuration paths above.
        /// </summary>
        private const string CONST_SMART_WORD_CSS_CENTRAL_FOLDER = "Css";

        /// <summary>
        /// Only the constructor that takes an access token key sets this; an instance built with
        /// just a persistence server leaves it null.
        /// </summary>
        private string mProjectId;

        // constants
        private const string CONST_AUTO_GENERATED_MR_MESSAGE = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ >";
        /// <summary>
        /// Holds the same text as the requirement-to-work-item link type, but keeping separate
        /// constants lets either one change without affecting the other.
        /// </summary>
        private const string CONST_RESP_TO_WI_LINK_TYPE = "Related";
        /// <summary>
        /// Shares the value "Related" with the response-to-work-item link type.
        /// </summary>
        private const string CONST_REQ_TO_WI_LINK_TYPE = "Related";
        /// <summary>
        /// The requirement-to-response link uses "Child", which differs from the two "Related" link
        /// types above.
        /// </summary>
        private const string CONST_REQ_TO_RESP_LINK_TYPE = "Child";
        // Response constants
        private const int CONST_RESP_WI_TITLE_LENGTH_LIMIT = 255;
        /// <summary>
        /// Format with two slots, so string.Format(pattern, "Spec A", "user1") gives "Response for
        /// Spec A by user1"; the 255 limit declared just above sets how long such a response title
        /// may be.
        /// </summary>
        private const string CONST_REVIEW_RESP_WORK_ITEM_TITLE = "Response for {0} by {1}";
        /// <summary>
        /// Field name for the response rating; the WIQL queries below refer to the same field by
        /// its reference name Microsoft.VSTS.Common.Rating.
        /// </summary>
        private const string CONST_RESP_WI_RATING_FIELD = "Rating";
        /// <summary>
        /// Display name of the assigned-to field, not its reference name System.AssignedTo used in
        /// the queries.
        /// </summary>
        private const string CONST_ASSIGNED_TO_FIELD = "Assigned To";
        /// <summary>
        /// A full reference name, unlike the display names used for Rating and Assigned To.
        /// </summary>
        private const string CONST_SYSTEM_INFO_FIELD = "Microsoft.VSTS.TCM.SystemInfo";
        /// <summary>
        /// The three rating values keep the digit-dash-label shape, e.g. "5 - Excellent"; a
        /// comparison only matches when the whole string, digit and spacing included, is identical.
        /// </summary>
        private const string CONST_RESP_NOT_GIVEN_VALUE = "0 - Not Rated";
        /// <summary>
        /// The rated-response queries below repeat this exact text as a literal, so changing it
        /// here does not change them.
        /// </summary>
        private const string CONST_RESP_ACCEPTED_VALUE = "5 - Excellent";
        /// <summary>
        /// Also repeated as a literal inside the rated-response queries, so any edit has to be made
        /// in both places.
        /// </summary>
        private const string CONST_RESP_REJECTED_VALUE = "1 - Poor";
        /// <summary>
        /// Plain word for an approval, separate from the rating value "5 - Excellent" used for the
        /// same outcome.
        /// </summary>
        private const string CONST_RESP_ACCEPTED_HISTORY_VALUE = "Approved";
        /// <summary>
        /// Plain word for a rejection, separate from the rating value "1 - Poor".
        /// </summary>
        private const string CONST_RESP_REJECTED_HISTORY_VALUE = "Rejected";
        private const string CONST_RESP_RESPOND_TIME_INDICATOR = "Response Time: ";
        /// <summary>
        /// Built from the indicator constant, so any text produced from this pattern starts with
        /// exactly the indicator, e.g. "Response Time: 10:30" for the argument "10:30".
        /// </summary>
        private const string CONST_RESP_RESPOND_TIME_PATTERN = CONST_RESP_RESPOND_TIME_INDICATOR + "{0}";
        private const string CONST_RESP_CUSTOM_STATE_INDICATOR = "Response CustomState: ";
        /// <summary>
        /// Built the same way as the response time pattern; formatting "Pending" gives "Response
        /// CustomState: Pending".
        /// </summary>
        private const string CONST_RESP_RESP_CUSTOM_STATE_PATTERN = CONST_RESP_CUSTOM_STATE_INDICATOR + "{0}";
        /// <summary>
        /// Same value as the ApplicationType = 'Other' filter written into the review queries,
        /// which hold it as a literal.
        /// </summary>
        private const string CONST_REQ_APP_TYPE_VALUE = "Other";
        private const string CONST_REQ_DUE_DATE_INDICATOR = "Due Date: ";
        /// <summary>
        /// Formatting a date string such as "2024-05-01" gives "Due Date: 2024-05-01"; the prefix
        /// always equals the indicator constant above.
        /// </summary>
        private const string CONST_REQ_DUE_DATE_FORMAT = CONST_REQ_DUE_DATE_INDICATOR + "{0}";
        /// <summary>
        /// A code wrapped in dollar signs, in the same style as the approver and re-auth codes
        /// below.
        /// </summary>
        private const string CONST_REQ_APPROVE_AS_PACKAGE_CODE = "$APPROVEASPACKAGE$";
        /// <summary>
        /// The failed state uses "Removed", which differs from the closed and cancelled texts.
        /// </summary>
        private const string CONST_REVIEW_FAILED_STATE_VALUE = "Removed";
        /// <summary>
        /// Holds the same text as the API active value below, but the two are kept as separate
        /// constants.
        /// </summary>
        private const string CONST_REVIEW_ACTIVE_STATE_VALUE = "Active";
        private const string CONST_REVIEW_CLOSED_STATE_VALUE = "Closed";
        /// <summary>
        /// Active and closed have matching work item and API texts; only the API set has a
        /// cancelled value.
        /// </summary>
        private const string CONST_API_REVIEW_ACTIVE_STATE_VALUE = "Active";
        private const string CONST_API_REVIEW_CLOSED_STATE_VALUE = "Closed";
        /// <summary>
        /// Only the API state set includes "Cancelled".
        /// </summary>
        private const string CONST_API_REVIEW_CANCELLED_STATE_VALUE = "Cancelled";
        private const string CONST_REVIEW_CANCELLED = CONST_AUTO_GENERATED_MR_MESSAGE + "CANCELLED";
        /// <summary>
        /// A bare uppercase word with no prefix, unlike the cancelled marker.
        /// </summary>
        private const string CONST_REVIEW_CLOSED = "CLOSED";
        /// <summary>
        /// A bare uppercase word, matching the style of the closed marker.
        /// </summary>
        private const string CONST_REVIEW_OPENED = "OPENED";
        /// <summary>
        /// HTML fragment that starts with a space and two dashes, so it reads correctly when
        /// appended right after other text.
        /// </summary>
        private const string CONST_E_SIGNED = " -- <span style='font-weight: 700;'>e-signed</span>";
        /// <summary>
        /// Single-slot format that wraps its argument in bold, e.g. "web" becomes a bold span
        /// holding "web".
        /// </summary>
        private const string CONST_Via = "<span style='font-weight: 700;'>{0}</span>";
        /// <summary>
        /// Dollar-wrapped code in the same style as the approve-as-package code.
        /// </summary>
        private const string CONST_APPROVER_CODE = "$APPROVER$";
        /// <summary>
        /// Dollar-wrapped code in the same style as the approver code.
        /// </summary>
        private const string CONST_RE_AUTH_REQ_CODE = "$REAUTH$";
        /// <summary>
        /// Key name "EmailAddress" used for other users' email address.
        /// </summary>
        private const string CONST_OTHER_USERS_EMAIL_ADDRESS = "EmailAddress";
        /// <summary>
        /// Numeric upper bound of 500 on response work items.
        /// </summary>
        private const int CONST_MAX_NO_OF_RESP_WIS = 500;
        /// <summary>
        /// Leading space lets the result be appended directly: formatting "user1" gives " by
        /// user1".
        /// </summary>
        private const string CONST_USER_INFO_FORMAT = " by {0}";
        /// <summary>
        /// The audit report variant puts the user in parentheses instead: " (user1)".
        /// </summary>
        private const string CONST_USER_INFO_FORMAT_AUDIT_REPORT = " ({0})";
        /// <summary>
        /// Ten format slots: {0} becomes the link href and {1} its text, with {2} to {9} following
        /// in sequence; string.Format needs at least ten arguments here or it throws a
        /// FormatException.
        /// </summary>
        private const string CONST_RESP_COMMENT_IN_HISTORY = CONST_AUTO_GENERATED_MR_MESSAGE + "<a href=\"{0}\" >{1}</a> - {2}{3}<br /><br /> {4}{5}{6}{7}{8}{9}";

        // Queries
        private const string CONST_INITIATED_BY_ME_REVIEWS_QUERY = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags], [{0}] FROM WorkItems WHERE [System.TeamProject] = @project  AND  [System.WorkItemType] = 'Feedback Request' AND  [System.CreatedBy] = @me  AND  [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' ORDER BY [System.Id] desc ";
        /// <summary>
        /// Adds an area path test to the initiated-by-me query: {0} is an extra column, {1} a WIQL
        /// operator such as the UNDER value declared below, and {2} the path, which is inserted
        /// inside single quotes.
        /// </summary>
        private const string CONST_INITIATED_BY_ME_REVIEWS_QUERY_WITH_AREAPATH = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags], [{0}] FROM WorkItems WHERE [System.TeamProject] = @project  AND  [System.WorkItemType] = 'Feedback Request' AND  [System.CreatedBy] = @me AND  [System.AreaPath] {1} '{2}' AND  [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' ORDER BY [System.Id] desc ";
        private const string CONST_ASSIGNED_TO_ME_REVIEWS_QUERY = "SELECT [System.Id], [System.WorkItemType], [System.Title], [{0}], [System.AssignedTo], [System.CreatedBy], [System.CreatedDate], [System.Description], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project and [System.WorkItemType] = 'Feedback Request' and [{1}] contains words '{2}' and [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' ORDER BY [System.Id] desc";
        /// <summary>
        /// In place of the contains-words test, {1} takes a comma-separated id list for the IN
        /// clause, e.g. "12,15,20".
        /// </summary>
        private const string CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_IDS = "SELECT [System.Id], [System.WorkItemType], [System.Title], [{0}], [System.AssignedTo], [System.CreatedBy], [System.CreatedDate], [System.Description], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project and [System.WorkItemType] = 'Feedback Request' and [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' and [System.Id] in ({1}) ORDER BY [System.Id] desc";
        /// <summary>
        /// Combines the contains-words test ({1}, {2}) with the area path operator and path ({3},
        /// {4}), so five arguments are needed.
        /// </summary>
        private const string CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_AREAPATH = "SELECT [System.Id], [System.WorkItemType], [System.Title], [{0}], [System.AssignedTo], [System.CreatedBy], [System.CreatedDate], [System.Description], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project and [System.WorkItemType] = 'Feedback Request' and [{1}] contains words '{2}' AND  [System.AreaPath] {3}  '{4}' and [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' ORDER BY [System.Id] desc";
        /// <summary>
        /// Area path operator and path take {1} and {2}, and {3} is the id list for the IN clause.
        /// </summary>
        private const string CONST_ASSIGNED_TO_ME_REVIEWS_QUERY_WITH_AREAPATH_AND_IDS = "SELECT [System.Id], [System.WorkItemType], [System.Title], [{0}], [System.AssignedTo], [System.CreatedBy], [System.CreatedDate], [System.Description], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project and [System.WorkItemType] = 'Feedback Request' AND  [System.AreaPath] {1}  '{2}' and [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' and [System.Id] in ({3}) ORDER BY [System.Id] desc";
        /// <summary>
        /// Same shape as the area path with ids query, but NOT IN excludes the listed ids instead
        /// of selecting them.
        /// </summary>
        private const string CONST_ALL_FEEDBACKREQUESTS_QUERY = "SELECT [System.Id], [System.WorkItemType], [System.Title], [{0}], [System.AssignedTo], [System.CreatedBy], [System.CreatedDate], [System.Description], [System.State] FROM WorkItems WHERE [System.TeamProject] = @project and [System.WorkItemType] = 'Feedback Request' AND  [System.AreaPath] {1}  '{2}' and [Microsoft.VSTS.Feedback.ApplicationType] = 'Other' and [System.Id] not in ({3}) ORDER BY [System.Id] desc";
        /// <summary>
        /// Link query from active Feedback Request sources to Feedback Response targets assigned to
        /// the current user over hierarchy-forward links; mode(MustContain) returns only links
        /// where both source and target match their conditions.
        /// </summary>
        private const string CONST_ASSIGNED_TO_ME_OLD_REVIEWS_QUERY = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.WorkItemType] = 'Feedback Request'  AND  [Source].[System.State] = 'Active'  AND  [Source].[Microsoft.VSTS.Feedback.ApplicationType] = 'Other') And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] = 'Feedback Response'  AND  [Target].[System.AssignedTo] = @me) ORDER BY [System.Id] desc mode(MustContain)";
        /// <summary>
        /// Lists the Related-Forward links of the single source work item whose id fills {0}.
        /// </summary>
        private const string CONST_RESPONSE_ITEMS_INFOS_QUERY = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.Id] = {0}) And ([System.Links.LinkType] = 'System.LinkTypes.Related-Forward') And ([Target].[System.WorkItemType] <> '') ORDER BY [System.Id] mode(MustContain)";
        /// <summary>
        /// Hierarchy-forward responses of request {0} whose rating is one of the two literal
        /// values, so unrated responses are left out.
        /// </summary>
        private const string CONST_RATED_RESPONSES_LINKED_WITH_REQ_QUERY = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.Id] = {0}) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] = 'Feedback Response'  AND ( [Target].[Microsoft.VSTS.Common.Rating] = '5 - Excellent'  OR  [Target].[Microsoft.VSTS.Common.Rating] = '1 - Poor' )) ORDER BY [System.Id] mode(MustContain)";
        /// <summary>
        /// Same rating filter over Related-Forward links; there is no team project condition, so
        /// source {0} can come from any project.
        /// </summary>
        private const string CONST_RATED_RESPONSES_LINKED_WITH_WIS_QUERY = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.Id] = {0}) And ([System.Links.LinkType] = 'System.LinkTypes.Related-Forward') And ([Target].[System.WorkItemType] = 'Feedback Response'  AND ( [Target].[Microsoft.VSTS.Common.Rating] = '5 - Excellent'  OR  [Target].[Microsoft.VSTS.Common.Rating] = '1 - Poor' )) ORDER BY [System.Id] mode(MustContain)";
        /// <summary>
        /// Returns the current user's responses under request {0}, and also selects description and
        /// rating so those values come back with the links.
        /// </summary>
        private const string CONST_ASSIGNED_TO_ME_RESP_LINKED_WITH_REQ_QUERY = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags], [System.Description], [Microsoft.VSTS.Common.Rating] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.Id] = {0}) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] = 'Feedback Response'  AND  [Target].[System.AssignedTo] = @me) ORDER BY [System.Id] mode(MustContain)";
        /// <summary>
        /// Related-link counterpart of the query above, again with no project condition on the
        /// source.
        /// </summary>
        private const string CONST_ASSIGNED_TO_ME_RESP_LINKED_WITH_WI_QUERY = "SELECT [System.Id], [System.Links.LinkType], [System.Description], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags], [Microsoft.VSTS.Common.Rating] FROM WorkItemLinks WHERE ([Source].[System.Id] = {0}) And ([System.Links.LinkType] = 'System.LinkTypes.Related-Forward') And ([Target].[System.WorkItemType] = 'Feedback Response'  AND  [Target].[System.AssignedTo] = @me) ORDER BY [System.Id] mode(MustContain)";
        /// <summary>
        /// Every hierarchy-forward Feedback Response under request {0}, whoever it is assigned to
        /// and whatever its rating.
        /// </summary>
        private const string CONST_RESP_LINKED_TO_REQ = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.Tags] FROM WorkItemLinks WHERE ([Source].[System.TeamProject] = @project  AND  [Source].[System.Id] = {0}) And ([System.Links.LinkType] = 'System.LinkTypes.Hierarchy-Forward') And ([Target].[System.WorkItemType] = 'Feedback Response') ORDER BY [System.Id] mode(MustContain)";
        /// <summary>
        /// Has no WHERE clause, so it matches work items without a project or type filter.
        /// </summary>
        private const string CONST_VSTS_FEEDBACK_APP_LAUNCH_QUERY = "SELECT [System.Id],[Microsoft.VSTS.Feedback.ApplicationLaunchInstructions] FROM WorkItems";
        /// <summary>
        /// Also has no WHERE clause; {0} names the one extra field to select, inside square
        /// brackets.
        /// </summary>
        private const string CONST_GET_WI_WITH_CUSTOM_FIELD = "SELECT [System.Id], [{0}] FROM WorkItems";

        // Review cancel email constants
        private const string CONST_REVIEW_CANCEL_EMAIL_SUBJECT = "{0} is providing you the review status on {1}";
        /// <summary>
        /// The tokens [requestTitle] and [DueDate] are literal text to be replaced, not
        /// string.Format slots; [requestTitle] matches the title tag constant.
        /// </summary>
        private const string CONST_REVIEW_EMAILSUBJECT_DUEDATE_UPDATED = "Due Date of Review \"[requestTitle]\" is extended till [DueDate]";
        /// <summary>
        /// HTML body carrying the [DueDate] and [senderName] tokens; [senderName] is the same text
        /// as the sender tag constant.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_DUEDATE_UPDATED = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'>Hi All,<br/><br/>The due date of a review has been extended till \"[DueDate]\". Now you can continue your work on this review, if you want. Also you can re-evaluate your approval/rejection decisions on work item(s).,<br/><br/>Thanks,<br/>[senderName]</div>";
        /// <summary>
        /// Plain replacement token; string.Replace swaps every occurrence in the email templates.
        /// </summary>
        private const string CONST_REVIEW_SENDER_TAG = "[senderName]";
        /// <summary>
        /// Token found in the subject and body templates that name the review.
        /// </summary>
        private const string CONST_REVIEW_TITLE_TAG = "[requestTitle]";
        /// <summary>
        /// Uses the title and sender tags, each once.
        /// </summary>
        private const string CONST_REVIEW_CANCEL_EMAIL_CONTENT = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'><div><p style='padding-left: 15px;'>This is an automatically generated review status notification.</p></br><p style='padding-left: 15px;'>Review '[requestTitle]' has been cancelled. Status notification email has been send to all assigned approvers and reviewers.</p></div></div></br><p style='padding-left:15px;'>Thanks,<p style='padding-left:15px;'>[senderName]</p></p></div>";
        /// <summary>
        /// Name "MR-Data".
        /// </summary>
        private const string CONST_MR_DATA = "MR-Data";
        /// <summary>
        /// WIQL operator text that fits the area path operator slots of the queries above.
        /// </summary>
        private const string CONST_AREA_PATH_OPERATOR_UNDER = "UNDER";
        /// <summary>
        /// Component name for smart docs, in the same naming style as the review component.
        /// </summary>
        private const string CONST_SMART_DOCS_COMPONENT = "torneToWebSmartDocs";
        /// <summary>
        /// Component name for version packages.
        /// </summary>
        private const string CONST_VERSION_PACKAGE_MANAGEMENT_COMPONENT = "torneToWebVersionPackages";

        /// <summary>
        /// Component name for review management.
        /// </summary>
        private const string CONST_REVIEW_COMPONENT_NAME = "torneToWebReviewManagement";
        /// <summary>
        /// Message text for a null review element.
        /// </summary>
        private const string CONST_REVIEW_ELEMENT_NULL = "Review Element is null";
        /// <summary>
        /// One format slot: formatting "Sprint Sign-off" gives "Review: Sprint Sign-off".
        /// </summary>
        private const string CONST_REVIEW_BINDED_VERSION_TITLE = "Review: {0}";
        /// <summary>
        /// Short names that distinguish the email kinds: complete, reject and responder action.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_COMPLETE = "ReviewComplete";
        private const string CONST_REVIEW_EMAIL_REJECT = "ReviewReject";
        private const string CONST_REVIEW_EMAIL_RESPONSER_ACTION = "ResponserAction";
        /// <summary>
        /// The curly-brace tokens from here on are literal text: string.Format would throw a
        /// FormatException on braces holding non-numeric text, so they have to be replaced with
        /// string.Replace.
        /// </summary>
        private const string CONST_REVIEW_INITIATOR_APPROVER_REVIEWER_NAME = "{initiator/Approver/reviewer name}";
        private const string CONST_REVIEW_INITIATOR_APPROVER_REVIEWER = "{initiator/approver/reviewer}";
        private const string CONST_REVIEW_ITEM_WI_ID = "{WiId}";
        /// <summary>
        /// {Title} and {WiId} name a work item in the same brace-token style.
        /// </summary>
        private const string CONST_REVIEW_ITEM_TITLE = "{Title}";
        /// <summary>
        /// Token for the review name, also found in the reminder subject below.
        /// </summary>
        private const string CONST_REVIEW_NAME = "{review name}";
        private const string CONST_REVIEW_APPROVER_REVIEWER_NAME = "{Approver/reviewer name}";
        private const string CONST_REVIEW_APPROVER_REVIEWER = "{approver/reviewer}";
        /// <summary>
        /// Same text as the reminder initiator token declared further down, so replacing either one
        /// affects the same occurrences.
        /// </summary>
        private const string CONST_REVIEW_INITIATOR_NAME = "{Review initiator name}";
        private const string CONST_REVIEW_APPROVER_NAME = "{Approver name}";
        /// <summary>
        /// Status messages for email outcomes, kept as plain sentences.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_NOT_SEND = "Email will not send because current user is Responser";
        private const string CONST_REVIEW_EMAIL_NOT_SEND_USER_SETTINGS = "Email will not send due to admin panel settings";
        private const string CONST_REVIEW_INITIATOR_EMAIL_NOT_EXIST = "Initiator email address is not exist in review meta info";
        private const string CONST_REVIEW_SUCCESSFUL_SEND_EMAIL = "Successfull in sending email";
        /// <summary>
        /// Failure counterpart to the success message above.
        /// </summary>
        private const string CONST_REVIEW_FAIL_SEND_EMAIL = "Failed in sending email";
        /// <summary>
        /// Message for a reminder that has already gone out.
        /// </summary>
        private const string CONST_REVIEW_EMAIL_ALREADY_SENT = "Auto email reminder already sent";

        #region Constants for review history update status emails

        /// <summary>
        /// Opens a bordered table and writes one header row with the columns ID, Work Item Type and
        /// Title, but has no closing table tag, so the code that uses it has to append rows and
        /// close the table.
        /// </summary>
        private const string CONST_REVIEW_WORKITEM_TABLE = "<table style='margin: 10px;margin-left: 15px;width:860px; border: 1px solid black;border-collapse:collapse;'><tr style=' color: white; background-color: #007ACC;'><td valign=top  style='padding-left:4px;width:100px;border:1px solid black;'><p style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif; text-align:left'><b><span>ID</span></b></p></td><td valign=top style='padding-left:4px;width:200px; border:1px solid black'><p style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif; text-align:left'><b><span>Work Item Type</span></b></p></td><td valign=top  style='padding-left:4px;border:1px solid black'><p style='margin: 0in; margin-bottom: .0001pt; font-size: 11.0pt; font-family:Calibri,sans-serif; text-align:left'><b><span>Title</span></b></p></td></tr>";
        /// <summary>
        /// Reminder body with a [reviewlink] token for the link href; it ends with unclosed div
        /// elements, and the sender block below supplies closing markup.
        /// </summary>
        private const string CONST_REVIEW_AUTO_EMAIL_CONTENT = "<div style='font-size:10pt;font-family:Tahoma, sans-serif;'><div id='emailcontent'><p>Hi All,</p><div></br><p>This is a reminder email, Please provide your review by clicking on the following link:</p></div></div></br><p><a href=\"[reviewlink]\" style='font-size:150%;'>Start your review session</a></p></br><p style='font-weight:bold;padding-top:10px;margin-bottom: 4px;'>Review Message</p><div style='margin-bottom: 15px;'><div style='margin-bottom: 15px;'></div><div style=\"margin-bottom:15px;\"><div style=\"margin-bottom:15px;\"></div>";
        /// <summary>
        /// Closing part of an email with the [senderName] token.
        /// </summary>
        private const string CONST_REVIEW_SENDER_NAME = "</br><p>Thanks,</br><p>[senderName]</p></p></div>";
        /// <summary>
        /// Success notice using the [requestTitle] and [reviewlink] tokens.
        /// </summary>
        private const string CONST_REVIEW_HISTORY_UPDATE_SUCCESS_EMAIL_CONTENT = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi<br><br>This is to notify that history is successfully updated of all work items in a review \"[requestTitle]\".</div><p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks</p></div>";
        /// <summary>
        /// Failure notice that does not list any work items.
        /// </summary>
        private const string CONST_REVIEW_HISTORY_UPDATE_FAILED_EMAIL_CONTENT = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi<br><br>This is to notify that history could not be updated on all work items in a review \"[requestTitle]\" due to some internal error.</div><p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks</p></div>";
        /// <summary>
        /// Failure notice with an [rvmitems] token where the list of failed work items goes; by its
        /// name, it is for fewer than 1000 items.
        /// </summary>
        private const string CONST_REVIEW_HISTORY_UPDATE_FAILED_EMAIL_CONTENT_WHEN_WORKITEMS_LIMIT_LESS_THEN_1000 = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi<br><br>This is to notify that history could not be updated in a review \"[requestTitle]\" due to some internal error.<br> Following work items history could not be updated</div><div> [rvmitems] </div> <p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks</p></div>";
        /// <summary>
        /// Failure variant for more than 1000 items; it has no [rvmitems] token and lists nothing.
        /// </summary>
        private const string CONST_REVIEW_HISTORY_UPDATE_FAILED_EMAIL_CONTENT_WHEN_WORKITEMS_LIMIT_GREATER_THEN_1000 = "<div><div style='padding-left: 15px;margin-bottom: 15px;'>Hi<br><br>This is to notify that history could not be updated on more than 1000 work items in a review \"[requestTitle]\" due to some internal error.</div><p><a href =\"[reviewlink]\" style='font-size:150%;margin-left:13px;'>Open Review</a></p><p style = 'padding-left:15px;' > Thanks</p></div>";

        /// <summary>
        /// Fixed subject without tokens.
        /// </summary>
        private const string CONST_REVIEW_HISTORY_UPDATE_EMAIL_SUBJECT = "[Notification] History status";
        /// <summary>
        /// Subject carrying two brace tokens, so it goes through text replacement, not
        /// string.Format.
        /// </summary>
        private const string CONST_REVIEW_AUTO_EMAIL_SUBJECT = "[Reminder] {Review initiator name} is inviting you to provide review on {review name}";
        /// <summary>
        /// Same text as the review initiator name token declared earlier.
        /// </summary>
        private const string CONST_REVIEW_AUTO_EMAIL_INITIATOR_NAME = "{Review initiator name}";
        /// <summary>
        /// Key prefix ending in an underscore, so a suffix appended to it such as "42" gives
        /// "ReviewAutoReminderKey_42".
        /// </summary>
        private const string CONST_REVIEW_AUTO_EMAIL_CONST_KEY = "ReviewAutoReminderKey_";
        /// <summary>
        /// Token the items-list failure template contains.
        /// </summary>
        private const string CONST_REVIEW_ITEMS_TAG = "[rvmitems]";

        /// <summary>
        /// Key names for the default reminder setting and its day count.
        /// </summary>
        private const string CONST_REVIEW_DEFAULT_REMINDER_DAYS = "DefaultReminderDays";
        private const string CONST_REVIEW_DEFAULT_REMINDER = "DefaultReminder";
        /// <summary>
        /// Token the reminder and history emails use for the review URL.
        /// </summary>
        private const string CONST_REVIEW_LINK = "[reviewlink]";
        /// <summary>
        /// Phrase text "provided status on".
        /// </summary>
        private const string CONST_REVIEW_PROVIDED_STATUS = "provided status on";
        /// <summary>
        /// Message naming Redis as the place the review data was looked up.
        /// </summary>
        private const string CONST_REVIEW_NOT_FOUND_REDIS = "Review data not found in Redis";
        /// <summary>
        /// Generic message for invalid parameters.
        /// </summary>
        private const string CONST_REVIEW_INVALID_PARAMETERS = "Invalid Parameters";

        #endregion

        // Review_Managment Constants
        private const string CONST_COMPLETE_REVIEW_MESSAGE = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ ><span class=\"dc-messages-a-review\">A review </span><span class=\"dc-workitem-link dc-messages-workitem-typeid\" style=\"cursor: hand\" data-workitem-id=\"@reviewid\">\"@reviewid</span><span class=\"dc-messages-workitem-title\" style=\"white-space: nowrap; text-overflow: ellipsis; overflow: hidden; max-width: calc(100% - 150px); display: inline-block; vertical-align: bottom;\" title=\"@reviewtitle\"> - @reviewtitle</span><span class=\"dc-messages-marked-completed\">\" has been marked completed by </span><span class=\"dc-messages-account-name\"> @accountname.</span>";
        /// <summary>
        /// Role names used to label approvers and reviewers.
        /// </summary>
        private const string CONST_RESPONDER_APPROVER = "Approver";
        private const string CONST_RESPONDER_REVIEWER = "Reviewer";
        /// <summary>
        /// Status word for a reviewed item.
        /// </summary>
        private const string CONST_RESPONDER_REVIEWED = "Reviewed";
        /// <summary>
        /// Legacy reviews get a bare "Yes", while others use the format below with a detail slot.
        /// </summary>
        private const string CONST_RESPONDER_COMPLETED_LEGACY_REVIEWS = "Yes";
        /// <summary>
        /// Formatting "Approved" gives "Yes, Approved".
        /// </summary>
        private const string CONST_RESPONDER_COMPLETED = "Yes, {0}";
        private const string CONST_RESPONDER_NOT_COMPLETED = "No";
        /// <summary>
        /// Separate not-found messages exist for the current project and for any project, for
        /// single ids and for lists.
        /// </summary>
        private const string CONST_REVIEV_NOT_FOUND_CURREN_PROJECT = "The provided review ID does not exist in current project";
        private const string CONST_REVIEV_NOT_FOUND_ANY_PROJECT = "The provided review ID does not exist in any project";
        private const string CONST_REVIEW_IDs_NOT_FOUND_CURREN_PROJECT = "The following review ID(s) does not exist in current project";
        private const string CONST_REVIEW_IDs_NOT_FOUND_ANY_PROJECT = "The following review ID(s) does not exist in any project";
        /// <summary>
        /// Work item variants of the not-found messages.
        /// </summary>
        private const string CONST_REVIED_WI_NOT_FOUND_CURRENT_PROJECT = "The provided work item ID does not exist in any of the review of current project.";
        private const string CONST_REVIED_WI_NOT_FOUND_ANY_PROJECT = "The provided work item ID does not exist in any review.";
        /// <summary>
        /// Variants for work item ids checked against a revision range.
        /// </summary>
        private const string CONST_REVIEW_WI_IDs_WITH_REVISION_RANGE_NOT_FOUND_CURRENT_PROJECT = "The following work item IDs for given revision range do not exist in any of the review of current project";
        private const string CONST_REVIEW_WI_IDs_WITH_REVISION_RANGE_NOT_FOUND_ANY_PROJECT = "The following work item IDs for given revision range do not exist in any of the review of any project";
        /// <summary>
        /// Declared internal rather than private, so other types in the same assembly can compare
        /// server error codes against these values.
        /// </summary>
        internal const string CONST_CODE_DUPLICATE_LINK = "TF237099";
        internal const string CONST_CODE_WI_CANNOT_LINKTO_ITSELF = "TF26196";
        /// <summary>
        /// A second code for the same self-link case, kept beside the first.
        /// </summary>
        internal const string CONST_CODE_WI_CANNOT_LINKTO_ITSELF_VSO = "TF201033";
        /// <summary>
        /// Internal message for a failed link deletion.
        /// </summary>
        internal const string CONST_MSG_FAILED_TO_Delete_LINK_TO_Selected_WI = "Failed to delete link on server";
        /// <summary>
        /// Key name marking work item history as in process.
        /// </summary>
        private const string CONST_WORKITEM_HISTORY_IN_PROCESS = "WorkItemHistoryInProcess";
        /// <summary>
        /// Stands in for values that do not apply; note that CONST_USER_NOT_AVAILABLE below uses
        /// the different text "N.A".
        /// </summary>
        private const string CONST_NOT_APPLICABLE = "N/A";
        private const string CONST_TEXT_CHARACTER_PERIOD = ".";
        private const string CONST_REVIEW_DATEEXPIRE_COMMENT = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ ><span class=\"dc-messages-a-review\">A review </span><span class=\"dc-workitem-link dc-messages-workitem-typeid\" style=\"cursor: hand\" data-workitem-id=\"@reviewid\">\"@reviewid</span><span class=\"dc-messages-workitem-title\" style=\"white-space: nowrap; text-overflow: ellipsis; overflow: hidden; max-width: calc(100% - 150px); display: inline-block; vertical-align: bottom;\" title=\"@reviewtitle\"> - @reviewtitle</span><span class=\"dc-messages-marked-completed\">\" is closed because its due date has been expired. </span>";
        /// <summary>
        /// Same token pair as the expiry comment, with no account name.
        /// </summary>
        private const string CONST_REVIEW_COMPLETED_COMMENT = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ ><span class=\"dc-messages-a-review\">Since all responses have been completed on each work item and conditions have been met so the review </span><span class=\"dc-workitem-link dc-messages-workitem-typeid\" style=\"cursor: hand\" data-workitem-id=\"@reviewid\">\"@reviewid</span><span class=\"dc-messages-workitem-title\" style=\"white-space: nowrap; text-overflow: ellipsis; overflow: hidden; max-width: calc(100% - 150px); display: inline-block; vertical-align: bottom;\" title=\"@reviewtitle\"> - @reviewtitle</span><span class=\"dc-messages-marked-completed\">\" is closed now. </span>";
        private const string CONST_REVIEW_MANUAL_CLOSE_COMMENT = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ ><span class=\"dc-messages-a-review\">A review </span><span class=\"dc-workitem-link dc-messages-workitem-typeid\" style=\"cursor: hand\" data-workitem-id=\"@reviewid\">\"@reviewid</span><span class=\"dc-messages-workitem-title\" style=\"white-space: nowrap; text-overflow: ellipsis; overflow: hidden; max-width: calc(100% - 150px); display: inline-block; vertical-align: bottom;\" title=\"@reviewtitle\"> - @reviewtitle</span><span class=\"dc-messages-marked-completed\">\" has been closed by initiator </span><span class=\"dc-messages-account-name\"> @accountname.</span>";
        private const string CONST_REVIEW_DUEDATE_EXTEND_COMMENT = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ ><span class=\"dc-messages-a-review\">The due date of a review </span><span class=\"dc-workitem-link dc-messages-workitem-typeid\" style=\"cursor: hand\" data-workitem-id=\"@reviewid\">\"@reviewid</span><span class=\"dc-messages-workitem-title\" style=\"white-space: nowrap; text-overflow: ellipsis; overflow: hidden; max-width: calc(100% - 150px); display: inline-block; vertical-align: bottom;\" title=\"@reviewtitle\"> - @reviewtitle</span><span class=\"dc-messages-marked-completed\">\" is extended by initiator </span><span class=\"dc-messages-account-name\"> @accountname till <span data-datelength=\"@dateLength\">@dueDate</span>.</span>";
        /// <summary>
        /// Opens a span it does not close, so approver and reviewer lines can be appended before
        /// the closing tag below; the bracket tokens fill in the review id, title and initiator.
        /// </summary>
        private const string CONST_REVIEW_UPDATE_COMMENT = "<span style=\"color: rgb(114 114 114);font-weight:bold\">[Modern Requirements4DevOps generated comment] </span> <br/ ><span class=\"dc-messages-comment\" style=\"font-size: 12px;\"><div style=\"font-size: 12px;\">The following review \"[rvmworkitemid] - [rvmworkitemtitle]\" is updated by initiator [Initiatorname].</div>";
        /// <summary>
        /// Closes the span opened by the review update comment, and has to come after any user
        /// lines.
        /// </summary>
        private const string CONST_REVIEW_UPDATE_COMMENT_CLOSETAG = "</span>";
        private const string CONST_REVIEW_UPDATE_COMMENT_WI_TITLE = "[rvmworkitemtitle]";
        private const string CONST_REVIEW_UPDATE_COMMENT_WI_ID = "[rvmworkitemid]";
        private const string CONST_REVIEW_UPDATE_COMMENT_INITIATOR = "[Initiatorname]";
        /// <summary>
        /// Heading lines that come before the approver and reviewer user lines.
        /// </summary>
        private const string CONST_REVIEW_UPDATE_COMMENT_APPROVER = "<div style=\"font-size: 12px;\"><b>Approver(s):</b></div>";
        private const string CONST_REVIEW_UPDATE_COMMENT_REVIEWER = "<div style=\"font-size: 12px;\"><b>Reviewer(s):</b></div>";
        /// <summary>
        /// One user line: replacing [Name] with "User One", [AccountName] with "user1" and [Status]
        /// with "Approved" gives "User One &lt;user1&gt; (Approved)" with the angle brackets
        /// HTML-escaped.
        /// </summary>
        private const string CONST_REVIEW_USERS_NAMES_COMMENT = "<div style=\"font-size: 12px;\">[Name] &lt;[AccountName]&gt; <b>([Status])</b></div>";
        /// <summary>
        /// Tokens matching those in the user line template.
        /// </summary>
        private const string CONST_REVIEW_USERS_ACCOUNT_NAME_COMMENT = "[AccountName]";
        private const string CONST_REVIEW_USERS_DISPLAY_NAME_COMMENT = "[Name]";
        private const string CONST_REVIEW_USERS_STATUS_COMMENT = "[Status]";
        /// <summary>
        /// Message for a list with duplicate review ids.
        /// </summary>
        private const string CONST_REPEATED_REVIEW_IDS = "The provided list contains repeated review Ids";
        /// <summary>
        /// Text "N.A", which differs from the "N/A" used by CONST_NOT_APPLICABLE.
        /// </summary>
        private const string CONST_USER_NOT_AVAILABLE = "N.A";
        // workitem fields
        private const string CONST_REVIEW_META_INFO_DUE_DATE = "DueDate";
        /// <summary>
        /// Key names for the lists of approvers and stakeholders kept in the review meta info.
        /// </summary>
        private const string CONST_REVIEW_META_INFO_APPROVERS_LIST = "Approvers";
        private const string CONST_REVIEW_META_INFO_STAKEHOLDERS_LIST = "StakeHolders";
        #region Print Document
        // Constants to be used in case of SmartReport through print document

        private const string CONST_DEFAULT_TEMPLATE_NAME = "Basic.dotx";
        /// <summary>
        /// Role suffixes with a leading space, so they can be appended directly after a user name.
        /// </summary>
        private const string CONST_REVIEW_SUMMARY_INITIATOR_APPROVER_ROLE = " (Initiator/Approver)";
        private const string CONST_REVIEW_SUMMARY_INITIATOR_REVIEWER_ROLE = " (Initiator/Reviewer)";
        #endregion


        #region Constructor

        /// <summary>
        /// Starts as an empty list for each instance; the field initializer runs before either
        /// constructor body.
        /// </summary>
        List<string> usersIds = new List<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ReviewRepository(IPersistenceServer persistenceServer)
        {
            // This constructor does not resolve a project, so mProjectId stays null.
            mPersistenceServer = persistenceServer;
        }

        /// <summary>
        /// Use this overload when code needs the connected project id, which it looks up once at
        /// construction.
        /// </summary>
        public ReviewRepository(IPersistenceServer persistenceServer, string accessTokenKey)
        {
            mPersistenceServer = persistenceServer;
            // Asks the persistence server for the project tied to the access token key, and stores
            // the result for the life of the instance.
            mProjectId = persistenceServer.ConnectedProjectId(accessTokenKey);
        }
        #endregion
    }
}
