/*
 * Renders the review-properties partial view and sets ViewBag flags that decide which review
 * actions and sections it offers. Every flag starts true. When the current user is treated as a
 * stakeholder, the flags are cleared, and only features named in that stakeholder's allowed list
 * for the review-management tab are switched back on. The date pattern is also handed to the view.
 */
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        public ActionResult ReviewPropertiesDetails()
        {
            DebugLogger.LogDebug("ReviewMngtController.ReviewPropertiesDetails(): Start");
            // These full-access defaults stay in effect whenever the stakeholder check below
            // returns false.
            ViewBag.ResendReminder = true;            
            ViewBag.CloseReview = true;
            ViewBag.Details = true;
            ViewBag.Rules = true;
            ViewBag.Purpose = true;
            ViewBag.Approver = true;
            ViewBag.Reviewer = true;            
            ViewBag.CancelReview = true;
            ViewBag.UpdateReview = true;
            ViewBag.DateFormat = GetDatePattern();
            if (IsFeaturesAllowedForStakeholder())
            {
                // Stakeholders are denied by default, so a flag stays false unless its feature
                // name appears in the allowed list.
                ViewBag.ResendReminder = false;
                ViewBag.CloseReview = false;
                ViewBag.Details = false;
                ViewBag.Rules = false;
                ViewBag.Purpose = false;
                ViewBag.Approver = false;
                ViewBag.Reviewer = false;              
                ViewBag.CancelReview = false;
                ViewBag.UpdateReview = false;

                // Allowed operations are looked up by the identification string of the
                // review-management tab.
                StakeHolderFeaturesAndOperations stakeHolderDetail = GetStakeHolderOperations(GetTabIdentificationString(CONST_REVIEWMNGT_TAB_STRING));
                // If no detail or no feature list comes back, every flag cleared above stays
                // false.
                if (null != stakeHolderDetail && null != stakeHolderDetail.AllowedFeatures)
                {
                    // Each check is independent and compares with Equals against the full feature
                    // name. For example, a list holding only the CloseReview name turns on just
                    // ViewBag.CloseReview.
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.ResendReminder")))
                    {
                        ViewBag.ResendReminder = true;
                    }
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.CloseReview")))
                    {
                        ViewBag.CloseReview = true;
                    }
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.Details")))
                    {
                        ViewBag.Details = true;
                    }
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.Rules")))
                    {
                        ViewBag.Rules = true;
                    }
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.Purpose")))
                    {
                        ViewBag.Purpose = true;
                    }
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.Approver")))
                    {
                        ViewBag.Approver = true;
                    }
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.Reviewer")))
                    {
                        ViewBag.Reviewer = true;
                    }                    
                    if (stakeHolderDetail.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.CancelReview")))
                    {
                        ViewBag.CancelReview = true;
                    }
                }
            }

            DebugLogger.LogDebug("ReviewMngtController.ReviewPropertiesDetails(): End");
            // No model is passed, so everything set here reaches the view through ViewBag.
            return PartialView();
        }
    }
}
