/*
 * Serves the links panel for a work item. ShowAllLinks renders the panel and sets one view flag
 * per link button. LinkToExistingWorkitem renders its view, and PopulateAllLinksListView returns
 * the Kendo data-source JSON that fills the panel's list. Every button flag starts enabled and is
 * narrowed only for the core license type with stakeholder operations present. In that case each
 * flag is turned back on only by a matching allowed feature.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using Enum = System.Enum;
using Path = System.IO.Path;
using File = System.IO.File;
using System.Security.Policy;
using torneTo.Web.UI.Controllers;
using Newtonsoft.Json.Linq;
using Kendo.Mvc.Extensions;

namespace torneTo.Web.UI.Simulation.Controllers
{
    public partial class FormJSController : BaseController, IFileManagement, ICountableComponent, IJobManagement,
        ISmartReportGenerator
    {
        public ActionResult ShowAllLinks(int workItemId)
        {
            ViewBag.MockUpWorkItemId = workItemId;

            ViewBag.LinkNew = true;
            ViewBag.LinkExisting = true;
            ViewBag.LinkRefresh = true;
            ViewBag.LinkOpen = true;
            ViewBag.LinkDelete = true;
            ViewBag.LinkAnalyzeWorkItem = true;
            // If the license is missing, of another type, or has no stakeholder operations, all
            // six flags stay true. Otherwise all six are reset to false, and the two feature
            // lookups below decide which ones return.
            if (LicenseInformation != null && LicenseInformation.LicenseType == LicenseType.TornetoCore &&
                LicenseInformation.StakeHolderOperations != null)
            {
                //LinkNew Button Access Logic
                ViewBag.LinkNew = false;

                //LinkExisting Button Access Logic
                ViewBag.LinkExisting = false;

                //LinkRefresh Button Access Logic
                ViewBag.LinkRefresh = false;

                //LinkOpen Button Access Logic
                ViewBag.LinkOpen = false;

                //LinkDelete Button Access Logic
                ViewBag.LinkDelete = false;

                //LinkAnalyzeWorkItem Button Access Logic
                ViewBag.LinkAnalyzeWorkItem = false;

                //AllLinkPlugin Access
                StakeHolderFeaturesAndOperations linkStakeHolderFeatures =
                    GetStakeHolderOperations("torneTo.Web.AllLinkPlugin");
                // If this plugin has no feature set, its flags stay false, though the analyze flag
                // can still be enabled by the impact analyzer check below.
                if (linkStakeHolderFeatures != null)
                {
                    foreach (string allowedFeature in linkStakeHolderFeatures.AllowedFeatures)
                    {
                        // Feature names are matched exactly. Names not listed here are ignored,
                        // and a repeated name just sets the same flag to true again.
                        switch (allowedFeature)
                        {
                            case "torneTo.Web.AllLinkPlugin.New":
                                ViewBag.LinkNew = true;
                                break;
                            case "torneTo.Web.AllLinkPlugin.Existing":
                                ViewBag.LinkExisting = true;
                                break;
                            case "torneTo.Web.AllLinkPlugin.Refresh":
                                ViewBag.LinkRefresh = true;
                                break;
                            case "torneTo.Web.AllLinkPlugin.Open":
                                ViewBag.LinkOpen = true;
                                break;
                            case "torneTo.Web.AllLinkPlugin.Delete":
                                ViewBag.LinkDelete = true;
                                break;
                            case "torneTo.Web.AllLinkPlugin.AnalyzeWorkItem":
                                ViewBag.LinkAnalyzeWorkItem = true;
                                break;
                        }
                    }
                }

                //ImpactAnalyzer Access
                StakeHolderFeaturesAndOperations impactAnalyzerStakeHolderFeatures =
                    GetStakeHolderOperations("torneTo.Web.ImpactAnalyzer");
                if (impactAnalyzerStakeHolderFeatures != null)
                {
                    // The analyze button can be granted by either the link plugin's own feature or
                    // this impact analyzer feature. Either one is enough, because neither check
                    // ever sets the flag back to false.
                    if (impactAnalyzerStakeHolderFeatures.AllowedFeatures.Any(x =>
                            x.Equals("torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem")))
                    {
                        ViewBag.LinkAnalyzeWorkItem = true;
                    }
                }
            }

            return PartialView();
        }

        public ActionResult LinkToExistingWorkitem()
        {
            return PartialView();
        }

        public ActionResult PopulateAllLinksListView([DataSourceRequest] DataSourceRequest dataSourceRequest, string workItemId)
        {
            DebugLogger.LogDebug("FormJSController.PopulateAllLinksListView() :: Start");


            LinkedWorkItemCollectionModel lstAllLinks = new LinkedWorkItemCollectionModel();

            // A null or empty id returns an empty result in the same JSON shape, skipping the
            // lookup and the session call.
            if (string.IsNullOrEmpty(workItemId))
            {
                var result = lstAllLinks.ToDataSourceResult(dataSourceRequest);

                JsonResult js = Json(result);
                // Raising the limit keeps a long list of links from failing serialization under
                // the default JSON length cap.
                js.MaxJsonLength = int.MaxValue;

                DebugLogger.LogDebug("FormJSController.PopulateAllLinksListView() :: End");

                return js;
            }
            lstAllLinks = GetLinkedWorkItemForPage(workItemId);
            // This call receives the full list of linked items before ToDataSourceResult applies
            // the request's paging, sorting and filtering.
            CreateSessionForNewMockUp(workItemId, lstAllLinks);

            var results = lstAllLinks.ToDataSourceResult(dataSourceRequest);

            JsonResult js1 = Json(results);
            js1.MaxJsonLength = int.MaxValue;

            DebugLogger.LogDebug("FormJSController.PopulateAllLinksListView() :: End");

            return js1;
        }

    }
}
