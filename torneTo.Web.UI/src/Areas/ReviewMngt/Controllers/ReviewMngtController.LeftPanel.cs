/*
 * Renders the review-management left panel and returns a JSON tree of the current user's reviews
 * for dropdown widgets. ReviewMngtLeftPanel sets ViewBag flags for the toolbar buttons and, for
 * stakeholders, narrows them to the features their tab permissions list. It also derives a Copilot
 * flag from the license and the collection's general settings. GetAllReviewsForJqxDropDownWidget
 * puts a root "Review" folder over the requested and assigned reviews, either as a flat
 * parentid-linked list for Kendo or as nested children for EjTreeGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Controllers;
using System.Net.Http;
using torneTo.Web.UI.Models.JQX_QueryDropDown;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
        public ActionResult ReviewMngtLeftPanel()
        {
            DebugLogger.LogDebug("ReviewMngtController.ReviewMngtLeftPanel() :: Start");

            SelectedTab = CONST_REVIEWMNGT_TAB_STRING;

            // All four buttons start visible; the stakeholder branch below clears them and turns
            // back on only those whose exact feature identifier is in the allowed list.
            ViewBag.New = true;
            ViewBag.Refresh = true;
            ViewBag.UpdateLegacyReviews = true;
            ViewBag.ShowAcrosReviews = true;

            // Show Across Reviews button is enabled only when connected to a non-default team
            ViewBag.ShowAcrosReviewsBtnState = TfsProjectInfo != null && !TfsProjectInfo.ConnectedTeamIsDefault;

            // STAKEHOLDER
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.New = false;
                ViewBag.Refresh = false;
                ViewBag.UpdateLegacyReviews = false;
                // Open is assigned only in this branch, and no feature check below sets it back to
                // true.
                ViewBag.Open = false;

                // Exclude Show Across Reviews button, if not allowed    
                ViewBag.ShowAcrosReviews = false;

                // If the operations object or its AllowedFeatures list is null, New, Refresh,
                // UpdateLegacyReviews and ShowAcrosReviews all stay false.
                StakeHolderFeaturesAndOperations stakeholderFeatures = GetStakeHolderOperations(GetTabIdentificationString(CONST_REVIEWMNGT_TAB_STRING));
                if (stakeholderFeatures != null
                    && stakeholderFeatures.AllowedFeatures != null)
                {
                    // Equals is an exact, case-sensitive match, so a differently cased identifier
                    // does not grant the button.
                    if (stakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.New")))
                    {
                        ViewBag.New = true;
                    }

                    if (stakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.Refresh")))
                    {
                        ViewBag.Refresh = true;
                    }

                    if (stakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.UpdateLegacyReviews")))
                    {
                        ViewBag.UpdateLegacyReviews = true;
                    }

                    if (stakeholderFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.ShowAcrossReview")))
                    {
                        ViewBag.ShowAcrosReviews = true;
                    }
                }
            }

            // Both start false, so a missing license feature, missing settings or a missing config
            // field leaves the Copilot flag false.
            bool ccp4lApproved = false;
            bool isCopilotApprovedByAdmin = false;

            // Copilot approved check
            if (LicenseInformation?.AllowedFeatures != null)
            {
                // The collection settings are fetched only when the license lists the Copilot lite
                // feature, which skips the service call for unlicensed collections.
                ccp4lApproved = LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.Copilot4DevOpsLite"));
            }

            // Admin permissions check
            if (ccp4lApproved)
            {
                var settings = GetCollectionSettingsFromService(ProjectCollectionName, ProjectCollectionId);
                if (settings != null && settings.UserSettings != null && settings.UserSettings.GeneralSettings != null)
                {
                    // The as-cast yields null if GeneralSettings holds another type, and the flag
                    // then stays false.
                    GeneralSettings generalSettings = settings.UserSettings.GeneralSettings as GeneralSettings;
                    if (generalSettings != null)
                    {
                        // Find returns the first field whose name compares equal under the current
                        // culture; the comparison is case-sensitive.
                        ConfigField adminPermissionsConfigField = generalSettings.PermissionsSettings?.ConfigField?.Find(cf => String.Compare(cf.Name, "ApplyCopilotPermissions", StringComparison.CurrentCulture) == 0);
                        // bool.TryParse accepts "true" or "False" in any casing. A value such as
                        // "yes" fails to parse and leaves the flag false.
                        if (adminPermissionsConfigField != null && bool.TryParse(adminPermissionsConfigField.Value, out bool adminPermissions))
                        {
                            isCopilotApprovedByAdmin = adminPermissions;
                        }
                    }
                }
            }

            ViewBag.IsCopilotApprovedByAdmin = isCopilotApprovedByAdmin;

            DebugLogger.LogDebug("ReviewMngtController.ReviewMngtLeftPanel() :: End");

            return View();
        }

        /// <summary>
        /// Returns a JSON tree of reviews for a dropdown. Output is built only when id is null or
        /// empty and withSubFolders is false. Any other input, a treeType other than Kendo or
        /// EjTreeGrid, or an exception before serialization makes it return null.
        /// </summary>
        public ActionResult GetAllReviewsForJqxDropDownWidget(String id, bool withSubFolders = true, ComboTreeTypes treeType = ComboTreeTypes.Kendo)
        {
            DebugLogger.LogDebug("ReviewMngtController.GetAllReviewsForJqxDropDownWidget() : START");
            JsonResult jsonResult = null;
            List<JQXTreeItemInfoForScItems> jqxTreeNodes = new List<JQXTreeItemInfoForScItems>();

            try
            {
                // With id "abc", or with withSubFolders left at its default of true, neither
                // branch runs and jsonResult stays null.
                if (String.IsNullOrEmpty(id) && !withSubFolders)
                {
                    if (treeType == ComboTreeTypes.Kendo)
                    {
                        var myReviews = GetMyReviewsForJqxDropDownWidget();
                        var assignedToReviews = GetAssignedToReviewsForJqxDropDownWidget();

                        // The Kendo shape is flat: the root node goes first, and the two helper
                        // lists are appended unchanged after it.
                        var folder = new JQXTreeItemInfoForScItems()
                        {
                            id = "/" + ComponentName.torneToWebReviewManagement.ToString(),
                            text = "Review",
                            parentid = null,
                            value = "IsFolder",
                            componentname = ComponentName.torneToWebReviewManagement.ToString()
                        };

                        jqxTreeNodes.Add(folder);
                        jqxTreeNodes.AddRange(myReviews);
                        jqxTreeNodes.AddRange(assignedToReviews);

                        jsonResult = Json(jqxTreeNodes, JsonRequestBehavior.AllowGet);
                        // Raising MaxJsonLength to int.MaxValue lifts the JavaScriptSerializer
                        // length limit so a long review list does not fail to serialize.
                        jsonResult.MaxJsonLength = int.MaxValue;
                    }

                    if (treeType == ComboTreeTypes.EjTreeGrid)
                    {
                        // Result blocks until each collection task completes; a failure surfaces
                        // as an AggregateException, and the catch block logs its inner exception.
                        var myRequestedReviewsCollection = GetMyRequestReviewCollection(false).Result;
                        var assignedToMeReviewsCollection = GetAssignedToMeReviewCollection(false).Result;

                        // The two sub-folders are added in a fixed order so that children[0] is
                        // My_Reviews and children[1] is AssignedTo_Reviews, as the AddRange calls
                        // below rely on.
                        List<JQXTreeItemInfoForScItems> children = new List<JQXTreeItemInfoForScItems>();

                        children.Add(new JQXTreeItemInfoForScItems()
                        {
                            id = "/My_Reviews",
                            text = CONST_MY_REQUESTED_REVIEWS_TEXT,
                            parentid = "/" + ComponentName.torneToWebReviewManagement.ToString(),
                            value = "Folder",
                            componentname = ComponentName.torneToWebReviewManagement.ToString(),
                            hasChildren = true,
                            children = new List<JQXTreeItemInfoForScItems>()
                        });

                        children.Add(new JQXTreeItemInfoForScItems()
                        {
                            id = "/AssignedTo_Reviews",
                            text = CONST_ASSIGNED_TO_REVIEWS_TEXT,
                            parentid = "/" + ComponentName.torneToWebReviewManagement.ToString(),
                            value = "Folder",
                            componentname = ComponentName.torneToWebReviewManagement.ToString(),
                            hasChildren = true,
                            children = new List<JQXTreeItemInfoForScItems>()
                        });

                        // The EjTreeGrid root uses value "Folder" and nests its sub-folders
                        // through children, whereas the Kendo root uses "IsFolder" with no
                        // children.
                        var folder = new JQXTreeItemInfoForScItems()
                        {

                            id = "/" + ComponentName.torneToWebReviewManagement.ToString(),
                            text = "Review",
                            parentid = null,
                            value = "Folder",
                            componentname = ComponentName.torneToWebReviewManagement.ToString(),
                            hasChildren = true,
                            children = children
                        };

                        // Each sub-folder's id is passed with its collection so the helper can
                        // build that folder's child items.
                        children[0].children.AddRange(GetEjTreeGridViewItemInfoList(children[0].id, myRequestedReviewsCollection));
                        children[1].children.AddRange(GetEjTreeGridViewItemInfoList(children[1].id, assignedToMeReviewsCollection));

                        jqxTreeNodes.Add(folder);

                        jsonResult = Json(jqxTreeNodes, JsonRequestBehavior.AllowGet);
                        jsonResult.MaxJsonLength = int.MaxValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging the inner exception when present records the underlying cause of a
                // wrapped failure such as one thrown by Result.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }

            DebugLogger.LogDebug("ReviewMngtController.GetAllReviewsForJqxDropDownWidget() : END");
            // A null return reaches MVC, which substitutes an empty result, so the client gets an
            // empty response rather than JSON.
            return jsonResult;
        }
    }
}
