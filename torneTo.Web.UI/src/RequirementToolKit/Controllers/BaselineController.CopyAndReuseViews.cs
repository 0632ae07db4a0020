/*
 * Fills ViewBag with the team server URL, collection name, project name and, for the two baseline
 * tabs, the project URI, then returns a partial view for the copy or reuse baseline tab or one of
 * its option panels. The values come from inherited controller properties and are read again on
 * each request. CopyBaseline and ReuseBaseline trim the server URL only when the configuration
 * state reports the tool server URL as missing, and both strip braces from the project URI. The
 * other three actions pass the values through unchanged and name their view explicitly.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;


namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController,
        UI.Models.ISearchableComponent, UI.Models.ICountableComponent, UI.Models.Interfaces.IFileManagement, UI.Models.IWIManagment, UI.Models.IJobManagement,
        UI.Models.ISmartReportGenerator, UI.Models.IProjectConnection, UI.Models.Interfaces.IBaselineComponent, UI.Models.Interfaces.ICopyWorkItem
    {

        /// <summary>
        /// This function displays the inputs/props available for the Copy Baselining tab.
        /// </summary>
        /// <param name="label">Name of Baseline Configuration or Default Configuration </param>
        /// <returns>Partial View Page</returns>
        public ActionResult CopyBaseline(string label)
        {
            DebugLogger.LogDebug("BaselineController.CopyBaseline(): Start");

            #region Get Configuration Fieldss            
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ToolServerURLMissing))
            {
                var quote = string.Format("/{0}/{1}", ProjectCollectionName, ProjectName);
                if (TfsServerURL.ToLower().EndsWith(quote.ToLower()))                
                    ViewBag.ServerUrl = TfsServerURL.Remove(TfsServerURL.Length - quote.Length);

                else if (TfsServerURL.ToLower().EndsWith(ProjectName.ToLower()))                
                    ViewBag.ServerUrl = TfsServerURL.Remove(TfsServerURL.Length - ProjectName.Length);
                else                
                    ViewBag.ServerUrl = TfsServerURL;                
            }
            else
            {
                ViewBag.ServerUrl = TfsServerURL;
            }

            // These are set on every path, whichever server URL branch was taken.
            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = ProjectName;

            string projectUri = ProjectUri;
            // The first and last characters are dropped whenever both braces appear anywhere in
            // the string, so "{abc}" becomes "abc".
            if (projectUri.Contains('{') && projectUri.Contains('}'))
            {
                projectUri = projectUri.Substring(1, projectUri.Length - 2);
            }

            ViewBag.ProjectUri = projectUri;
            #endregion

            DebugLogger.LogDebug("BaselineController.CopyBaseline(): End");

            return PartialView();
        }

        /// <summary>
        /// This function displays the inputs/props available for the Reuse Baselining tab.
        /// </summary>
        /// <param name="label">Name of Baseline Configuration or Default Configuration</param>
        /// <returns>Partial View Page</returns>
        public ActionResult ReuseBaseline(string label)
        {
            DebugLogger.LogDebug("BaselineController.ReuseBaseline(): Start");

            // Track Analytics
            MvcApplication.AppInsights.TrackEvent("Analyze " + CONST_BL_FILETYPE + " Reuse Baseline",
                properties: new Dictionary<string, string> { { "Module", CONST_BL_FILETYPE } });


            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ToolServerURLMissing))            
                if (TfsServerURL.ToLower().EndsWith("/" + ProjectName.ToLower()))                
                    ViewBag.ServerUrl = TfsServerURL.Remove(TfsServerURL.Length - ProjectName.Length - 1);                
                else                
                    ViewBag.ServerUrl = TfsServerURL;            
            else            
                ViewBag.ServerUrl = TfsServerURL;

            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = ProjectName;

            string projectUri = ProjectUri;
            // Same brace stripping as in CopyBaseline, applied to this action's own copy of
            // ProjectUri.
            if (projectUri.Contains('{') && projectUri.Contains('}'))
            {
                projectUri = projectUri.Substring(1, projectUri.Length - 2);
            }

            ViewBag.ProjectUri = projectUri;

            DebugLogger.LogDebug("BaselineController.ReuseBaseline(): End");

            return PartialView();
        }

        /// <summary>
        /// This function displays the inputs/props available for Use/Change Project tab.
        /// </summary>
        /// <returns></returns>
        public ActionResult TeamProjectSettings()
        {
            DebugLogger.LogDebug("BaselineController.TeamProjectSettings(): Start");

            // No trimming happens here, so the view receives the server URL exactly as stored.
            ViewBag.ServerUrl = TfsServerURL;
            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = ProjectName;

            DebugLogger.LogDebug("BaselineController.TeamProjectSettings(): End");

            // The view name is passed because it differs from the action name.
            return PartialView("TeamProjectOptions");
        }

        /// <summary>
        /// This function displays the inputs/props available for the Copy Baselining options.
        /// </summary>
        /// <returns></returns>
        public ActionResult CopyBaselineOptionSettings()
        {
            DebugLogger.LogDebug("BaselineController.CopyBaselineOptionSettings(): Start");

            ViewBag.ServerUrl = TfsServerURL;
            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = ProjectName;

            DebugLogger.LogDebug("BaselineController.CopyBaselineOptionSettings(): End");

            // The explicit view name lets this action render the copy options panel.
            return PartialView("CopyBaselineOptions");
        }
        /// <summary>
        /// This function displays the inputs/props available for Override Reuse Baselining Defaults options.
        /// </summary>
        /// <returns></returns>

        public ActionResult ReuseBaselineOptionSettings()
        {
            DebugLogger.LogDebug("BaselineController.ReuseBaselineOptionSettings(): Start");

            ViewBag.ServerUrl = TfsServerURL;
            ViewBag.CollectionName = ProjectCollectionName;
            ViewBag.ProjectName = ProjectName;

            DebugLogger.LogDebug("BaselineController.ReuseBaselineOptionSettings(): End");

            // The view name is given explicitly, as the action name differs from it.
            return PartialView("ReuseBaselineOptions");
        }

    }
}
