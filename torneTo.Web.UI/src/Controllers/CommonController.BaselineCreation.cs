/*
 * Handles baseline creation posted from the browser and renders a few shared partial views. The
 * CreateBaseline action reads form fields, validates the label, work item ids and HTML
 * description, builds a Baseline and passes it to a private async helper that posts it as JSON to
 * the configured baseline service. After a successful creation, the action notifies the named
 * baselineable component, and also the root baseline component when that is a different one, and
 * returns the new file item. The helper records any thrown failure in mLastException, which the
 * action reads when the service returned no exception details. DocumentGrid, FileMngtToolBar and
 * SmartEditorDialogPlugin only hand the container id and settings to their views through ViewBag
 * and ViewData.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Web.Mvc;
using torneTo.Web.UI.RequirementToolKit.Models;
using torneTo.Web.UI.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Linq;
using System.Globalization;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Answers with JSON in every case: success, baselineCreated and either a message or, after
        /// creation, the new file item.
        /// </summary>
        [HttpPost]
        public ActionResult CreateBaseline()
        {
            DebugLogger.LogDebug("CommonController.CreateBaseline(): Start");

            string label = Helpers.SecurityHelper.SanitizeInput(Request.Form["label"]);
            string componentName = Request.Form["componentName"];
            string baselineCreationRevisionState = Request.Form["baselineCreationRevisionState"];
            bool addHyperlinkInWorkItem = Convert.ToBoolean(Request.Form["addHyperlinkInWorkItem"]);
            bool baselineWorkItemRevisionChanged = Convert.ToBoolean(Request.Form["baselineWorkItemRevisionChanged"]);
            // Starts true and is cleared below when the client reports a revision change or the
            // parsed state is one of three revision-related states; the value is stored on the
            // Baseline sent to the service.
            bool isDirectLinkStoredInMongo = true;
            CreateBaselineParam param = CommonUtility.Deserialize<CreateBaselineParam>(Request.Form["param"]);

            // Get reference to BaseLineComponent (RepoTree, Review, etc.) based on given name
            var baselineComponent = UIUtility.GetBaselineableComponent(componentName, ControllerContext);

            BaselineCreationRevisionState state = ParseBaselineCreationRevisionState(baselineCreationRevisionState);
            
            if (baselineWorkItemRevisionChanged || state == BaselineCreationRevisionState.WorkItemRevisionChanged ||
                state == BaselineCreationRevisionState.PreviousBaselineMissing || state == BaselineCreationRevisionState.WorkItemIndexUpdated)
            {
                isDirectLinkStoredInMongo = false;
            }
            IBaselineComponent baselineRootComponent = null;
            // The root component is fetched only when the request names a different component, so
            // the root is never notified twice for one creation.
            if (componentName != ComponentName.torneToWebBaseline.ToString())
                baselineRootComponent = UIUtility.GetBaselineableComponent(ComponentName.torneToWebBaseline.ToString(), ControllerContext);

            // Runs before the label is trimmed and checked, so it is also called for requests that
            // are rejected just below.
            baselineComponent.BeforeCreateBaseline(label, "Baselining", param.relServerPath);
            
            // Trimming after sanitizing means a label made only of spaces becomes empty and fails
            // the check that follows.
            label = label.Trim();
            List<int> ids = param.selectedWorkItems;

            // Check if there is something to work upon
            if (String.IsNullOrEmpty(label) || ids == null)
            {
                DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

                return Json(new {
                    success = false,
                    baselineCreated = false,
                    message = "Invalid parameters received"
                });
            }

            // With getByQueryString the work items come from the query string, so an empty id list
            // is accepted only in that mode.
            if (!param.getByQueryString && ids.Count == 0)
            {
                DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

                return Json(new {
                    success = false,
                    baselineCreated = false,
                    message = "Select any work item before creating baseline."
                });
            }

            // A missing description is stored as an empty string and skips the malicious-content
            // check.
            if (param.htmlDescription == null)
            {
                param.htmlDescription = string.Empty;
            }
            else
            {
                // Decoded twice so markup that arrives entity-encoded two levels deep is unwrapped
                // before the check; the validator must see the real tags or patterns hidden as
                // "&amp;lt;script" would pass unnoticed.
                string decodedBaselineHtmlDescription = HttpUtility.HtmlDecode(HttpUtility.HtmlDecode(param.htmlDescription));
                List<string> detectedPatterns;
                bool containsMaliciousContent = HtmlPageSecurityValidator.ContainsMaliciousContent(decodedBaselineHtmlDescription,
                    out detectedPatterns);

                if (containsMaliciousContent)
                {
                    if (detectedPatterns != null && detectedPatterns.Count > 0)
                    {
                        DebugLogger.LogInfo(
                            "Potentially malicious patterns detected in baseline description: " +
                            string.Join(", ", detectedPatterns));
                    }

                    DebugLogger.LogDebug("BaselineController.CreateBaseline(): End");
                    
                    return Json(new
                    {
                        success = false,
                        baselineCreated = false,
                        message =
                            "The baseline description contains potentially unsafe or malicious HTML content and cannot be processed."
                    });
                }

                // The stored text is encoded exactly once whatever the incoming depth:
                // "&amp;lt;b&amp;gt;" decodes twice to "<b>" and is stored as "&lt;b&gt;".
                param.htmlDescription = HttpUtility.HtmlEncode(decodedBaselineHtmlDescription);
            }

            // QueryString arrives URI-escaped and is unescaped here, so "a%20b" is stored as "a
            // b".
            Baseline baseline = (new Baseline
            {
                BaselineLabel = label,
                SelectedWisIds = ids,
                RelServerPath = param.relServerPath,
                GetLatestWorkItems = param.getLatestWorkItems,
                GetByQueryString = param.getByQueryString,
                QueryString = Uri.UnescapeDataString(param.queryString),
                WorkItemInfos = param.workItemInfos,
                BindWithReview = param.bindWithReview,
                ReviewId = param.reviewId,
                ReviewItemUrl = param.reviewItemUrl,
                ReviewTitle = param.reviewTitle,
                IsDrectLinksStoreInMongo = isDirectLinkStoredInMongo,
                BaselineCreationRevisionState = state
            });

            // SourceBaseline stays unset unless the client names a source baseline path.
            if (!string.IsNullOrEmpty(param.sourceBaselineRelServerPath))
            {
                baseline.SourceBaseline = new BaselineInfo
                {
                    RelServerPath = param.sourceBaselineRelServerPath
                };
            }

            // Enum.Parse matches the state by name and is case-sensitive; an unknown name throws
            // ArgumentException.
            baseline.Properties = new BaselineProperties
            {
                Description = param.htmlDescription,
                State = (BaselineStates)Enum.Parse(typeof(BaselineStates), param.baselineState)
            };


            // Get complete URL of VSO or TFS if configured
            string baselineURLHyperLink = string.Empty;
            // Only with the VstsExtension configuration state and a non-empty completeUrlForVSO is
            // a URL passed in; every other path calls GetBaselineUrlHyperLink with all nulls.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.VstsExtension))
            {
                if (string.IsNullOrEmpty(param.completeUrlForVSO))
                    baselineURLHyperLink = GetBaselineUrlHyperLink(null, null, null, null, null);
                else
                    baselineURLHyperLink = GetBaselineUrlHyperLink(param.completeUrlForVSO, null, null, null, null);
            }
            else
            {
                baselineURLHyperLink = GetBaselineUrlHyperLink(null, null, null, null, null);
            }

            // Result blocks the request thread until the helper has finished the service call.
            var task = CreateBaseline(baseline, baselineURLHyperLink, addHyperlinkInWorkItem);
            var result = task.Result;

            // Failure has three reports, in order: the service's exception details, then an
            // exception the helper caught, then a generic message.
            if (!result.Created)
            {
                if (result.ExceptionDetails != null)
                {
                    // A duplicate label answers success true with baselineCreated false, so the
                    // client can tell "already exists" apart from other errors.
                    WAStatusCode statusCode = (WAStatusCode)result.ExceptionDetails.Status;

                    DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

                    return Json(new
                    {
                        success = statusCode == WAStatusCode.BaselineAlreadyExist,
                        baselineCreated = false,
                        message = (statusCode == WAStatusCode.BaselineAlreadyExist ? string.Format("Baseline with label \"{0}\" already exist.", label) : "Some error occured in creating baseline.")
                    });
                }
                else
                {
                    if (mLastException != null)
                    {
                        DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

                        return Json(new
                        {
                            success = false,
                            baselineCreated = false,
                            message = mLastException.Message
                        });
                    }
                    else
                    {
                        DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

                        return Json(new
                        {
                            success = false,
                            baselineCreated = false,
                            message = "Some error occured in creating baseline."
                        });
                    }
                }
            }

            DateTime createDate;

            // The parsed date is only logged; when parsing fails, createDate keeps
            // DateTime.MinValue and the log shows False.
            var isCreatedDateValid = DateTime.TryParse(result.Properties.CreatedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out createDate);

            DebugLogger.LogDebug($"Baseline creation time parsed {isCreatedDateValid.ToString()}: string value: {result.Properties.CreatedDate}");
            DebugLogger.LogDebug($"Baseline creation time parsed: {isCreatedDateValid.ToString()}: {createDate.ToString(CultureInfo.CurrentCulture)}");

            // Builds a leaf tree node for the new baseline whose id and RelServerPath are both the
            // source control path returned by the service.
            ScItem fileItem =
                            new ScFileItem
                            {
                                Name = result.BaselineLabel,
                                id = result.SourceControlFileItem.RelServerPath,
                                FileType = "Baselining",
                                RelServerPath = result.SourceControlFileItem.RelServerPath,
                                imageUrl = "../Content/Icons/baselining.ico",
                                hasChildren = false,
                                text = result.BaselineLabel,
                                IsFolder = false,
                                CreatedBy = result.SourceControlFileItem.CreatedBy,
                                CreatedDate = result.SourceControlFileItem.CreatedDate
                            };

            // fileItem is created as an ScFileItem, so the cast never yields null here.
            baselineComponent.AfterCreateBaseline(fileItem as ScFileItem, "Baselining", result.RelServerPath, param.reviewId);
            if (baselineRootComponent != null)
                baselineRootComponent.AfterCreateBaseline(fileItem as ScFileItem, "Baselining", result.RelServerPath, param.reviewId);

            DebugLogger.LogDebug("BaselineController.CreateBaseline(): End");

            // baselineCreated true together with the file item is what marks a created baseline in
            // this response.
            return Json(new
            {
                success = false,
                baselineCreated = true,
                file = fileItem
            });
        }

        /// <summary>
        /// Returns null for a null baseline; otherwise a Baseline with Created true on success,
        /// with ExceptionDetails on a service error, or an empty one with neither set when an
        /// exception was caught and stored in mLastException.
        /// </summary>
        private async Task<Baseline> CreateBaseline(Baseline baseline, string baselineLink, bool addHyperlinkInWorkItem)
        {
            DebugLogger.LogDebug("CommonController.CreateBaseline(): Start");

            if (baseline == null)
            {
                DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

                return null;
            }

            var createdBaseline = new Baseline();

            try
            {
                // If the ServiceAddress setting is missing or malformed, new Uri throws and the
                // catch blocks below record it.
                string baseAddress = ConfigurationManager.AppSettings["ServiceAddress"];

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // The token, the hyperlink flag and the baseline link travel as request
                    // headers; the link is URL-encoded because it is placed in a header value.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("AddHyperlinkinWorkItem", addHyperlinkInWorkItem.ToString());
                    client.DefaultRequestHeaders.Add("HyperLink", HttpUtility.UrlEncode(baselineLink));

                    // Ten minutes, so long baseline creation on the service is not cut off by
                    // HttpClient's default timeout.
                    client.Timeout = new TimeSpan(0, 10, 0);

                    // Result blocks here, so send failures arrive wrapped in an
                    // AggregateException, which is unwrapped below; tzoffset passes the user's
                    // time zone offset to the service.
                    HttpResponseMessage response = client.PostAsJsonAsync(baseAddress + "/Services/BaselineService.svc/tfsbaselines?tzoffset=" + UserTimeZoneOffset, baseline).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        createdBaseline = await response.Content.ReadAsAsync<Baseline>();
                        // The status is already successful in this branch, so
                        // EnsureSuccessStatusCode does not throw and the caller receives a
                        // Baseline with Created false.
                        if (createdBaseline == null)
                        {
                            createdBaseline = new Baseline();
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            createdBaseline.Created = true;
                        }
                    }
                    else
                    {
                        // When an error response has no readable ExceptionDetails,
                        // EnsureSuccessStatusCode throws HttpRequestException, which the general
                        // catch stores in mLastException.
                        createdBaseline.ExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (createdBaseline.ExceptionDetails == null)
                            response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (AggregateException agEx)
            {
                // Keeps the first inner exception so the action shows the underlying cause rather
                // than the wrapper's message.
                mLastException = agEx.InnerException ?? agEx;

                // Log the error...
                DebugLogger.LogError(agEx.InnerException ?? agEx);
            }
            catch (Exception ex)
            {
                mLastException = ex;

                // Log the error...
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("CommonController.CreateBaseline(): End");

            return createdBaseline;
        }
        /// <summary>
        /// Renders the DocumentGrid partial with no model; the view gets only the container id.
        /// </summary>
        public ActionResult DocumentGrid(string containerId)
        {
            DebugLogger.LogDebug("CommonController.DocumentGrid(): Start");

            ViewBag.ControlId = containerId;
            
            DebugLogger.LogDebug("CommonController.DocumentGrid(): End");

            return PartialView("DocumentGrid", null);
        }
        
        /// <summary>
        /// The custom buttons are model-bound from the posted form and reach the view through
        /// ViewData["CustomButtonsSetting"]; the view is found by the action name.
        /// </summary>
        [HttpPost]
        public ActionResult FileMngtToolBar(string containerId, MenuToolBarButtonCollection customToolBarBtnsCollection)
        {
            DebugLogger.LogDebug("CommonController.FileMngtToolBar(): Start");

            ViewBag.ControlId = containerId;
            ViewData["CustomButtonsSetting"] = customToolBarBtnsCollection; 
            
            DebugLogger.LogDebug("CommonController.FileMngtToolBar(): End");

            return PartialView();
        }

        /// <summary>
        /// Passes the container id, work item type, lowercased configuration state and optional UI
        /// GUID to the editor dialog view.
        /// </summary>
        public ActionResult SmartEditorDialogPlugin(string containerId, string workItemType)
        {
            DebugLogger.LogDebug("CommonController.SmartEditorDialog(): Start");

            ViewBag.ControlId = containerId;
            ViewBag.WorkItemType = workItemType;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            // OriginalDir keeps the lowercased URL up to "/common/smarteditordialog", so a URL
            // ending in /app/Common/SmartEditorDialogPlugin?x=1 keeps only the part up to /app; if
            // that segment is absent, IndexOf gives -1 and Remove throws.
            if (Url.RequestContext.HttpContext.Request.Url != null)
                ViewBag.OriginalDir = Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().Remove(
                        Url.RequestContext.HttpContext.Request.Url.OriginalString.ToLower().IndexOf("/common/smarteditordialog", StringComparison.CurrentCultureIgnoreCase));

            // The UI_GUID header is copied only when the request carries it; otherwise
            // ViewBag.UiGuid stays unset.
            if (Request.Headers.AllKeys.Contains(UI_GUID))
                ViewBag.UiGuid = Request.Headers[UI_GUID]; 
            DebugLogger.LogDebug("CommonController.SmartEditorDialog(): End");

            return PartialView("SmartEditorDialogPlugin");
        }
    }
}
