/*
 * Builds the tree items for the review lists and talks to the review management service for this
 * controller. Each of the five list builders walks the same list of review records, keeps those
 * whose ReviewState and approval flags match its case, and appends a leaf tree item to the list
 * the caller passes in. Each item gets a localised created date and a sprite class. A per-team
 * area path filter is kept in a dictionary keyed by TeamGUID, and fetched work items are merged
 * into FoundWorkitemInfoCollection by WorkItemId. The four HTTP helpers share one pattern: read
 * ServiceAddress from app settings, send the tokenkey header, block on a JSON POST, and read
 * either the typed result or an ExceptionDetails body into mLastExceptionOccured. They catch and
 * log every exception, so a failure reaches the caller only as the default return value.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Areas.ReviewMngt.Models;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json.Linq;
using Syncfusion.HtmlConverter;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    /// <summary>
    /// The review management mvc controller.
    /// </summary>
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
        #region "Private Methods"

        /// <summary>
        /// Gets the active reviews.
        /// </summary>
        /// <param name="requestReviewItemCollection">The request review item collection.</param>
        /// <param name="myReviewsCollection">The my review collection.</param>
        /// <returns>List of reviews.</returns>
        private List<ReviewMngtTreeItem> GetActiveReviewItems(List<ReviewRequestInfo> requestReviewItemCollection, List<ReviewMngtTreeItem> myReviewsCollection)
        {
            //iterate through the requestReviewItemCollection
            for (int reviewIndex = 0; reviewIndex < requestReviewItemCollection.Count; reviewIndex++)
            {
                //get the review at current index of the collection
                var reviewInfoData = requestReviewItemCollection[reviewIndex];

                //Loading all active reviews, this condition ensure that review approved by the current
                //user and not active will not load in My Review section.
                bool approvalStatusCheck = !reviewInfoData.CurrentUserIsApprover || reviewInfoData.CurrentUserRespondedAll;

                // An open review is kept unless the current user is an approver who still owes a
                // response. For example, if CurrentUserIsApprover is true and
                // CurrentUserRespondedAll is false, approvalStatusCheck is false and the review is
                // skipped here. That exact case is the filter in GetActiveApprovals, so across
                // these two lists an open review lands in just one of them.
                if (reviewInfoData.ReviewState == ReviewStates.Openned && approvalStatusCheck)
                {
                    // The numeric review id becomes the string id of the tree node.
                    var reviewIdData = reviewInfoData.ReviewId.ToString();
                    var reviewText = reviewInfoData.ReviewTitle;

                    // formattedcreateDate starts as the raw CreatedDate string, so the raw text is
                    // shown whenever the parse below fails.
                    var dueDate = reviewInfoData.DueDate;
                    var createdDate = reviewInfoData.CreatedDate;
                    var formattedcreateDate = reviewInfoData.CreatedDate;
                    string errorMessage = string.Empty;
                    // The offset, time stamp flag and date pattern are read again for every
                    // matching review, not once per call.
                    float offSetValue = this.GetTimeZoneOffsetByUtcSetting(); //get the Time zone offset value
                    bool showTimeStamp = this.GetTimeStampShowSetting(); //get the Show time Stamp value
                    string dateTimeFmtStr = this.GetDateTimePattern(); //get the Date Format

                    // The message comes from the review's PostState and its per-item state update
                    // results. It is stored on the tree item as errorMessage.
                    errorMessage = this.GetStateUpdationErrorMessage(reviewInfoData.PostState, reviewInfoData.ItemsStateUpdationResults);

                    // The parse uses the invariant culture, so the stored CreatedDate must be in
                    // an invariant-readable form. A null or unparsable value skips the formatting
                    // and leaves the raw value in place.
                    if (DateTime.TryParse(createdDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime curdate))
                    {
                        // format the time
                        formattedcreateDate = CommonUtility.GetFormattedDateTimePattern(curdate, dateTimeFmtStr, offSetValue, false, showTimeStamp);
                    }

                    // Each review becomes a leaf node, with hasChildren and IsFolder false. Most
                    // fields are copied straight from the record, while stakeholders and approvers
                    // go through GetStackHolders. Here ReviewState is always Openned, so the
                    // Completed test in spriteCssClass never holds, and the icon depends only on
                    // CurrentUserRespondedAll.
                    myReviewsCollection.Add(new ReviewMngtTreeItem
                    {
                        hasChildren = false,
                        text = reviewText,
                        id = reviewIdData,
                        IsFolder = false,
                        currentUserIsApprover = reviewInfoData.CurrentUserIsApprover,
                        reAuthenticationRequired = reviewInfoData.ReAuthenticationRequired,
                        approveAsPackage = reviewInfoData.ApproveAsPackage,
                        autoCloseRuleApplied = reviewInfoData.AutoCloseRuleApplied,
                        PostState = reviewInfoData.PostState,
                        ChangeState = reviewInfoData.ChangeState,
                        isReviewAssignedToMe = reviewInfoData.ReviewAssignedToMe,
                        reqReviewDescription = reviewInfoData.Description,
                        createdBy = reviewInfoData.CreatedBy,
                        createdDate = createdDate,
                        formattedCreatedDate = formattedcreateDate,
                        dueDate = dueDate,
                        ReviewState = reviewInfoData.ReviewState,
                        spriteCssClass = (reviewInfoData.CurrentUserRespondedAll || (reviewInfoData.ReviewState == ReviewStates.Completed)) ? "rvm-review-responded-icon-pos" : "rvm-review-default-icon-pos",
                        currentUserIsInitiator = reviewInfoData.CurrentUserIsInitiator,
                        errorMessage = errorMessage,
                        RelServerPath = reviewInfoData.RelServerPath,
                        CurrentUserRespondAll = reviewInfoData.CurrentUserRespondedAll,
                        AreaPth = reviewInfoData.AreaPath,
                        StakeHolders = this.GetStackHolders(reviewInfoData.Stakeholders),
                        Approvers = this.GetStackHolders(reviewInfoData.Approvers),
                        AutoClosed = reviewInfoData.AutoClosed,
                        LinkComponentData = reviewInfoData.LinkComponentData,
                        ExistsInMongo = reviewInfoData.ExistsInMongo,
                        WorkIremHistoryInProcess = reviewInfoData.WorkItemHistoryInProcess,
                        Tag = reviewInfoData.Tag,
                        TeamId = reviewInfoData.TeamId,
                        TeamName = reviewInfoData.TeamName,
                        LastModifiedDate = reviewInfoData.LastModifiedDate,
                        LastModifiedBy = reviewInfoData.LastModifiedBy,
                        InitiatorEmailId = reviewInfoData.InitiatorEmailId,
                        InitiatorUserInfo = reviewInfoData.InitiatorUserInfo,
                        createdOn = reviewInfoData.CreatedOn
                    });
                }
            }

            // The caller's list is appended to and then returned as the same instance, so items
            // already in it stay ahead of the new ones. An empty input list returns it unchanged.
            return myReviewsCollection;
        }

        /// <summary>
        /// Gets the active and complete Review Items.
        /// </summary>
        /// <param name="requestReviewItemCollection">The request review item collection.</param>
        /// <param name="myReviewsCollection">The my review collection.</param>
        /// <returns>List of reviews.</returns>
        private List<ReviewMngtTreeItem> GetActiveAndCompleteReviewItems(List<ReviewRequestInfo> requestReviewItemCollection, List<ReviewMngtTreeItem> myReviewsCollection)
        {
            //iterate through the requestReviewItemCollection
            for (int reviewIndex = 0; reviewIndex < requestReviewItemCollection.Count; reviewIndex++)
            {
                //get the review at current index of the collection
                var reviewInfoData = requestReviewItemCollection[reviewIndex];
                // Open and completed reviews both pass, whatever the approval flags are, so this
                // list is a superset of what GetActiveItems and GetCompleteReviewItems each add.
                if (reviewInfoData.ReviewState == ReviewStates.Openned || reviewInfoData.ReviewState == ReviewStates.Completed)
                {
                    var reviewIdData = reviewInfoData.ReviewId.ToString();
                    var reviewText = reviewInfoData.ReviewTitle;

                    var dueDate = reviewInfoData.DueDate;


                    //to show the created date in formatted date time
                    var createdDate = reviewInfoData.CreatedDate;
                    // The raw date is the fallback display value when TryParse below fails.
                    var formattedcreateDate = reviewInfoData.CreatedDate;
                    string responseMessage = string.Empty;
                    float offSetValue = this.GetTimeZoneOffsetByUtcSetting(); //get the Time zone offset value
                    bool showTimeStamp = this.GetTimeStampShowSetting(); //get the Show time Stamp value
                    string dateTimeFmtStr = this.GetDateTimePattern(); //get the Date Format
                    // The message is built from PostState and the item update results in the same
                    // way as in the other list builders. Only the local variable name differs.
                    responseMessage = this.GetStateUpdationErrorMessage(reviewInfoData.PostState, reviewInfoData.ItemsStateUpdationResults);

                    // Invariant culture parsing means an unparsable or null CreatedDate keeps its
                    // raw text as formattedCreatedDate.
                    if (DateTime.TryParse(createdDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime curdate))
                    {
                        // format the time
                        formattedcreateDate = CommonUtility.GetFormattedDateTimePattern(curdate, dateTimeFmtStr, offSetValue, false, showTimeStamp);
                    }


                    // A completed review always gets the responded icon. An open one gets it only
                    // when CurrentUserRespondedAll is true and otherwise gets the default icon.
                    // Unlike GetClosedReviewItems, this builder does not copy
                    // AuditReportsAttachedStatus.
                    myReviewsCollection.Add(new ReviewMngtTreeItem
                    {
                        hasChildren = false,
                        text = reviewText,
                        id = reviewIdData,
                        IsFolder = false,
                        currentUserIsApprover = reviewInfoData.CurrentUserIsApprover,
                        reAuthenticationRequired = reviewInfoData.ReAuthenticationRequired,
                        PostState = reviewInfoData.PostState,
                        ChangeState = reviewInfoData.ChangeState,
                        approveAsPackage = reviewInfoData.ApproveAsPackage,
                        autoCloseRuleApplied = reviewInfoData.AutoCloseRuleApplied,
                        isReviewAssignedToMe = reviewInfoData.ReviewAssignedToMe,
                        reqReviewDescription = reviewInfoData.Description,
                        createdBy = reviewInfoData.CreatedBy,
                        createdDate = createdDate,
                        formattedCreatedDate = formattedcreateDate,
                        dueDate = dueDate,
                        ReviewState = reviewInfoData.ReviewState,
                        spriteCssClass = (reviewInfoData.CurrentUserRespondedAll || (reviewInfoData.ReviewState == ReviewStates.Completed)) ? "rvm-review-responded-icon-pos" : "rvm-review-default-icon-pos",
                        currentUserIsInitiator = reviewInfoData.CurrentUserIsInitiator,
                        errorMessage = responseMessage,
                        RelServerPath = reviewInfoData.RelServerPath,
                        CurrentUserRespondAll = reviewInfoData.CurrentUserRespondedAll,
                        AreaPth = reviewInfoData.AreaPath,
                        StakeHolders = this.GetStackHolders(reviewInfoData.Stakeholders),
                        Approvers = this.GetStackHolders(reviewInfoData.Approvers),
                        AutoClosed = reviewInfoData.AutoClosed,
                        LinkComponentData = reviewInfoData.LinkComponentData,
                        ExistsInMongo = reviewInfoData.ExistsInMongo,
                        WorkIremHistoryInProcess = reviewInfoData.WorkItemHistoryInProcess,
                        Tag = reviewInfoData.Tag,
                        TeamId = reviewInfoData.TeamId,
                        TeamName = reviewInfoData.TeamName,
                        LastModifiedDate = reviewInfoData.LastModifiedDate,
                        LastModifiedBy = reviewInfoData.LastModifiedBy,
                        InitiatorEmailId = reviewInfoData.InitiatorEmailId,
                        InitiatorUserInfo = reviewInfoData.InitiatorUserInfo,
                        createdOn = reviewInfoData.CreatedOn
                    });
                }
            }

            // The same list object that came in is returned, now holding the added open and
            // completed items.
            return myReviewsCollection;
        }

        /// <summary>
        /// Gets the closed reviews.
        /// </summary>
        /// <param name="requestReviewItemCollection">The request review item collection.</param>
        /// <param name="myReviewsCollection">The my review collection.</param>
        /// <returns>List of reviews.</returns>
        private List<ReviewMngtTreeItem> GetClosedReviewItems(List<ReviewRequestInfo> requestReviewItemCollection, List<ReviewMngtTreeItem> myReviewsCollection)
        {
            //iterate through the requestReviewItemCollection
            for (int reviewIndex = 0; reviewIndex < requestReviewItemCollection.Count; reviewIndex++)
            {
                //get the review at current index of the collection
                var reviewInfoData = requestReviewItemCollection[reviewIndex];

                // Only closed reviews pass. The approval flags play no part in the filter here.
                if (reviewInfoData.ReviewState == ReviewStates.Closed)
                {
                    var reviewIdData = reviewInfoData.ReviewId.ToString();
                    var reviewText = reviewInfoData.ReviewTitle;

                    // DueDate is passed through as it is, with no parsing or time zone formatting.
                    var dueDate = reviewInfoData.DueDate;

                    //to show the created date in formatted date time
                    var createdDate = reviewInfoData.CreatedDate;
                    // The raw CreatedDate is kept as the display value in case parsing fails.
                    var formattedcreateDate = reviewInfoData.CreatedDate;
                    string errorMessage = string.Empty;
                    float offSetValue = this.GetTimeZoneOffsetByUtcSetting(); //get the Time zone offset value
                    bool showTimeStamp = this.GetTimeStampShowSetting(); //get the Show time Stamp value
                    string dateTimeFmtStr = this.GetDateTimePattern(); //get the Date Format

                    // The error message is computed the same way as for open reviews, so closed
                    // items can still show state update failures.
                    errorMessage = this.GetStateUpdationErrorMessage(reviewInfoData.PostState, reviewInfoData.ItemsStateUpdationResults);

                    // Only a successful invariant-culture parse replaces the raw date with the
                    // pattern-formatted, offset-adjusted value.
                    if (DateTime.TryParse(createdDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime curdate))
                    {
                        // format the time
                        formattedcreateDate = CommonUtility.GetFormattedDateTimePattern(curdate, dateTimeFmtStr, offSetValue, false, showTimeStamp);
                    }
                    // The icon for a closed review comes from its CloseReviewStatus through
                    // GetClosedReviewCssClass, not from the responded flags used by the open
                    // review builders.
                    var currentClosedReviewCssClass = this.GetClosedReviewCssClass(reviewInfoData.CloseReviewStatus);

                    // Of the five builders, only this one copies AuditReportsAttachedStatus onto
                    // the tree item.
                    myReviewsCollection.Add(new ReviewMngtTreeItem
                    {
                        hasChildren = false,
                        text = reviewText,
                        id = reviewIdData,
                        IsFolder = false,
                        currentUserIsApprover = reviewInfoData.CurrentUserIsApprover,
                        reAuthenticationRequired = reviewInfoData.ReAuthenticationRequired,
                        PostState = reviewInfoData.PostState,
                        ChangeState = reviewInfoData.ChangeState,
                        approveAsPackage = reviewInfoData.ApproveAsPackage,
                        autoCloseRuleApplied = reviewInfoData.AutoCloseRuleApplied,
                        isReviewAssignedToMe = reviewInfoData.ReviewAssignedToMe,
                        reqReviewDescription = reviewInfoData.Description,
                        createdBy = reviewInfoData.CreatedBy,
                        createdDate = createdDate,
                        formattedCreatedDate = formattedcreateDate,
                        dueDate = dueDate,
                        ReviewState = reviewInfoData.ReviewState,
                        spriteCssClass = currentClosedReviewCssClass,
                        currentUserIsInitiator = reviewInfoData.CurrentUserIsInitiator,
                        errorMessage = errorMessage,
                        RelServerPath = reviewInfoData.RelServerPath,
                        CurrentUserRespondAll = reviewInfoData.CurrentUserRespondedAll,
                        AreaPth = reviewInfoData.AreaPath,
                        StakeHolders = this.GetStackHolders(reviewInfoData.Stakeholders),
                        Approvers = this.GetStackHolders(reviewInfoData.Approvers),
                        AutoClosed = reviewInfoData.AutoClosed,
                        LinkComponentData = reviewInfoData.LinkComponentData,
                        AuditReportsAttachedStatus = reviewInfoData.AuditReportsAttachedStatus,
                        ExistsInMongo = reviewInfoData.ExistsInMongo,
                        WorkIremHistoryInProcess = reviewInfoData.WorkItemHistoryInProcess,
                        Tag = reviewInfoData.Tag,
                        TeamId = reviewInfoData.TeamId,
                        TeamName = reviewInfoData.TeamName,
                        LastModifiedDate = reviewInfoData.LastModifiedDate,
                        LastModifiedBy = reviewInfoData.LastModifiedBy,
                        InitiatorEmailId = reviewInfoData.InitiatorEmailId,
                        InitiatorUserInfo = reviewInfoData.InitiatorUserInfo,
                        createdOn = reviewInfoData.CreatedOn
                    });
                }
            }

            // The caller's list is returned with the closed items appended after whatever it
            // already held.
            return myReviewsCollection;
        }


        /// <summary>
        /// Gets the complete reviews.
        /// </summary>
        /// <param name="requestReviewItemCollection">The request review item collection.</param>
        /// <param name="myReviewsCollection">The my review collection.</param>
        /// <returns>List of reviews.</returns>
        private List<ReviewMngtTreeItem> GetCompleteReviewItems(List<ReviewRequestInfo> requestReviewItemCollection, List<ReviewMngtTreeItem> myReviewsCollection)
        {
            //iterate through the requestReviewItemCollection
            for (int reviewIndex = 0; reviewIndex < requestReviewItemCollection.Count; reviewIndex++)
            {
                //get the review at current index of the collection
                var reviewInfoData = requestReviewItemCollection[reviewIndex];

                // Only completed reviews pass, so the responded icon below is fixed. This matches
                // what the shared sprite expression gives for a Completed state.
                if (reviewInfoData.ReviewState == ReviewStates.Completed)
                {
                    var reviewIdData = reviewInfoData.ReviewId.ToString();
                    var reviewText = reviewInfoData.ReviewTitle;

                    var dueDate = reviewInfoData.DueDate;


                    //to show the created date in formatted date time
                    var createdDate = reviewInfoData.CreatedDate;
                    // If parsing fails, the raw CreatedDate string stays as the formatted date.
                    var formattedcreateDate = reviewInfoData.CreatedDate;
                    string errorMessage = string.Empty;
                    float offSetValue = this.GetTimeZoneOffsetByUtcSetting(); //get the Time zone offset value
                    bool showTimeStamp = this.GetTimeStampShowSetting(); //get the Show time Stamp value
                    string dateTimeFmtStr = this.GetDateTimePattern(); //get the Date Format

                    // PostState and the item update results decide the error text shown for the
                    // completed review.
                    errorMessage = this.GetStateUpdationErrorMessage(reviewInfoData.PostState, reviewInfoData.ItemsStateUpdationResults);

                    // A failed parse leaves formattedcreateDate as the raw string and skips the
                    // time zone adjustment.
                    if (DateTime.TryParse(createdDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime curdate))
                    {
                        // format the time
                        formattedcreateDate = CommonUtility.GetFormattedDateTimePattern(curdate, dateTimeFmtStr, offSetValue, false, showTimeStamp);
                    }


                    // This item does not set AutoClosed or AuditReportsAttachedStatus, so those
                    // keep the defaults of ReviewMngtTreeItem.
                    myReviewsCollection.Add(new ReviewMngtTreeItem
                    {
                        hasChildren = false,
                        text = reviewText,
                        id = reviewIdData,
                        IsFolder = false,
                        currentUserIsApprover = reviewInfoData.CurrentUserIsApprover,
                        reAuthenticationRequired = reviewInfoData.ReAuthenticationRequired,
                        PostState = reviewInfoData.PostState,
                        ChangeState = reviewInfoData.ChangeState,
                        approveAsPackage = reviewInfoData.ApproveAsPackage,
                        autoCloseRuleApplied = reviewInfoData.AutoCloseRuleApplied,
                        isReviewAssignedToMe = reviewInfoData.ReviewAssignedToMe,
                        reqReviewDescription = reviewInfoData.Description,
                        createdBy = reviewInfoData.CreatedBy,
                        createdDate = createdDate,
                        formattedCreatedDate = formattedcreateDate,
                        dueDate = dueDate,
                        ReviewState = reviewInfoData.ReviewState,
                        spriteCssClass = "rvm-review-responded-icon-pos",
                        currentUserIsInitiator = reviewInfoData.CurrentUserIsInitiator,
                        errorMessage = errorMessage,
                        RelServerPath = reviewInfoData.RelServerPath,
                        CurrentUserRespondAll = reviewInfoData.CurrentUserRespondedAll,
                        AreaPth = reviewInfoData.AreaPath,
                        StakeHolders = this.GetStackHolders(reviewInfoData.Stakeholders),
                        Approvers = this.GetStackHolders(reviewInfoData.Approvers),
                        LinkComponentData = reviewInfoData.LinkComponentData,
                        ExistsInMongo = reviewInfoData.ExistsInMongo,
                        WorkIremHistoryInProcess = reviewInfoData.WorkItemHistoryInProcess,
                        Tag = reviewInfoData.Tag,
                        TeamId = reviewInfoData.TeamId,
                        TeamName = reviewInfoData.TeamName,
                        LastModifiedDate = reviewInfoData.LastModifiedDate,
                        LastModifiedBy = reviewInfoData.LastModifiedBy,
                        InitiatorEmailId = reviewInfoData.InitiatorEmailId,
                        InitiatorUserInfo = reviewInfoData.InitiatorUserInfo,
                        createdOn = reviewInfoData.CreatedOn
                    });
                }
            }

            // The same list instance is returned, so callers can chain builders over one list.
            return myReviewsCollection;
        }

        /// <summary>
        /// Gets the active approvals.
        /// </summary>
        /// <param name="requestReviewItemCollection">The request review item collection.</param>
        /// <param name="myReviewsCollection">The my review collection.</param>
        /// <returns>List of reviews.</returns>
        private List<ReviewMngtTreeItem> GetActiveApprovals(List<ReviewRequestInfo> requestReviewItemCollection, List<ReviewMngtTreeItem> myReviewsCollection)
        {
            //iterate through the requestReviewItemCollection
            for (int reviewIndex = 0; reviewIndex < requestReviewItemCollection.Count; reviewIndex++)
            {
                //get the review at current index of the collection
                var reviewInfoData = requestReviewItemCollection[reviewIndex];

                // This is the exact complement of the open review filter in GetActiveItems. It
                // keeps open reviews where the current user is an approver and has not yet
                // responded to everything.
                if (reviewInfoData.ReviewState == ReviewStates.Openned && reviewInfoData.CurrentUserIsApprover && !reviewInfoData.CurrentUserRespondedAll)
                {
                    var reviewIdData = reviewInfoData.ReviewId.ToString();
                    var reviewText = reviewInfoData.ReviewTitle;

                    // DueDate is copied without change.
                    var dueDate = reviewInfoData.DueDate;

                    //to show the created date in formatted date time
                    var createdDate = reviewInfoData.CreatedDate;
                    // The raw created date is the fallback display text.
                    var formattedcreateDate = reviewInfoData.CreatedDate;
                    string errorMessage = string.Empty;
                    float offSetValue = this.GetTimeZoneOffsetByUtcSetting(); //get the Time zone offset value
                    bool showTimeStamp = this.GetTimeStampShowSetting(); //get the Show time Stamp value
                    string dateTimeFmtStr = this.GetDateTimePattern(); //get the Date Format

                    // The error text is computed from PostState and the item state update results.
                    errorMessage = this.GetStateUpdationErrorMessage(reviewInfoData.PostState, reviewInfoData.ItemsStateUpdationResults);

                    // Formatting applies only when the invariant-culture parse succeeds.
                    if (DateTime.TryParse(createdDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime curdate))
                    {
                        // format the time
                        formattedcreateDate = CommonUtility.GetFormattedDateTimePattern(curdate, dateTimeFmtStr, offSetValue, false, showTimeStamp);
                    }

                    // CurrentUserRespondedAll is always false here, so the sprite is fixed to the
                    // default icon. The shared expression would give the same result for these
                    // records. AutoClosed is not copied in this builder.
                    myReviewsCollection.Add(new ReviewMngtTreeItem
                    {
                        hasChildren = false,
                        text = reviewText,
                        id = reviewIdData,
                        IsFolder = false,
                        currentUserIsApprover = reviewInfoData.CurrentUserIsApprover,
                        reAuthenticationRequired = reviewInfoData.ReAuthenticationRequired,
                        PostState = reviewInfoData.PostState,
                        ChangeState = reviewInfoData.ChangeState,
                        approveAsPackage = reviewInfoData.ApproveAsPackage,
                        autoCloseRuleApplied = reviewInfoData.AutoCloseRuleApplied,
                        isReviewAssignedToMe = reviewInfoData.ReviewAssignedToMe,
                        reqReviewDescription = reviewInfoData.Description,
                        createdBy = reviewInfoData.CreatedBy,
                        createdDate = createdDate,
                        formattedCreatedDate = formattedcreateDate,
                        dueDate = dueDate,
                        ReviewState = reviewInfoData.ReviewState,
                        spriteCssClass = "rvm-review-default-icon-pos",
                        currentUserIsInitiator = reviewInfoData.CurrentUserIsInitiator,
                        errorMessage = errorMessage,
                        RelServerPath = reviewInfoData.RelServerPath,
                        CurrentUserRespondAll = reviewInfoData.CurrentUserRespondedAll,
                        AreaPth = reviewInfoData.AreaPath,
                        StakeHolders = this.GetStackHolders(reviewInfoData.Stakeholders),
                        Approvers = this.GetStackHolders(reviewInfoData.Approvers),
                        LinkComponentData = reviewInfoData.LinkComponentData,
                        ExistsInMongo = reviewInfoData.ExistsInMongo,
                        WorkIremHistoryInProcess = reviewInfoData.WorkItemHistoryInProcess,
                        Tag = reviewInfoData.Tag,
                        TeamId = reviewInfoData.TeamId,
                        TeamName = reviewInfoData.TeamName,
                        LastModifiedDate = reviewInfoData.LastModifiedDate,
                        LastModifiedBy = reviewInfoData.LastModifiedBy,
                        InitiatorEmailId = reviewInfoData.InitiatorEmailId,
                        InitiatorUserInfo = reviewInfoData.InitiatorUserInfo,
                        createdOn = reviewInfoData.CreatedOn
                    });
                }
            }

            // The caller's list is returned with the pending approvals added at its end.
            return myReviewsCollection;
        }

        /// <summary>
        /// Gets the AreaPathFilter info from session.
        /// </summary>
        /// <returns>AreaPathFilter.</returns>
        private Models.AreaPathFilter GetAreaPathFilterInfoSession()
        {
            // Filters are stored per team, so the current TeamGUID is the dictionary key.
            string teamGuid = this.TeamGUID;

            // This returns null both when no filter dictionary exists yet and when the current
            // team has no entry. Callers cannot tell these two cases apart.
            if (AreaPathFilterSession != null && AreaPathFilterSession.ContainsKey(teamGuid))
            {
                return AreaPathFilterSession[teamGuid];
            }
            else
            {
                // Null means that no area path filter is stored for this team.
                return null;
            }
        }

        /// <summary>
        /// Sets the SetAreaPathFilter info to session.
        /// </summary>
        /// <param name="araPathFilteInfo">The areaPathFilter.</param>
        private void SetAreaPathFilterInfoSession(Models.AreaPathFilter araPathFilteInfo)
        {
            // The team key decides which entry is created, replaced or removed.
            string teamGuid = this.TeamGUID;

            // A non-null filter and a known team store the filter for that team. Otherwise the
            // else branch handles clearing.
            if (araPathFilteInfo != null && teamGuid != null)
            {
                // The dictionary is created lazily, already holding this team's filter, the first
                // time any filter is saved.
                if (this.AreaPathFilterSession == null)
                {
                    this.AreaPathFilterSession = new Dictionary<string, Models.AreaPathFilter>
                    {
                        { teamGuid, araPathFilteInfo }
                    };
                }
                else
                {
                    // An existing entry for the team is overwritten. A new team is added, so teams
                    // never share a filter.
                    if (this.AreaPathFilterSession.ContainsKey(teamGuid))
                    {
                        this.AreaPathFilterSession[teamGuid] = araPathFilteInfo;
                    }
                    else
                    {
                        this.AreaPathFilterSession.Add(teamGuid, araPathFilteInfo);
                    }
                }
            }
            else
            {
                // Passing null clears the current team's filter. When TeamGUID is null, the call
                // changes nothing.
                if (araPathFilteInfo == null && teamGuid != null)
                {
                    // Removal is guarded, so clearing a filter that was never stored is harmless.
                    if (this.AreaPathFilterSession != null && this.AreaPathFilterSession.ContainsKey(teamGuid))
                    {
                        this.AreaPathFilterSession.Remove(teamGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Update WorkItem collection.
        /// </summary>
        /// <param name="workItemCollection">The workItemCollection.</param>
        /// <returns>Returns updated collection.</returns>
        private WorkItemInfoCollection UpdateFoundWorkItemsCollection(WorkItemInfoCollection workItemCollection)
        {
            // The start and end log calls bracket the merge for debug tracing.
            DebugLogger.LogStart("ReviewMngtController", "UpdateFoundWorkItemsCollection");

            // The merge starts from the collection already held in FoundWorkitemInfoCollection.
            // This method does not assign that property; it only returns the merged result.
            WorkItemInfoCollection workitemInfoCollection = this.FoundWorkitemInfoCollection;

            try
            {
                // With no cached items, the incoming collection is returned as it is. Otherwise
                // each incoming item is merged by WorkItemId.
                if (workitemInfoCollection != null && workitemInfoCollection.Count > 0)
                {
                    // For example, cached ids 1 and 2 merged with incoming ids 2 and 3 give 1, the
                    // new 2 in the old 2's place, and 3. Order is kept and new ids go at the end.
                    foreach (var latestWorkItem in workItemCollection)
                    {
                        // Null entries in the incoming collection are skipped.
                        if (latestWorkItem != null)
                        {
                            // Exists and FindIndex each scan the cached list. The FindIndex result
                            // is still checked against -1 before it is used.
                            if (workitemInfoCollection.Exists(x => x.WorkItemId == latestWorkItem.WorkItemId))
                            {
                                int stateIndex = workitemInfoCollection.FindIndex(x => x.WorkItemId == latestWorkItem.WorkItemId);

                                if (stateIndex > -1)
                                {
                                    // The newer item replaces the cached one at the same position.
                                    workitemInfoCollection[stateIndex] = latestWorkItem;
                                }
                            }
                            else
                            {
                                // An id that is not cached yet is appended.
                                workitemInfoCollection.Add(latestWorkItem);
                            }
                        }
                    }
                }
                else
                {
                    // A null or empty cache is replaced by the incoming reference. A null incoming
                    // collection then gives a null result.
                    workitemInfoCollection = workItemCollection;
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged. The collection is returned as far as the merge got,
                // for example the untouched cache if the incoming collection is null.
                DebugLogger.LogInfo(ex);
            }

            DebugLogger.LogEnd("ReviewMngtController", "UpdateFoundWorkItemsCollection");

            return workitemInfoCollection;
        }

        /// <summary>
        /// Sends the review macro request.
        /// </summary>
        /// <param name="reviewMacrodata">The review macro data.</param>
        /// <returns>Review macro result
        /// Review macro result.
        /// </returns>
        private async Task<bool> SendReviewMacroRequest(ReviewMacroRequest reviewMacrodata)
        {
            // Every failure path below ends with a false result.
            DebugLogger.LogDebug("ReviewMngt.SendReviewMacroRequest(): Start");

            // The default of false is also what callers get after any logged exception.
            bool reviewMacroResult = default;

            try
            {
                // A missing ServiceAddress setting makes the Uri constructor throw, which is
                // caught below and gives false.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    // The POST below passes an absolute URL built from serviceAddress, so
                    // BaseAddress does not affect where the request goes.
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    // Macro requests may run for up to ten minutes before the client gives up.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // .Result blocks on the send. A transport failure surfaces as an
                    // AggregateException, which the first catch unwraps.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/ReviewManagementService.svc/reviewmacrorequest", reviewMacrodata).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        // The service answers with a JSON boolean, which becomes the method's
                        // result.
                        reviewMacroResult = await response.Content.ReadAsAsync<bool>();
                    }
                    else
                    {
                        // The error body is read as ExceptionDetails and kept on the controller,
                        // so later code can see the last service error. A body that cannot be read
                        // that way throws, and the outer catch logs it.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (this.mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // With no details to log, EnsureSuccessStatusCode throws for the
                            // failed status. The throw is caught and logged, and the result stays
                            // false.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // The inner exception is logged when present, because the blocking .Result call
                // wraps the real error.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngt.SendReviewMacroRequest(): End");

            // The value is true only when the service returned true with a success status.
            return reviewMacroResult;
        }

        /// <summary>
        /// Sends the review request.
        /// </summary>
        /// <param name="reviewRequestdata">The request data.</param>
        /// <param name="reviewLink">The review link.</param>
        /// <param name="addHyperlinkInWorkItem">The add Hyperlink In Work Item.</param>
        /// <returns>
        /// Review request result.
        /// </returns>
        private async Task<ReviewRequestResult> SendReviewRequest(ReviewRequest reviewRequestdata, string reviewLink, bool addHyperlinkInWorkItem, bool setUpdateIdForLiveWorkItems = false)
        {
            // This returns the service's ReviewRequestResult, or null on any failure.
            DebugLogger.LogDebug("ReviewMngt.SendReviewRequest(): Start");

            ReviewRequestResult reviewRequestResult = null;

            try
            {
                // The service base address comes from app settings on every call.
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    // The flags travel as headers in bool.ToString form, that is "True" or
                    // "False".
                    client.DefaultRequestHeaders.Add("AddHyperlinkinWorkItem", addHyperlinkInWorkItem.ToString());
                    // The review link is URL-encoded so it can be carried in a header value.
                    client.DefaultRequestHeaders.Add("HyperLink", HttpUtility.UrlEncode(reviewLink));
                    client.DefaultRequestHeaders.Add("SetUpdateIdForLiveWorkItems", setUpdateIdForLiveWorkItems.ToString());
                    // Review requests share the ten-minute timeout used by the other service
                    // calls.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The blocking POST sends the review request as JSON to the reviewrequest
                    // endpoint.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/ReviewManagementService.svc/reviewrequest", reviewRequestdata).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        reviewRequestResult = await response.Content.ReadAsAsync<ReviewRequestResult>();

                        if (reviewRequestResult == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // The service's error details are kept in mLastExceptionOccured and logged
                        // below.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (this.mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // With no error details, this throw turns the failed status into a
                            // logged HttpRequestException, so the method returns null.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // This unwraps the AggregateException produced by the blocking .Result call.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngt.SendReviewRequest(): End");

            // The result is null unless a success response deserialized into a
            // ReviewRequestResult.
            return reviewRequestResult;
        }

        /// <summary>
        /// Updates the review request.
        /// </summary>
        /// <param name="reviewRequestdata">The review request Update data.</param>
        /// <param name="reviewLink">The review link.</param>
        /// <param name="reviewId">The review id.</param>
        /// <returns>The review request update result.</returns>
        private async Task<UpdateReviewRequest> UpdateReviewRequest(UpdateReviewRequest reviewRequestdata, string reviewLink, string reviewId)
        {
            // This returns the updated request as echoed by the service, or null on any failure.
            DebugLogger.LogStart("ReviewMngtController", "UpdateReviewRequest");

            UpdateReviewRequest reviewRequestResult = null;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    // The encoded review link goes in a header, while the review id goes in the
                    // query string.
                    client.DefaultRequestHeaders.Add("HyperLink", HttpUtility.UrlEncode(reviewLink));
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // Converting to int keeps the query value to digits. For example "42" gives
                    // "?reviewId=42", a null id gives 0, and non-numeric text throws
                    // FormatException, which is caught below and gives null.
                    var reviewIdinInt = Convert.ToInt32(reviewId); // to remove fortify (Sonarqube) issue , we typecast param string to int then pass to url varable

                    // The blocking POST carries the update body as JSON, with the review id
                    // appended as a query parameter.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/ReviewManagementService.svc/updatereviewrequest" + "?reviewId=" + reviewIdinInt.ToString(), reviewRequestdata).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        reviewRequestResult = await response.Content.ReadAsAsync<UpdateReviewRequest>();

                        if (reviewRequestResult == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    else
                    {
                        // A failed status stores the service's ExceptionDetails for later
                        // inspection.
                        this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();

                        if (this.mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // With no parsed details, EnsureSuccessStatusCode throws, and the
                            // exception is logged by the catch below.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // The real cause of a blocked-call failure is logged instead of the wrapper.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("ReviewMngtController", "UpdateReviewRequest");

            // Null tells the caller that the update did not complete or that its result could not
            // be read.
            return reviewRequestResult;
        }

        /// <summary>
        /// Reviews the reminder send task.
        /// </summary>
        /// <param name="reqWorkItemId">The Requirement work item Id</param>
        /// <param name="emailParam">The email param.</param>
        /// <returns>The Review send result.</returns>
        private async Task<WAStatusCode> ReviewReminderSendTask(int reqWorkItemId, ReviewRequest emailParam)
        {
            // This returns the status code that the service reports for the reminder.
            DebugLogger.LogDebug("ReviewMngt.ReviewReminderSendTask(): Start");

            // ServiceProcessingError is the result unless the service answers successfully, so
            // every caught exception yields it.
            WAStatusCode reviewReminderSendResult = WAStatusCode.ServiceProcessingError;

            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", this.TokenKey);
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // The requirement work item id goes in the query string, and the reminder
                    // details are sent as the JSON body.
                    HttpResponseMessage response = client.PostAsJsonAsync(serviceAddress + "/Services/ReviewManagementService.svc/reviews/sendemailreminder" + "?reqWorkItemId=" + reqWorkItemId.ToString(), emailParam).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // A success response carries a WAStatusCode, which may itself report a
                        // problem even though the HTTP call succeeded.
                        reviewReminderSendResult = await response.Content.ReadAsAsync<WAStatusCode>();
                    }
                    else
                    {
                        // Fortify Mobility fix : Misinterpreted Error Response Handling
                        try
                        {
                            // A body that cannot be read as ExceptionDetails is ignored here. In
                            // that case the field keeps whatever it held before, and the check
                            // below acts on that value.
                            this.mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        }
                        catch (Exception)
                        {
                            // Just swallow error here
                        }

                        // Logged details leave the result at ServiceProcessingError without
                        // throwing.
                        if (this.mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(this.mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // Without details, the failed status becomes an HttpRequestException,
                            // which the outer catch logs.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException aex)
            {
                // The inner exception of the blocking call is logged when there is one.
                DebugLogger.LogError(aex.InnerException ?? aex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ReviewMngt.ReviewReminderSendTask(): End");

            // The caller gets the service's status code, or ServiceProcessingError after any
            // failure.
            return reviewReminderSendResult;
        }
        #endregion "Private Methods"
    }
}
