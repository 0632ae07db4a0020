/*
 * Renders the diagram editor's partial views and rolls resource files back to an earlier version
 * through a remote service. Both view actions copy their arguments, the project collection and a
 * settings value into ViewBag, and they make sure the request carries a UI GUID header. The
 * rollback helper posts serialized file data over HTTP with a token header and the user's time
 * zone offset. It turns either the JSON reply or the service's error details into a
 * RollbackVersionResult.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using System.Text;
using torneTo.Web.UI.Controllers;
using System.Xml.Serialization;
using System.Net.Http;
using Microsoft.Owin.Security;
using System.Security.Claims;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using Syncfusion.HtmlConverter;
using Syncfusion.XlsIO;
using System.IO;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        #region Public Methods
        /// <summary>
        /// Dialog form of the diagram view; every argument except containerId is optional, so a
        /// new, empty diagram can be opened without a work item or file.
        /// </summary>
        public ActionResult DiagramDialogPlugin(string containerId, string workItemId = "", bool existing = false, string fileName = "", String relServerPath = "")
        {
            ViewBag.ContainerId = containerId;
            ViewBag.WorkItemId = workItemId;
            ViewBag.ExistingFile = existing;
            ViewBag.FileName = fileName;
            ViewBag.TfsCollectionId = ProjectCollectionId;
            ViewBag.CollectionName = ProjectCollectionName;
            // The configured state field list is lower-cased before it reaches the view.
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            if (!String.IsNullOrEmpty(relServerPath))
            {
                // Backslashes become forward slashes, e.g. "docs\a\b.vsd" gives "docs/a/b.vsd"; a
                // null or empty path leaves RelServerPath unset.
                ViewBag.RelServerPath = relServerPath.Replace(@"\", "/");
            }
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            // The header is added only when absent, so the request never gets a second value under
            // the UI_GUID key.
            if (!Request.Headers.AllKeys.Contains(CommonController.UI_GUID))
            {
                Request.Headers.Add(CommonController.UI_GUID, ViewBag.UiGuid);
            }
            return PartialView();
        }

        /// <summary>
        /// This action method displays Diagram Plugin.
        /// </summary>
        /// <param name="containerId">Containter id where the tile needs to be rendered.</param>
        /// <param name="workItemId">Work item id against the diagram control.</param>
        /// <param name="existing">Indicates whether the diagram file already exists.</param>
        /// <param name="fileName">File name of the diagram.</param>
        /// <param name="relServerPath">Relative server path of the diagram.</param>
        /// <returns>Diagram view.</returns>
        public ActionResult DiagramPlugin(string containerId, string workItemId, bool existing,
            string fileName, String relServerPath)
        {
            // Fills the same ViewBag values as DiagramDialogPlugin, but every argument is required
            // here.
            ViewBag.ContainerId = containerId;
            ViewBag.WorkItemId = workItemId;
            ViewBag.ExistingFile = existing;
            ViewBag.FileName = fileName;
            ViewBag.ConfigurationState = WebConfigurationManager.AppSettings["ConfigurationStateFields"].ToLower();
            if (!String.IsNullOrEmpty(relServerPath))
            {
                ViewBag.RelServerPath = relServerPath.Replace(@"\", "/");
            }
            ViewBag.UiGuid = GetCurrentUiGuid(true);
            if (!Request.Headers.AllKeys.Contains(CommonController.UI_GUID))
            {
                Request.Headers.Add(CommonController.UI_GUID, ViewBag.UiGuid);
            }
            ViewBag.TfsCollectionId = ProjectCollectionId;
            ViewBag.CollectionName = ProjectCollectionName;
            return PartialView();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// This method rolls back the resource to a previous version.
        /// </summary>
        /// <param name="copyFileData">File data of the version to roll back to.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>Resource version result.</returns>
        private RollbackVersionResult RollbackVersionCore(string copyFileData, FileType fileType)
        {
            // Creates a default result up front, so any failure path below still returns an object
            // to the caller.
            DebugLogger.LogStart("CommonController", "CopyVersionCore");
            RollbackVersionResult returnCopyVersionResult = new RollbackVersionResult();

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(mServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Allows the rollback call up to ten minutes (0 h, 10 min, 0 s) before timing
                    // out.
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    // The file data string is serialized again, so the body is sent as a JSON
                    // string value.
                    HttpContent content = new StringContent(CommonUtility.Serialize(copyFileData), System.Text.Encoding.UTF8);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The file type goes into the query as its enum name, along with the user's
                    // time zone offset.
                    string apiUri = mServiceAddress + "/Services/ResourceService.svc/resources/rollback/version?filetype=" + fileType + "&tzoffset=" + UserTimeZoneOffset;
                    // Blocking on .Result wraps failures in an AggregateException, which the first
                    // catch unwraps for logging.
                    HttpResponseMessage response = httpClient.PostAsync(apiUri, content).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string result = response.Content.ReadAsStringAsync().Result;
                        // An empty success body leaves the default result unchanged.
                        if (!String.IsNullOrEmpty(result))
                        {
                            returnCopyVersionResult = CommonUtility.Deserialize<RollbackVersionResult>(result);
                        }
                    }
                    else
                    {
                        // A failed reply is read as ExceptionDetails, which is kept in a field
                        // that other methods of the class can also use.
                        mLastExceptionOccured = response.Content.ReadAsAsync<torneTo.Web.Common.ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            // With no readable error details, this throws an HttpRequestException
                            // that the general catch logs.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            returnCopyVersionResult.Message = ExceptionHelper.ReportException(mLastExceptionOccured);
                            // The service's numeric status is cast straight to WAStatusCode.
                            returnCopyVersionResult.WaStatusCode = (WAStatusCode)mLastExceptionOccured.Status;
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonController", "CopyVersionCore");

            // After a logged exception, the caller receives the default result without a message
            // or status code.
            return returnCopyVersionResult;
        }
        
        #endregion

    }
}
