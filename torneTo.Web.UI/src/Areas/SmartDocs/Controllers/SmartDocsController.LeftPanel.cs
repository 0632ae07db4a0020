/*
 * Builds the SmartDocs left panel view and sets ViewBag flags that control which buttons and
 * context-menu actions it shows. Most flags start enabled, and Word import depends on the license
 * feature list. When the stakeholder check passes, every flag is cleared and then re-enabled one
 * at a time from the stakeholder's allowed features for the SmartDocs tab. The view reads these
 * flags, the file-type name and the editor serial code.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController : BaseController, IFileManagement, ISearchableComponent, IWIManagment, ICountableComponent,  IJobManagement, ISmartReportGenerator, IBaselineComponent, ISaveAsTemplateComponent, IVersionable, ICopyable, IRollbackable
    {
        [System.Web.Http.HttpGet]
        public ActionResult SmartDocsLeftPanel()
        {
            // The enum member's name, here "SmartDocs", is the file-type filter that the view
            // receives.
            string filetypes = FileType.SmartDocs.ToString();

            ViewBag.filetypes = filetypes;
            ViewBag.New = true;
            ViewBag.SmdRenameBtn = true;
            ViewBag.SmdDeleteBtn = true;
            ViewBag.SmdCopyBtn = true;
            ViewBag.SmdPasteBtn = true;
            ViewBag.SmdTemplDesignerBtn = true;
            ViewBag.SmdUpdateAllTemplateBtn = true;
            // Word import starts off and is turned on only by the license check below.
            ViewBag.SmdWordImportBtn = false;
            ViewBag.SmdUpdateAllTemplateBtn = true;
            ViewBag.FroalaSerialCode = CONST_FROALA_SERIAL_CODE;

            // If the license information or its feature list is null, the button stays off. The
            // match is an exact, case-sensitive string comparison.
            if (LicenseInformation?.AllowedFeatures != null && LicenseInformation.AllowedFeatures.Any(x => x.Equals("torneTo.Web.WordImport")))
            {
                ViewBag.SmdWordImportBtn = true;
            }


            // In stakeholder mode the license-based result is thrown away. Word import comes back
            // only if the stakeholder list contains "torneTo.Web.SmartDocs.WordImport", even when
            // the license grants "torneTo.Web.WordImport".
            if(IsFeaturesAllowedForStakeholder()) {
                ViewBag.New = false;
                ViewBag.SmdRenameBtn = false;
                ViewBag.SmdDeleteBtn = false;
                ViewBag.SmdCopyBtn = false;
                ViewBag.SmdPasteBtn = false;
                ViewBag.SmdTemplDesignerBtn = false;
                ViewBag.SmdWordImportBtn = false;
                ViewBag.SmdUpdateAllTemplateBtn = false;

                // The operations are fetched for the SmartDocs tab identifier. A null result or a
                // null feature list leaves every flag false.
                StakeHolderFeaturesAndOperations featureOperations= GetStakeHolderOperations(GetTabIdentificationString(CONST_SMARTDOCS_TAB_STRING));

                if (featureOperations != null && featureOperations.AllowedFeatures != null) {

                    if(featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.New"))) {
                        ViewBag.New = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.ContextMenu.Rename"))) {
                        ViewBag.SmdRenameBtn = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.ContextMenu.Delete"))) {
                        ViewBag.SmdDeleteBtn = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.ContextMenu.Copy"))) {
                        ViewBag.SmdCopyBtn = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.ContextMenu.Paste"))) {
                        ViewBag.SmdPasteBtn = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.TemplateDesigner"))) {
                        ViewBag.SmdTemplDesignerBtn = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.WordImport"))) {
                        ViewBag.SmdWordImportBtn = true;
                    }

                    if (featureOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.UpdateAllTemplates"))) {
                        ViewBag.SmdUpdateAllTemplateBtn = true;
                    }
                }
         
            }

            // The default view gets all settings through ViewBag and takes no model.
            return View();
        }
    }
}
