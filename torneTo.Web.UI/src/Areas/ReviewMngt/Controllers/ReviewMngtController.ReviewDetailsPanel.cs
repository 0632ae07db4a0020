/*
 * Builds the review details partial view by putting the response custom states and four display
 * flags into the ViewBag. The flags start enabled. When the stakeholder check passes, they are
 * cleared and then turned back on one by one from the allowed feature names for the review
 * management tab. The properties tab action returns its partial view without setting any ViewBag
 * data.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Microsoft.IdentityModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    /// <summary>
    /// Controller for the review management
    /// </summary>
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        /// <summary>
        /// The view reads ResponseActionsInfo, IsShowReviewResponseActions and the four boolean
        /// flags from the ViewBag.
        /// </summary>
        public ActionResult OpenReviewDetailsPanel()
        {
            DebugLogger.LogDebug("ReviewMngtController.OpenReviewDetailsPanel(): Start");
            // .Result waits synchronously for the admin panel lookup to finish before the view is
            // built.
            List<ConfigField> ResponseCustomStates = GetResponseCustomStateCollectionFromAdminPanel(CONST_RESPONSE_CUSTOM_STATE_KEY).Result;
            ViewBag.ResponseActionsInfo = ResponseCustomStates;
            ViewBag.IsShowReviewResponseActions = IsShowReviewResponseAction;
            ViewBag.DetailPanelToolBar = true;
            ViewBag.DetailPanelComments = true;
            ViewBag.ReviewAction = true;
            ViewBag.ResponseComments = true;
            // When this check returns false, all four flags stay true. When it returns true, the
            // default becomes false, so a null operations object or a null feature list leaves
            // every flag off.
            if (IsFeaturesAllowedForStakeholder())
            {
                //Reset ViewBag before evaluation
                ViewBag.DetailPanelToolBar = false;
                ViewBag.DetailPanelComments = false;
                ViewBag.ReviewAction = false;
                ViewBag.ResponseComments = false;

                StakeHolderFeaturesAndOperations sHOps = GetStakeHolderOperations(GetTabIdentificationString(CONST_REVIEWMNGT_TAB_STRING));

                if (sHOps != null && sHOps.AllowedFeatures != null)
                {
                    // String Equals makes the match exact and case-sensitive, so each flag needs
                    // its full feature name in AllowedFeatures.
                    if (sHOps.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.DetailPanelToolBar")))
                    {
                        ViewBag.DetailPanelToolBar = true;
                    }
                    if (sHOps.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.DetailPanelComments")))
                    {
                        ViewBag.DetailPanelComments = true;
                    }
                    if (sHOps.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.ReviewAction")))
                    {
                        ViewBag.ReviewAction = true;
                    }
                    if (sHOps.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.ResponseComments")))
                    {
                        ViewBag.ResponseComments = true;
                    }
                }
            }

            DebugLogger.LogDebug("ReviewMngtController.OpenReviewDetailsPanel(): End");
            return PartialView();
        }

        /// <summary>
        /// Opens the review properties tab.
        /// </summary>
        /// <returns></returns>
        public ActionResult OpenReviewPropertiesTab()
        {
            // No ViewBag values are set here, unlike the details panel.
            return PartialView();
        }

    }
}
