/*
 * Serves the Smart Docs page as one part of a partial MVC controller that declares many component
 * interfaces, while this part holds shared constants and the entry action. The action records a
 * telemetry event and redirects to an error page when neither the configuration state nor the
 * allowed feature list permits access. Otherwise it copies a UI identifier header into the view
 * bag when present and renders the default view with the file-opening flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController : BaseController,
        torneTo.Web.UI.Models.Interfaces.IFileManagement,
        torneTo.Web.UI.Models.ISearchableComponent,
        torneTo.Web.UI.Models.IWIManagment,
        torneTo.Web.UI.Models.ICountableComponent,
        torneTo.Web.UI.Models.IJobManagement,
        torneTo.Web.UI.Models.ISmartReportGenerator,
        torneTo.Web.UI.Models.Interfaces.IBaselineComponent,
        torneTo.Web.Common.Interfaces.ISaveAsTemplateComponent,
        torneTo.Web.UI.Models.IVersionable,
        torneTo.Web.UI.Models.ICopyable,
        torneTo.Web.UI.Models.IRollbackable
    {
        private ExceptionDetails mLastExceptionOccured;
        /// <summary>
        /// Being static, this flag is one value shared by every controller instance, and so by
        /// every request in the application domain, not kept per user.
        /// </summary>
        private static bool isGetFilesFromServer;

        #region Constants

        private const string CONST_SMARTDOCS_TAB_STRING= "Smart Docs|SmartDocs|SmartDocs|SmartDocs|ig-smartdocs-container|torneTo.Web.SmartDocs";

        private const string SESSION_SMARTDOCS_FOLDER_AND_FILE_SESSION = "SmartDocsFolderAndFileSession";
        private const string SESSION_SMARTDOCS_OPENED_FILE_TEMPLATE_SESSION = "SmartDocsOpenedFileTemplateSession";

        private const string SMARTDOCS_CLIENT_ID = "GetClientIdByBaselineGuid";

        public const string CONST_MY_META_TEMPLATES = "Meta Templates";
        public const string CONST_DOCUMENT_TEMPLATES = "Document Templates";

        public const string CONST_DUMMY_NODE = "dummyNode";
        public const string CONST_COPY_FILE_SUCCESS = "Document copy created successfully in the selected team project";
        public const string CONST_COPY_VERSION_FILE_SUCCESS = "Document version copy created successfully in the selected team project";
        public const string CONST_ROLLBACK_VERSION_SUCCESS = "Document rollback successfully";
        public const string CONST_ROLLBACK_VERSION_FAILED = "Document rollback failed";
        public const string CONST_DUMMY_GUID_BASIC_TEMPLATE_TYPE = "DUMMY-GUID-BASIC-TEMPLATE-TYPE";
        private const string CONST_ADMIN_SMARTDOCS_TAB = "Smart Docs||SmartDocs|SmartDocsAdminSettings||ig-admin-smartdocs-container|torneTo.Web.SmartDocs|true|true||true";
        public const string CONST_SMDFILE_DISPLAY_PROPERTIES_KEY = "SmdFileDisplayPropertiesKey";
        public const string CONST_FILE_UPDATION_FAILED_MSG = "File cannot be updated at the moment due to some reason, see logs for details. Switch to another file and try again later, if the problem persists, please email to our support team.";
        #endregion

        #region Public Actions

        /// <summary>
        /// isFileOpening defaults to false when the request omits it, and it is only passed on to
        /// the view through ViewBag.
        /// </summary>
        public ActionResult SmartDocs(bool isFileOpening = false)
        {
            MvcApplication.AppInsights.TrackEvent("SmartDocs",
                new Dictionary<string, string> { { "Module", "SmartDocs" } });
            // Access is refused only when both checks fail: a configured state alone, or the
            // feature name in AllowedFeatures alone, is enough to reach the view.
            if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.Configured) && !AllowedFeatures.Contains("torneTo.Web.SmartDocs"))
            {
                // This debug line marks the end of the action on the refused path only; the normal
                // path logs nothing here.
                DebugLogger.LogDebug("SmartDocsController.SmartDocs(): End");
                return RedirectToAction("ErrorExPartial", "ErrorPage", new { area = "", xid = "", param = "You are not authorized to access this feature." });
            }
            // The header is copied only when present, so otherwise ViewBag.UiGuid stays unset and
            // reads as null in the view.
            if(Request.Headers.AllKeys.Contains(UI_GUID))
            {
                ViewBag.UiGuid = Request.Headers[UI_GUID];
            }
            ViewBag.isFileOpening = isFileOpening;
            // No view name is given, so MVC renders the view named after this action.
            return View();
        }

        #endregion//Public Actions


    }
}
