/*
 * Backs the impact analyzer screen: it renders the page, supplies the work item types and link
 * details for its pickers, and fetches a work item with its linked items from a backend service.
 * Fetched data has its image paths turned into controller URLs unless a shared repository is
 * configured, its titles sanitized and its colour codes set by work item type. Saved analysis
 * notes go to the Redis cache as JSON under a key built from the project URI and collection name,
 * and the fetch reads the same key back, so both paths must build it the same way. Emails are
 * posted to a service, and failure details pass back through a shared field.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using Kendo.Mvc.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Net;
using System.Threading.Tasks;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {

        /// <summary>
        /// Returns the link details together with the project's work item type names sorted
        /// ascending. When the project info or its type collection is null, the client gets an
        /// empty list instead of null. ToList builds a new list, so the sort leaves the source
        /// collection's order alone.
        /// </summary>
        public JsonResult GetWorkItemTypesAndLinkDetails()
        {
            DebugLogger.LogDebug("CommonController.GetWorkItemTypesAndLinkDetails(): Start");
            List<LinkMappingDetails> Linkdetails = GetLinkDetailsCore();
            List<string> WitypeList = new List<string>();

            if (TfsProjectInfo != null && TfsProjectInfo.WorkItemTypes != null)
            {
                WitypeList = TfsProjectInfo.WorkItemTypes.ToList();

                // Ascending Sorting the List.
                WitypeList.Sort();
            }

            return Json(new { LinkList = Linkdetails, WIList = WitypeList }, JsonRequestBehavior.AllowGet);
        }
		/// <summary>
		/// Calls the project service synchronously for the work item and its links, then fixes up
		/// image URLs, titles and colours. It also attaches any analysis content cached for the
		/// project.
		/// </summary>
		public JsonResult GetImpactAnalyzeData(string workitemId)
        {
            DebugLogger.LogDebug("CommonController.GetImpactAnalyzeData(): Start");
            var allLinkedWorkItems = new AllLinkedWorkItems();
            var impactAnalyzerContent = new ImpactAnalyzerContent();
            var serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            
            // An id of "0" skips the service call and the cache read, and returns the two freshly
            // built, empty objects.
            if (workitemId == "0")
            {
                return Json(new { allLinkedWorkItems, impactAnalyzerContent }, JsonRequestBehavior.AllowGet);
            }
            
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(serviceAddress);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                // A ten-minute timeout, because impact data for large link graphs can be slow to
                // build.
                httpClient.Timeout = new TimeSpan(0, 10, 0);
                // Reading .Result blocks the request thread until the service answers.
                HttpResponseMessage responseMessage = httpClient
                    .GetAsync(serviceAddress +
                              "/Services/ProjectService.svc/GetImpactAnalyzeData?id=" + workitemId).Result;
                // A non-success status throws here, so the action fails instead of returning empty
                // data.
                responseMessage.EnsureSuccessStatusCode();

                if (responseMessage.IsSuccessStatusCode)
                {
                    allLinkedWorkItems = responseMessage.Content.ReadAsAsync<AllLinkedWorkItems>().Result;
                    // The avatar URL points at the Base controller's profile image action, with
                    // the assigned user's account name normalized first.
                    allLinkedWorkItems.userImagePath = Url.Action("GetTfsUserProfileImage", "Base", new
                    {
                        projectGuid = "",
                        userName = UIUtility.GetValidUserAccountName(allLinkedWorkItems.assignedTo),
                        uiGuid = GetCurrentUiGuid(true)
                    });
                    List<string> temp = new List<string>();
                    List<string> temp2 = new List<string>();

                    // With the shared repository enabled, each path is kept unchanged. Otherwise
                    // inline "data:image" URIs are kept, and any other path, such as "a/b.png",
                    // becomes a GetWorkItemImagesFromTfs URL carrying workitemId and that path.
                    foreach (var path in allLinkedWorkItems.imagePath)
                    {
                        if(CommonUtility.HasConfigurationState(ConfigurationStateFields.EnableSharedRepository))
                        {
                            temp.Add(path);
                            continue;
                        }
                        
                        if (path.Contains("data:image"))
                        {
                            temp.Add(path);
                        }
                        else
                        {
                            temp.Add(Url.Action("GetWorkItemImagesFromTfs", "Base", new { projectGuid = "", workitemId = workitemId, imagePath = path }));
                            
                        }
                    }

                    allLinkedWorkItems.imagePath = temp;

                    if (!String.IsNullOrEmpty(allLinkedWorkItems.title))
                    {
                        // Titles come from the service and are rendered by the client, so they are
                        // sanitized before they are returned.
                        allLinkedWorkItems.title = SecurityHelper.SanitizeInput(allLinkedWorkItems.title);
                    }

                    // Null entries in links are skipped. Linked items' image URLs carry the
                    // requested workitemId, not the linked item's own id.
                    foreach (var workItem in allLinkedWorkItems.links)
                    {
                        if (workItem != null)
                        {
                            if (!String.IsNullOrEmpty(workItem.title))
                            {
                                workItem.title = SecurityHelper.SanitizeInput(workItem.title);
                            }

                            foreach (var path in workItem.imagePath)
                            {
                                if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EnableSharedRepository))
                                {
                                    temp2.Add(path);
                                    continue;
                                }

                                if (path.Contains("data:image"))
                                {
                                    temp2.Add(path);
                                }
                                else
                                {
                                    temp2.Add(Url.Action("GetWorkItemImagesFromTfs", "Base",
                                        new
                                        {
                                            projectGuid = "",
                                            workitemId = workitemId,
                                            imagePath = path
                                        }));
                                }
                            }

                            workItem.imagePath = temp2;
                            // A new list is allocated after each assignment so that the next link
                            // does not append into the list already handed to this one.
                            temp2 = new List<string>();
                        }

                    }

                    // Setting colors from dictionary.
                    SetColorCodeForImpactAnalyzer(allLinkedWorkItems);

                    // The key has the form "ImpactAnalyzer-{ProjectUri}-{ProjectCollectionName}"
                    // and contains no work item id. Saved content is therefore shared by every
                    // work item in the project and collection. It must match the key built in
                    // SaveImpactAnalyzeAndDetails.
                    var keyForCaching = string.Format("{0}-{1}-{2}", "ImpactAnalyzer", ProjectUri, ProjectCollectionName);
                    // When nothing is cached, impactAnalyzerContent stays the empty default.
                    if (RedisHelper.LoadFromCache(keyForCaching) != null)
                    {
                        impactAnalyzerContent = JsonConvert.DeserializeObject<ImpactAnalyzerContent>(RedisHelper.LoadFromCache(keyForCaching));
                    }
                }
            }

            DebugLogger.LogDebug("CommonController.GetImpactAnalyzeData(): End");
            return Json(new { allLinkedWorkItems, impactAnalyzerContent }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sets a colour on the root item and on each link. The lookup tries the item's wiType
        /// first, then the "Default Color" entry, then falls back to an empty string. For example,
        /// a "Bug" with no entry of its own gets the default colour when one exists. When
        /// ColorCodeDictionary is null, every colorCode is left unchanged.
        /// </summary>
        public void SetColorCodeForImpactAnalyzer(AllLinkedWorkItems allLinkedWorkItems)
        {
            DebugLogger.LogDebug("CommonController.SetColorCodeForImpactAnalyzer(): Start");
            if (ColorCodeDictionary != null)
            {
                if (ColorCodeDictionary.ContainsKey(allLinkedWorkItems.wiType))
                {
                    allLinkedWorkItems.colorCode = ColorCodeDictionary[allLinkedWorkItems.wiType];
                }
                else if (ColorCodeDictionary.ContainsKey("Default Color"))
                {
                    allLinkedWorkItems.colorCode = ColorCodeDictionary["Default Color"];
                }
                else
                {
                    allLinkedWorkItems.colorCode = string.Empty;
                }
            }
            foreach (LinkedWorkItemInfo workItem in allLinkedWorkItems.links)
            {
                if (ColorCodeDictionary != null)
                {
                    if (ColorCodeDictionary.ContainsKey(workItem.wiType))
                    {
                        workItem.colorCode = ColorCodeDictionary[workItem.wiType];
                    }
                    else if (ColorCodeDictionary.ContainsKey("Default Color"))
                    {
                        workItem.colorCode = ColorCodeDictionary["Default Color"];
                    }
                    else
                    {
                        workItem.colorCode = string.Empty;
                    }
                }
            }

            DebugLogger.LogDebug("CommonController.SetColorCodeForImpactAnalyzer(): End");
        }

        /// <summary>
        /// Records a telemetry event, then fills the ViewBag with server, collection, project, team
        /// and request values for the ImpactAnalyze view.
        /// </summary>
        public ActionResult ViewImpactAnalyze(string workItemId, string tagName = "", string isNewTag = "", string authority = null)
        {
            DebugLogger.LogDebug("CommonController.ViewImpactAnalyze(): Start");

            MvcApplication.AppInsights.TrackEvent("Open Impact Analyzer", new Dictionary<string, string>
            {
                { "Module" , "Impact Analyzer" }
            });

            // Both app settings must exist; a missing key gives null, and ToLower would throw.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            ViewBag.IsSecureSite = WebConfigurationManager.AppSettings["MRIsSecureSite"].ToLower();
            ViewBag.ProductShortName = Resources.Common.ProductShortName;     
            ViewBag.ServerUrl = TfsServerURL;
            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = ProjectName;
            // Null or empty team values become empty strings, so the view always gets a string.
            ViewBag.TeamName = string.IsNullOrEmpty(TeamName) ? string.Empty : TeamName;
            ViewBag.TeamGUID = string.IsNullOrEmpty(TeamGUID) ? string.Empty : TeamGUID;
            ViewBag.WorkItemId = workItemId;
            ViewBag.TagName = tagName;
            ViewBag.IsNewTag = isNewTag;
            ViewBag.IsDefaultTeam = IsDefaultTeam;
            ViewBag.authority = authority;
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            DebugLogger.LogDebug("CommonController.ViewImpactAnalyze(): End");
            return View("ImpactAnalyze");
        }

        /// <summary>
        /// Packs the client's comments, details and totals into one object and stores it as JSON
        /// under the project-wide cache key. This overwrites any content saved earlier for the same
        /// project and collection. It returns the cache helper's boolean result.
        /// </summary>
        public JsonResult SaveImpactAnalyzeAndDetails(List<ImpactAnalyzeData> impactAnalyzeData, string details, int totalEstimation, int totalImpacts)
        {
            DebugLogger.LogDebug("CommonController.SaveImpactAnalyzeAndDetails(): Start");
            var keyForCaching = string.Format("{0}-{1}-{2}", "ImpactAnalyzer", ProjectUri, ProjectCollectionName);
            ImpactAnalyzerContent impactAnalyzerContent = new ImpactAnalyzerContent();
            bool impactAnalyzeUpdateResult;

            impactAnalyzerContent.Comments = impactAnalyzeData;
            impactAnalyzerContent.details = details;
            impactAnalyzerContent.totalEstimation = totalEstimation;
            impactAnalyzerContent.totalImpacts = totalImpacts;

            var finalObjectTobeSaved = JsonConvert.SerializeObject(impactAnalyzerContent);
            impactAnalyzeUpdateResult = RedisHelper.SaveInCache(keyForCaching, JsonConvert.SerializeObject(impactAnalyzerContent), null);

            DebugLogger.LogDebug("CommonController.SaveImpactAnalyzeAndDetails(): End");
            return Json(impactAnalyzeUpdateResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Blocks on ImpactAnalyzerEmailSendTask and reports three values: success, failure, and
        /// the reported error text when the send did not succeed.
        /// </summary>
        public JsonResult ImpactAnalyzerEmailSend(EmailInfo emailInfo)
        {
            DebugLogger.LogDebug("CommonController.ImpactAnalyzerEmailSend(): Start");

            MvcApplication.AppInsights.TrackEvent("Send an Email", new Dictionary<string, string>
            {
                { "Module" , "Impact Analyzer" }
            });

            string emailStatus = string.Empty;
            if (emailInfo.EmailContent == null)
            {
                // A null body becomes empty so that HtmlDecode gets a string. The decode turns
                // client-encoded markup such as "&lt;b&gt;" back into "<b>".
                emailInfo.EmailContent = "";
            }
            emailInfo.EmailContent = WebUtility.HtmlDecode(emailInfo.EmailContent);
            var emailIaSendResult = ImpactAnalyzerEmailSendTask(emailInfo).Result;

            // The task sets mLastExceptionOccured when the service returns error details; it is
            // read only after the task has completed.
            if (mLastExceptionOccured != null)
            {
                emailStatus = ExceptionHelper.ReportException(mLastExceptionOccured);
            }

            DebugLogger.LogDebug("CommonController.ImpactAnalyzerEmailSend(): End");
            // This Json call omits JsonRequestBehavior.AllowGet, so MVC rejects GET requests to
            // this action and it has to be posted.
            return Json(new { emailSendSucess = (emailIaSendResult == WAStatusCode.Success), 
                              failedToSend = (emailIaSendResult == WAStatusCode.Failure),
                              emailSendFailStatus = (emailIaSendResult == WAStatusCode.Success)? "" : emailStatus
            });
        }
        /// <summary>
        /// Renders the topic selector partial, passing the id of the container it is placed into.
        /// </summary>
        public ActionResult ViewAddTopicSelectorPlugin(string containerId)
        {
            ViewBag.ControlId = containerId;
            return PartialView("TopicSelectorPlugin");
        }
        /// <summary>
        /// Starts from Failure and changes the result only when the service answers successfully.
        /// The sender is always overwritten with the logged-in user's address, whatever the client
        /// sent. Every exception is logged and swallowed, so callers always receive a status code.
        /// </summary>
        public async Task<WAStatusCode> ImpactAnalyzerEmailSendTask(EmailInfo emailInfo)
        {
            DebugLogger.LogDebug("CommonController.ImpactAnalyzerEmailSendTask(): Start");
            WAStatusCode emailIaSendResult = WAStatusCode.Failure;
            try
            {
                emailInfo.EmailSender = LoginUserInfo.EmailAddress;
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(serviceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = httpClient.PostAsJsonAsync(serviceAddress + "/Services/CommonService.svc/common/SendEmail", emailInfo).Result;
                    
                    if (response.IsSuccessStatusCode)
                    {
                        // ConfigureAwait(false) keeps the continuation off the request context.
                        // This matters because the caller blocks on .Result, and resuming on that
                        // context could deadlock.
                        emailIaSendResult = await response.Content.ReadAsAsync<WAStatusCode>().ConfigureAwait(false);
                    }
                    else
                    {
                        try
                        {
                            // On an error status, the service's error details are read into the
                            // shared field so that ImpactAnalyzerEmailSend can report them.
                            mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>().ConfigureAwait(false);
                        }
                        catch (Exception exp)
                        {
                            DebugLogger.LogError(exp);
                        }

                        // When no details could be read, EnsureSuccessStatusCode throws. The outer
                        // catch logs that exception, and the result stays Failure.
                        if (mLastExceptionOccured == null)
                        {
                            // This is last fail safe measure (In case some exception occured in API).
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException exp)
            {
                // Blocking .Result calls wrap failures in an AggregateException, so the inner
                // exception is logged when there is one.
                DebugLogger.LogError(exp.InnerException ?? exp);
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp);
            }

            DebugLogger.LogDebug("CommonController.ImpactAnalyzerEmailSendTask(): End");
            return emailIaSendResult;
        }
    }
}
