/*
 * Decides which SmartDocs toolbar and page buttons the details partial view shows by setting one
 * boolean ViewBag flag per feature. Every flag starts enabled. When
 * IsFeaturesAllowedForStakeholder returns true, all flags are cleared and then re-enabled one by
 * one from the allowed-feature list that GetStakeHolderOperations returns for the SmartDocs tab.
 * The partial view is returned without a model, so these flags are all this action hands to it.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.SmartDocs.Controllers
{
    public partial class SmartDocsController : BaseController, IFileManagement
                                            ,ISearchableComponent
                                            ,IWIManagment
                                            ,ICountableComponent
                                            ,IJobManagement
                                            ,ISmartReportGenerator
                                            ,IBaselineComponent
                                            ,ISaveAsTemplateComponent
                                            ,IVersionable
                                            ,ICopyable
                                            ,IRollbackable
    {
        public ActionResult SmartDocsDetails()
        {

            // Default for callers not restricted as stakeholders: all twenty flags are true. Any
            // new flag must also be set to false in the stakeholder branch below, or stakeholders
            // would keep it enabled.
            ViewBag.New = true;
            ViewBag.OpenEditor = true;
            ViewBag.Remove = true;
            ViewBag.SmartReport = true;
            ViewBag.Indent = true;
            ViewBag.Outdent = true;
            ViewBag.UpdateTemplate = true;
            ViewBag.ReviewRequest = true;
            ViewBag.CreateBaseline = true;
            ViewBag.SaveAsTemplate = true;
            ViewBag.CopyFile = true;
            ViewBag.InsertWorkItem = true;
            ViewBag.Rollback = true;
            ViewBag.OpenReview = true;
            ViewBag.CopyUrl = true;
            ViewBag.ExportFiles = true;
            ViewBag.EditWorkItems = true;
            ViewBag.UserDefinedProperties = true;
            ViewBag.SmdTemplDesignerBtn = true;
            ViewBag.SmdUpdateAllTemplateBtn = true;

            // The defaults must be assigned before this check, because the stakeholder branch only
            // narrows them: it resets everything and then grants flags back.
            if (IsFeaturesAllowedForStakeholder())
            {
                // Start from deny-all so that only features explicitly listed for the stakeholder
                // end up enabled.
                ViewBag.New = false;
                ViewBag.OpenEditor = false;
                ViewBag.Remove = false;
                ViewBag.SmartReport = false;
                ViewBag.Indent = false;
                ViewBag.Outdent = false;
                ViewBag.UpdateTemplate = false;
                ViewBag.ReviewRequest = false;
                ViewBag.CreateBaseline = false;
                ViewBag.SaveAsTemplate = false;
                ViewBag.CopyFile = false;
                ViewBag.InsertWorkItem = false;
                ViewBag.Rollback = false;
                ViewBag.OpenReview = false;
                ViewBag.CopyUrl = false;
                ViewBag.ExportFiles = false;
                ViewBag.EditWorkItems = false;
                ViewBag.UserDefinedProperties = false;
                ViewBag.SmdTemplDesignerBtn = false;
                ViewBag.SmdUpdateAllTemplateBtn = false;
                // The operations are looked up by the identification string derived from the
                // SmartDocs tab constant, so the allowed features are specific to this tab.
                StakeHolderFeaturesAndOperations stakeHolderFeaturesAndOperations = GetStakeHolderOperations(GetTabIdentificationString(CONST_SMARTDOCS_TAB_STRING));
                // If no operations or no feature list come back, every flag stays false and the
                // stakeholder sees none of these buttons. An empty list has the same result.
                if(stakeHolderFeaturesAndOperations != null && stakeHolderFeaturesAndOperations.AllowedFeatures != null)
                {

                    // Each check looks for an exact Equals match of a full feature key anywhere in
                    // the list. Duplicates in the list have no extra effect, and the order of the
                    // checks does not matter because each one sets a different flag.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.New")))
                        ViewBag.New = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.OpenEditor")))
                        ViewBag.OpenEditor = true;
                    // The key ends in the plural InsertWorkItems, while the flag is the singular
                    // InsertWorkItem. Renaming either side alone breaks this mapping.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.InsertWorkItems")))
                        ViewBag.InsertWorkItem = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.Remove")))
                        ViewBag.Remove = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.SmartReport")))
                        ViewBag.SmartReport = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.Indent")))
                        ViewBag.Indent = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.Outdent")))
                        ViewBag.Outdent = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.UpdateTemplate")))
                        ViewBag.UpdateTemplate = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.ReviewRequest")))
                        ViewBag.ReviewRequest = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.CreateBaseline")))
                        ViewBag.CreateBaseline = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.SaveAsTemplate")))
                        ViewBag.SaveAsTemplate = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.CopyFile")))
                        ViewBag.CopyFile = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.Rollback")))
                        ViewBag.Rollback = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.OpenReview")))
                        ViewBag.OpenReview = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.CopyUrl")))
                        ViewBag.CopyUrl = true;
                    // The key is the singular ExportFile, while the flag is ExportFiles. For
                    // example, a list holding only the ExportFiles key leaves this flag false.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.ExportFile")))
                        ViewBag.ExportFiles = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.Toolbar.EditWorkItems")))
                        ViewBag.EditWorkItems = true;
                    // Unlike the other checks, this one compares against a licensing constant
                    // rather than an inline literal, so the key's value is defined with the
                    // license constants.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals(LicenseConstants.CONST_SMARTDOCS_TOOLBAR_USER_DEFINED_PROPERTIES)))
                        ViewBag.UserDefinedProperties = true;
                    // These last two keys have no Toolbar segment, unlike most of the keys above,
                    // and they are checked in reverse order of the flag declarations.
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.UpdateAllTemplates")))
                        ViewBag.SmdUpdateAllTemplateBtn = true;
                    if (stakeHolderFeaturesAndOperations.AllowedFeatures.Any(x => x.Equals("torneTo.Web.SmartDocs.TemplateDesigner")))
                        ViewBag.SmdTemplDesignerBtn = true;
                }
            }
            // The flags are read from ViewBag when the partial view renders, so they must all be
            // set before this return.
            return PartialView();
        }
    }
}
