/*
 * Serves the popup dialogs for package management, test configuration and set-version, and fetches
 * template file content from a remote resource service for the page. The three plugin actions copy
 * their parameters into ViewBag and render a named partial view. GetTemplateContent hands off to
 * GetTemplateFileContent, which posts the template name to the service address in app settings
 * with token headers and returns the response string. Every failure is logged and turned into a
 * null result. When the service sends error details, they are kept in mLastExceptionOccured.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using Newtonsoft.Json;

using System.Configuration;
using System.Net.Http.Headers;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region Private Members
        #endregion

        #region Package Management
        /// <summary>
        /// Each parameter is stored unchanged under a ViewBag key of matching name. Only
        /// TreeGridSerialCode comes from a class constant instead of the caller.
        /// </summary>
        public ActionResult PackageManagementPlugin(string containerId, bool withWindow, string windowTitle,string browsePageWindowTitle,string browsePageWindowLabel,int contentToShow, bool showAreaOrIterationPathDropdown,bool showLinkSubPackageOptions,string otherOptionTabMainLabelText)
        {
            DebugLogger.LogDebug("CommonController.PackageManagementPlugin(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.WithWindow = withWindow;
            ViewBag.WindowTitle = windowTitle;
            ViewBag.ContentToShow = contentToShow;
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            ViewBag.BrowsePageWindowTitle = browsePageWindowTitle;
            ViewBag.BrowsePageWindowLabel = browsePageWindowLabel;
            ViewBag.OtherOptionTabMainLabelText = otherOptionTabMainLabelText;
            ViewBag.ShowAreaOrIterationPathDropdown = showAreaOrIterationPathDropdown;
            ViewBag.ShowLinkSubPackageOptions = showLinkSubPackageOptions;
            DebugLogger.LogDebug("CommonController.PackageManagementPlugin(): End");
            return PartialView("PackageManagementDialog");
        }
        public ActionResult TestConfigurationPlugin(string containerId, bool withWindow, string windowTitle, string browsePageWindowTitle, string browsePageWindowLabel, int contentToShow, bool showAreaOrIterationPathDropdown, bool showLinkSubPackageOptions, string otherOptionTabMainLabelText)
        {
            // This action fills the same ViewBag keys as PackageManagementPlugin but renders
            // TestConfigurationDialog. Its log entries use the PackageManagementPlugin label.
            DebugLogger.LogDebug("CommonController.PackageManagementPlugin(): Start");
            ViewBag.ControlId = containerId;
            ViewBag.WithWindow = withWindow;
            ViewBag.WindowTitle = windowTitle;
            ViewBag.ContentToShow = contentToShow;
            ViewBag.TreeGridSerialCode = CONST_TREEGRID_SERIAL_CODE;
            ViewBag.BrowsePageWindowTitle = browsePageWindowTitle;
            ViewBag.BrowsePageWindowLabel = browsePageWindowLabel;
            ViewBag.OtherOptionTabMainLabelText = otherOptionTabMainLabelText;
            ViewBag.ShowAreaOrIterationPathDropdown = showAreaOrIterationPathDropdown;
            ViewBag.ShowLinkSubPackageOptions = showLinkSubPackageOptions;
            DebugLogger.LogDebug("CommonController.PackageManagementPlugin(): End");
            return PartialView("TestConfigurationDialog");
        }
        public ActionResult PackageManagementSetVersionPlugin(string containerId, string windowTitle)
        {
            DebugLogger.LogDebug("CommonController.PackageManagementSetVersionPlugin(): Start");
            // Only the container id and title are passed on. The title goes under
            // SetVersionWindowTitle, not WindowTitle.
            ViewBag.ControlId = containerId;
            ViewBag.SetVersionWindowTitle = windowTitle;
            DebugLogger.LogDebug("CommonController.PackageManagementSetVersionPlugin(): End");
            return PartialView("PackageManagementSetVersionDialog");
        }
        #endregion

        #region LLBuild
        /// <summary>
        /// This method will return template file content that will get bind with the JsonResult
        /// </summary>
        /// <param name="templateName">Name of the template file</param>
        /// <param name="fileType">Type of the template file</param>
        /// <param name="areaPath">Vsts Project Area path if available</param>
        /// <param name="templateGuid">Guid identifying the template</param>
        /// <returns>Json result with template content</returns>
        public JsonResult GetTemplateContent(string templateName, FileType fileType, string areaPath, string templateGuid)
        {
            DebugLogger.LogStart("CommonController", "GetTemplateContent()");
            // A failed lookup comes back as null and is passed to Json unchanged. Because no
            // JsonRequestBehavior.AllowGet is given, MVC refuses to return this result to a GET
            // request, so callers must POST.
            string templateContent = GetTemplateFileContent(templateName, fileType, areaPath, templateGuid);
            DebugLogger.LogEnd("CommonController", "GetTemplateContent()");
            return Json(templateContent);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// This method is used to get the template file from storage
        /// </summary>
        /// <param name="templateName">file name</param>
        /// <param name="fileType">file type</param>
        /// <param name="areaPath">File area path </param>
        /// <param name="templateGuid">Guid identifying the template</param>
        private string GetTemplateFileContent(string templateName, FileType fileType, string areaPath = null, string templateGuid = null)
        {
            DebugLogger.LogStart("CommonController", "GetTemplateFileContent()");
            string responseResult = null;
            try
            {
                // This address is used both as BaseAddress and as the prefix of the absolute
                // request URI below, so the base address does not change where the request goes.
                string serviceUrl = ConfigurationManager.AppSettings["ServiceAddress"];

                OAuthAccessTokenInfo oAuthTokenInfo = OAuthAccessTokenInfo;
                string oAuthTokenKey = string.Empty;

                // Without a usable OAuth token the header is still sent, carrying an empty string.
                if (oAuthTokenInfo != null && !(string.IsNullOrEmpty(oAuthTokenInfo.OAuthTokenKey)))
                {
                    oAuthTokenKey = oAuthTokenInfo.OAuthTokenKey;
                }

                using (HttpClient client = new HttpClient())
                {
                    // The server URI is derived from the base controller's TFS server URL and
                    // collection name and sent in the SetServerUri header.
                    string serverCompatibleUrl = VstsHandler.GetServerCompatibleUrl(TfsServerURL, ProjectCollectionName);
                    client.BaseAddress = new Uri(serviceUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.DefaultRequestHeaders.Add("oauthtoken", oAuthTokenKey);
                    client.DefaultRequestHeaders.Add("SetServerUri", serverCompatibleUrl);
                    // The call below blocks on .Result, so the request thread may wait up to ten
                    // minutes for the service.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    // templateName travels as the JSON body, while fileType, areaPath and
                    // templateGuid go in the query string. A null areaPath or templateGuid gives
                    // an empty value, for example fileType=Xml&areaPath=&templateGuid= when
                    // fileType is the enum member Xml.
                    HttpResponseMessage response = client.PostAsJsonAsync<string>(serviceUrl + "/Services/ResourceService.svc/resources/getTemplateFileContent?fileType=" +
                        fileType.ToString() + "&areaPath=" + areaPath + "&templateGuid=" + templateGuid, templateName).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        responseResult = response.Content.ReadAsAsync<string>().Result;
                        if (responseResult == null)
                        {
                            response.EnsureSuccessStatusCode(); //throws exception
                        }
                    }
                    else
                    {
                        // On an error status the body is read as ExceptionDetails and kept in the
                        // shared field. If it deserializes to null, EnsureSuccessStatusCode throws
                        // HttpRequestException, which the general catch logs, and the result stays
                        // null.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode(); //throws exception
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException oEx)
            {
                // Blocking with .Result wraps failures in AggregateException, so the inner
                // exception is logged to show the real cause. An HttpClient timeout, for instance,
                // appears here as a TaskCanceledException.
                DebugLogger.LogError(oEx.InnerException ?? oEx);
            }
            catch (Exception oEx)
            {
                DebugLogger.LogError(oEx);
            }
            DebugLogger.LogEnd("CommonController", "GetTemplateFileContent()");
            // Null means a non-success status, an exception, or a service that returned no string.
            return responseResult;
        }
        #endregion
    }
}
