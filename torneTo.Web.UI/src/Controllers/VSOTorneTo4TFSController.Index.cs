/*
 * Prepares the state the hub view needs and then renders it. It decodes the incoming item id and
 * server path, clears cached license data when the requesting user changes, and runs diagnostics
 * and license validation. From the results it works out whether the user is licensed and whether
 * they may open the selected tab. These flags, the raw request values and two app settings go into
 * ViewBag. The selected tab name then picks which value becomes the external command id. A
 * non-empty id or a parsable module command type marks the request as an external command.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        public ActionResult Index (string selectedTab, string reviewId, string relServerPath, string subHubId, string adminHubId,
            string cachedFileGuid, string moduleCommandType, string itemId, string userName)
        {
            DebugLogger.LogDebug ("BaseController.VSOTorneTo4TFSController-Index() : Start");
            DebugLogger.LogDebug ("BaseController.VSOTorneTo4TFSController-Index() : SelectedTab - " + selectedTab);

            // Both values arrive URL-encoded; decoding first means later checks and ViewBag
            // entries see plain text, e.g. "a%2Fb" becomes "a/b".
            itemId = System.Web.HttpUtility.UrlDecode (itemId);

            relServerPath = System.Web.HttpUtility.UrlDecode (relServerPath);
            string tabName = GetTabName (selectedTab);
            Boolean allowedToNavigate = false;
            Boolean status = false;
            Boolean stakeHolderLicense = false;
            string errorstatus = string.Empty;
            string floatingStatus = string.Empty;
            userName = GetUserName (userName);

            // When the resolved user differs from the one this controller holds, the cached
            // license and stakeholder flag are cleared so one user's license is not applied to
            // another.
            if (this.UserName != userName)
            {
                LicenseInformation = null;
                this.IsStakeHolder = false;
            }

            LicenseInfo licenseInfo = null;

            {
                // Only the diagnostic status text is kept; a null status leaves errorstatus empty.
                DiagnosticsData diagData = GetDiagnosticInfo (true);
                if (diagData.Status != null)
                {
                    errorstatus = diagData.Status;
                }
            }
            {
                OperationResult licenseResult = LicenseValidationWork (selectedTab, userName);
                // A successful result tagged as a failed free-license allocation still marks the
                // user licensed and passes the result message on as the floating status.
                if (licenseResult != null && licenseResult.OperationStatus == OperationStatusTypes.Success && (WAStatusCode) licenseResult.Tag == WAStatusCode.TorneToFreeLicenseAllocationFailed)
                {
                    status = true;
                    floatingStatus = licenseResult.Message;
                }
            }

            // LicenseInformation is read only after validation has run.
            licenseInfo = LicenseInformation;
            if (licenseInfo != null)
            {
                if (!(licenseInfo.AllowedFeatures == null))
                {
                    foreach (string feature in licenseInfo.AllowedFeatures)
                    {
                        // "copilotchat" passes as soon as the loop runs once, so it needs at least
                        // one feature in the list; an empty list leaves allowedToNavigate false.
                        if (feature == tabName || tabName == "copilotchat")
                        {
                            allowedToNavigate = true;
                            break;
                        }
                    }

                    // A non-null feature list alone marks the user licensed, even when the
                    // selected tab is not in it.
                    status = true;
                }

                // InternallyFree overwrites any floating message set by validation with the
                // activation-failed message.
                if (licenseInfo.LicenseType == LicenseType.FreeForCustomer)
                {
                    stakeHolderLicense = true;
                }
                else if (licenseInfo.LicenseType == LicenseType.InternallyFree)
                {
                    status = true;
                    floatingStatus = licenseInfo.LicenseActivationFailedMessage;
                }
            }

            // bool.ToString stores "True" or "False", so the view compares text here rather than
            // booleans.
            base.ViewBag.LicensedActivatedUser = status.ToString ();
            base.ViewBag.AllowedFeatureForCurrentUser = allowedToNavigate.ToString ();
            base.ViewBag.ErrorStatus = errorstatus;
            base.ViewBag.FloatingStatus = floatingStatus;

            // Both settings must exist, because a missing key yields null and ToLower then throws.
            base.ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower ();
            base.ViewBag.SelectedModuleUrl = GetSelectedModuleUrl (selectedTab);
            base.ViewBag.SelectedTab = selectedTab;
            base.ViewBag.ReviewId = reviewId;
            base.ViewBag.RelServerPath = relServerPath;
            base.ViewBag.SubHubId = subHubId;
            base.ViewBag.AdminHubId = adminHubId;
            base.ViewBag.ModuleCommandType = moduleCommandType;
            base.ViewBag.ExternalId = itemId;
            base.ViewBag.IsStakeHolderLicense = stakeHolderLicense;
            base.ViewBag.IsSecureSite = WebConfigurationManager.AppSettings["MRIsSecureSite"].ToLower ();

            ExternalModuleCommandType moduleType = ExternalModuleCommandType.CreateNewBaseline;

            var isValid = false;

            // Tabs are matched by case-insensitive substring in this order, so the first match
            // wins. "reviewmngt" uses reviewId even when it is empty, while "reviewmanagement"
            // needs a non-empty reviewId and otherwise falls through.
            if (selectedTab.ToLower ().Contains ("reviewmngt") || (selectedTab.ToLower ().Contains ("reviewmanagement") && !string.IsNullOrEmpty (reviewId)))
            {
                base.ViewBag.ExternalCommandId = reviewId;
            }
            else if (selectedTab.ToLower ().Contains ("simulation") || selectedTab.ToLower ().Contains ("model")
                || (selectedTab.ToLower ().Contains ("diagram") && !string.IsNullOrEmpty (itemId)))
            {
                // Simulation and model tabs take itemId even when it is empty; diagram reaches
                // here only with a non-empty itemId.
                base.ViewBag.ExternalCommandId = itemId;
                base.ViewBag.RelativeServerPath = relServerPath;
            }
            else if (selectedTab.ToLower ().Contains ("traceability"))
            {
                base.ViewBag.CachedFileGuid = cachedFileGuid;
                // Traceability, smartdocs and baseline all use the decoded server path as the
                // command id.
                base.ViewBag.ExternalCommandId = relServerPath;
                base.ViewBag.RelativeServerPath = relServerPath;
            }
            else if (selectedTab.ToLower ().Contains ("smartdocs") || selectedTab.ToLower ().Contains ("baseline"))
            {
                base.ViewBag.ExternalCommandId = relServerPath;
                base.ViewBag.RelativeServerPath = relServerPath;
            }
            else
            {
                // ExternalCommandId stays unset here, so the check below depends only on the
                // module command type.
                base.ViewBag.RelativeServerPath = string.Empty;
            }

            if (!string.IsNullOrEmpty (ViewBag.ModuleCommandType))
            {
                // The parse ignores case, so "createnewbaseline" succeeds; an unknown name leaves
                // isValid false.
                isValid = Enum.TryParse (ViewBag.ModuleCommandType, true, out moduleType);
            }

            // An unset dynamic ViewBag entry reads as null, which IsNullOrEmpty treats as empty.
            if (!string.IsNullOrEmpty (ViewBag.ExternalCommandId) || isValid)
            {
                ViewBag.ExternalCommand = true;
                ViewBag.ProjectConnectedSuccessfully = true;
            }
            else
            {
                ViewBag.ExternalCommand = false;
                ViewBag.ProjectConnectedSuccessfully = false;
            }

            MRScriptBundle mrScriptBundle = UIUtility.GetMRScriptBundle (selectedTab);
            base.ViewBag.IncludeReviewDialog = mrScriptBundle.IncludeReviewDialog;

            DebugLogger.LogDebug ("BaseController.VSOTorneTo4TFSController-Index() : End");

            return View ();
        }
    }
}
