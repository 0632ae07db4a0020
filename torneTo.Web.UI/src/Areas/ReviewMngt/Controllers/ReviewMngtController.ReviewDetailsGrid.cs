/*
 * Builds the partial view for the review details grid, giving it the Smart Word template names for
 * review management and a set of ViewBag flags that decide which actions it offers. Every flag
 * starts true. When IsFeaturesAllowedForStakeholder returns true, all flags are reset to false,
 * and some are turned back on only if their exact feature identifier appears in the stakeholder's
 * allowed operations. Those operations come from three sources: the review tab, the impact
 * analyzer and smart report. All ViewData and ViewBag values are set before PartialView is
 * returned.
 */
using System;
using System.Web;
using System.Linq;
using System.Web.UI;
using Newtonsoft.Json;
using HtmlAgilityPack;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Web.Mvc;

using log4net;
using Microsoft.ApplicationInsights;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.File;
using Microsoft.WindowsAzure.Storage.Table;
using Syncfusion.XlsIO;
using Syncfusion.HtmlConverter;
using System.Xml.XPath;
using System.ServiceModel;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, IBaselineComponent, IVersionable
    {
        public ActionResult OpenReviewDetailsGrid()
        {
            DebugLogger.LogDebug("ReviewMngtController.OpenReviewDetailsGrid(): Start");

            // An empty list is stored as null in ViewData, so a null value there means no
            // templates are available.
            var availableReportNames = GetSmartWordTemplateNames("ReviewManagement");
            if (availableReportNames.Count > 0)
                ViewData["SmartWordTemplates"] = availableReportNames;
            else
                ViewData["SmartWordTemplates"] = null;

            // These defaults are the final values for any user who is not in the stakeholder case.
            ViewBag.OpenWorkItem = true;
            ViewBag.AnalyzeWorkItem = true;
            ViewBag.GeneratesSmartWordReport = true;
            ViewBag.SmartReport = true;
            ViewBag.CreateReview = true;
            ViewBag.CreateBaseline = true;
            ViewBag.OpenAuditReport = true;
            ViewBag.SmartDocsCompareVersion = true;
            ViewBag.OpenInSmartDocs = true;
            ViewBag.ResendReminder = true;
            ViewBag.CloseReview = true;
            ViewBag.CancelReview = true;
            ViewBag.UpdateReview = true;

            // Stakeholder path: deny everything first, then grant flags one by one by exact string
            // match. ResendReminder, CloseReview, CancelReview, UpdateReview, CreateBaseline and
            // SmartDocsCompareVersion have no grant check, so they stay false here.
            if (IsFeaturesAllowedForStakeholder())
            {
                ViewBag.OpenWorkItem = false;
                ViewBag.AnalyzeWorkItem = false;
                ViewBag.GeneratesSmartWordReport = false;
                ViewBag.SmartReport = false;
                ViewBag.CreateReview = false;
                ViewBag.CreateBaseline = false;
                ViewBag.OpenAuditReport = false;
                ViewBag.SmartDocsCompareVersion = false;
                ViewBag.OpenInSmartDocs = false;
                ViewBag.ResendReminder = false;
                ViewBag.CloseReview = false;
                ViewBag.CancelReview = false;
                ViewBag.UpdateReview = false;

                // If either the result or its AllowedFeatures is null, the review flags stay
                // false. For example, if AllowedFeatures holds only the OpenWorkItem identifier,
                // only ViewBag.OpenWorkItem becomes true.
                var allowedFeatures = GetStakeHolderOperations(GetTabIdentificationString(CONST_REVIEWMNGT_TAB_STRING));
                if (allowedFeatures != null && allowedFeatures.AllowedFeatures != null)
                {
                    if (allowedFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.OpenWorkItem")))
                        ViewBag.OpenWorkItem = true;
                    if (allowedFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.GeneratesSmartWordReport")))
                        ViewBag.GeneratesSmartWordReport = true;
                    if (allowedFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.CreateReviewFromReview")))
                        ViewBag.CreateReview = true;
                    if (allowedFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.ReviewAuditReport")))
                        ViewBag.OpenAuditReport = true;
                    if (allowedFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ReviewManagement.OpenInSmartDocs")))
                        ViewBag.OpenInSmartDocs = true;
                }

                // AnalyzeWorkItem depends on the impact analyzer's operations, not on the review
                // tab's, so granting it there has no effect.
                var allowedIAFeatures = GetStakeHolderOperations("torneTo.Web.ImpactAnalyzer");
                if (allowedIAFeatures != null && allowedIAFeatures.AllowedFeatures != null)
                {
                    if (allowedIAFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem")))
                        ViewBag.AnalyzeWorkItem = true;
                }

                // SmartReport is likewise granted only from the smart report operations.
                // GeneratesSmartWordReport is a separate flag that comes from the review tab.
                var allowedSmartReportFeatures = GetStakeHolderOperations("torneTo.Web.SmartReport");
                if (allowedSmartReportFeatures != null && allowedSmartReportFeatures.AllowedFeatures != null)
                {
                    if (allowedSmartReportFeatures.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartReport.OpenSmartReport")))
                        ViewBag.SmartReport = true;
                }
            }

            DebugLogger.LogDebug("ReviewMngtController.OpenReviewDetailsGrid(): End");
            return PartialView();
        }
    }
}
