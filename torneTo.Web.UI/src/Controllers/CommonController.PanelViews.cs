/*
 * Controller actions that render partial views, passing their request parameters to the view
 * through ViewBag. TopicSelector forwards only the container id. Both work-item panel actions take
 * the same two work-item and revision id pairs, two item ids and two created dates, with
 * underscores in the dates turned into spaces. WorkItemPanel also logs its start and end and
 * decides whether roll-back is shown, while the dialog-plugin variant passes the component name
 * instead.
 */
using torneTo.Web.Common;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        public ActionResult TopicSelector(string containerId)
        {
            ViewBag.ContainerId = containerId;

            return PartialView();
        }

        public ActionResult WorkItemPanel(string containerId, string componentName, string firstWiId,
                    string firstRevId, string secondWiId, string secondRevId, string item1Id, string item2Id, string item1CreatedDate, string item2CreatedDate)
        {
            DebugLogger.LogDebug("CommonController.WorkItemPanel(): Start");

            ViewBag.ContainerId = containerId;
            ViewBag.FirstWiId = firstWiId;
            ViewBag.FirstRevId = firstRevId;
            ViewBag.SecondWiId = secondWiId;
            ViewBag.SecondRevId = secondRevId;
            ViewBag.Item1Id = item1Id;
            ViewBag.Item2Id = item2Id;
            // Dates arrive with underscores in place of spaces, so "a_b" becomes "a b"; a missing
            // date binds as null and Replace throws before any view renders.
            ViewBag.Item1CreatedDate = item1CreatedDate.Replace("_", " ");
            ViewBag.Item2CreatedDate = item2CreatedDate.Replace("_", " ");
            ViewBag.ShowRollBack = true;

            // Roll-back starts visible and is hidden only when stakeholder feature checks apply;
            // then it needs the "torneTo.Web.RollBack.Show" feature, and a null operations
            // object keeps it hidden.
            if (IsFeaturesAllowedForStakeholder())
            {
                // Hide this button by default.
                ViewBag.ShowRollBack = false;

                StakeHolderFeaturesAndOperations obj = GetStakeHolderOperations("torneTo.Web.RollBack");
                // The feature name must match exactly, since string.Equals compares ordinally and
                // case-sensitively; an empty AllowedFeatures list keeps the button hidden.
                if (obj != null && obj.AllowedFeatures.Any(x => x.Equals("torneTo.Web.RollBack.Show")))
                {
                    ViewBag.ShowRollBack = true;
                }
            }

            DebugLogger.LogDebug("CommonController.WorkItemPanel(): End");

            return PartialView();
        }

        /// <summary>
        /// Unlike WorkItemPanel, this action does no logging, sets no roll-back flag and exposes
        /// componentName to its view.
        /// </summary>
        public ActionResult WorkItemPanelDialogPlugin(string containerId, string componentName, string firstWiId,
            string firstRevId, string secondWiId, string secondRevId, string item1Id, string item2Id, string item1CreatedDate, string item2CreatedDate)
        {
            ViewBag.ContainerId = containerId;
            ViewBag.FirstWiId = firstWiId;
            ViewBag.FirstRevId = firstRevId;
            ViewBag.SecondWiId = secondWiId;
            ViewBag.SecondRevId = secondRevId;
            ViewBag.Item1Id = item1Id;
            ViewBag.Item2Id = item2Id;
            ViewBag.Item1CreatedDate = item1CreatedDate.Replace("_", " ");
            ViewBag.Item2CreatedDate = item2CreatedDate.Replace("_", " ");
            ViewBag.ComponentName = componentName;

            // The named view matches the action name, so the same view would resolve without the
            // argument.
            return PartialView("WorkItemPanelDialogPlugin");
        }
    }
}
