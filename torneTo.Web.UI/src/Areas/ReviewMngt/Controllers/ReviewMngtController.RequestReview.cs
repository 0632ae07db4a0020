/*
 * Three actions of this partial controller, each rendering a partial view. RequestReview reads the
 * review rules section for the current project collection and copies each text setting to the
 * view. Each setting goes through as lowercase text, or as "false" when empty. It also works out a
 * default due date and a review creation limit from application settings. ReviewUsersRoleDialog
 * passes the container and column names to its view and loads the users' default roles.
 * OpenReviewDetails only answers POST requests and returns its view with no data.
 */
namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    using System;
    using System.Web;
    using System.Web.Mvc;

    using torneTo.Web.Common;
    using torneTo.Web.UI.Areas.ReviewMngt.Models;
    using torneTo.Web.UI.Controllers;
    using torneTo.Web.UI.Models;
    using System.Configuration;
    using Microsoft.IdentityModel;
    using System.Web.UI;
    using Microsoft.WindowsAzure.Storage.Auth;

    /// <summary>
    /// controller class for referencing and managing review search
    /// </summary>
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {

        public ActionResult RequestReview(bool showOpenReview = false)
        {
            ViewBag.ShowOpenReview = showOpenReview;
            var configData = GetReviewRulesSection(ProjectCollectionName, ProjectCollectionId, null);
            string datePattern = GetDatePattern();

            if (configData != null)
            {
                // Flags stay strings rather than booleans, so a value such as "True" reaches the
                // view as "true" and a missing one as "false".
                ViewData[CONST_MANDATORY_APPROVER_ROLE] = string.IsNullOrEmpty(configData.MandatoryApproverRole) ? "false" : configData.MandatoryApproverRole.ToLower();
                ViewBag.RulesSection = string.IsNullOrEmpty(configData.RulesSection) ? "false" : configData.RulesSection.ToLower();
                ViewBag.RulesApproveAsPackage = string.IsNullOrEmpty(configData.RulesApproveAsPackage) ? "false" : configData.RulesApproveAsPackage.ToLower();
                ViewBag.RulesReenterPassword = string.IsNullOrEmpty(configData.RulesReenterPassword) ? "false" : configData.RulesReenterPassword.ToLower();
                ViewBag.RulesApproveAsPackageChecked = string.IsNullOrEmpty(configData.RulesApproveAsPackageChecked) ? "false" : configData.RulesApproveAsPackageChecked.ToLower();
                ViewBag.RulesReenterPasswordChecked = string.IsNullOrEmpty(configData.RulesReenterPasswordChecked) ? "false" : configData.RulesReenterPasswordChecked.ToLower();
                ViewBag.RulesStatesVisible = string.IsNullOrEmpty(configData.RulesStatesVisible) ? "false" : configData.RulesStatesVisible.ToLower();
                var dueDTD = string.Empty;
                // bool.Parse throws on any text other than true or false (case-insensitive), so a
                // malformed DefaultDueDateChecked fails the whole action instead of being treated
                // as unchecked.
                if (!string.IsNullOrEmpty(configData.DefaultDueDateChecked) && bool.Parse(configData.DefaultDueDateChecked))
                {
                    // An empty day count gives a due date of today, while a non-numeric one
                    // throws. For example, "5" yields the current UTC time plus five days.
                    var noOfDaysToAdd = string.IsNullOrEmpty(configData.DefaultDueDateValue) ? 0 : int.Parse(configData.DefaultDueDateValue);
                    var dueDate = DateTime.Now.ToUniversalTime().AddDays(noOfDaysToAdd);

                    // TryParse here tolerates a malformed ShowDueDateSection by falling back to
                    // the fixed format below.
                    if (!string.IsNullOrEmpty(configData.ShowDueDateSection) && bool.TryParse(configData.ShowDueDateSection, out bool showDueDateSection) && showDueDateSection)
                    {
                        dueDTD = CommonUtility.GetFormattedDateTimePattern(dueDate, datePattern, 0);
                    }
                    else
                    {
                        // The invariant-culture "M/d/yyyy" format writes month and day without
                        // zero padding and is unaffected by the server's culture.
                        dueDTD = dueDate.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                // This stays an empty string when no config was found or the default due date is
                // not checked.
                ViewData[CONFIG_DEFAULT_DUEDATE_CHEKED] = dueDTD;
                ViewBag.AllowInitiatorChangeDefaultDueDate = string.IsNullOrEmpty(configData.AllowInitiatorChangeDefaultDueDate) ? "false" : configData.AllowInitiatorChangeDefaultDueDate.ToLower();
                ViewBag.ShowDueDateSection = string.IsNullOrEmpty(configData.ShowDueDateSection) ? "false" : configData.ShowDueDateSection.ToLower();
                ViewBag.AllowInitiatorExtendDueDate = string.IsNullOrEmpty(configData.AllowInitiatorExtendDueDate) ? "false" : configData.AllowInitiatorExtendDueDate.ToLower();
                ViewBag.AllowInitiatorClearDueDate = string.IsNullOrEmpty(configData.AllowInitiatorClearDueDate) ? "false" : configData.AllowInitiatorClearDueDate.ToLower();
                ViewBag.ShowAutoCloseCheckBox = string.IsNullOrEmpty(configData.ShowAutoCloseCheckBox) ? "false" : configData.ShowAutoCloseCheckBox.ToLower();
                ViewBag.IsAutoCloseSilent = string.IsNullOrEmpty(configData.IsAutoCloseSilent) ? "false" : configData.IsAutoCloseSilent.ToLower();
            }
            // Each call to RequestReview starts from an empty work item collection.
            FoundWorkitemInfoCollection = new WorkItemInfoCollection();
            
            int maxReviewsForCreation;
            // A missing or non-integer "Review.Creation.Limit" setting falls back to 10000.
            if (!int.TryParse(ConfigurationManager.AppSettings["Review.Creation.Limit"], out maxReviewsForCreation))
            {
                maxReviewsForCreation = 10000;
            }
            ViewBag.ReviewWorkItemCreationLimit = maxReviewsForCreation;
            ViewBag.DateFormat = datePattern;

            return PartialView();
        }

        public ActionResult ReviewUsersRoleDialog(string containerId, string columnUserName)
        {
            DebugLogger.LogStart("CommonController", "ReviewUsersRoleDialog");
            ViewBag.ControlId = containerId;
            ViewBag.ColumnUserName = columnUserName;
            // Result makes this wait for the asynchronous role lookup before the view is returned.
            UsersDefaultRoles = GetReviewUsersRolesFromConfigFile().Result;
            DebugLogger.LogEnd("CommonController", "ReviewUsersRoleDialog");
            return PartialView();
        }

        /// <summary>
        /// View for the OpenReviewDetails Dialog page
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult OpenReviewDetails()
        {
            return PartialView();
        }
    }
}
