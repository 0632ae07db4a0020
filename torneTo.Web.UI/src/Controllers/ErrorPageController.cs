/*
 * Renders the application's error pages through MVC actions that all allow anonymous access.
 * ErrorEx picks up an exception that earlier code stored in session under "ExceptionValue", turns
 * it into display text with ExceptionHelper.ReportException, and then clears that session slot.
 * ShowErrorMessage reuses the ErrorEx view to show a cookie notice, and ErrorExPartial places a
 * supplied message in a partial view. Error404 and Error tell IIS to keep these pages instead of
 * substituting its own.
 */
#region Namespaces

using System;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Resources;

#endregion Namespaces

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Class ErrorPageController.
    /// </summary>
    public class ErrorPageController : BaseController
    {
        /// <summary>
        /// Errors the ex.
        /// </summary>
        /// <returns>ActionResult.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA5386:AvoidHardcodingLocation", Justification = "CodeQL #425"), AllowAnonymous]
        public ActionResult ErrorEx()
        {
            DebugLogger.LogDebug("ErrorPageController.ErrorEx(): Start");
            ViewBag.ProjectName = ProjectName;
            // The link joins three base-class values with slashes: server S, collection C and
            // project P give S/C/P.
            ViewBag.ProjectTfsWebAccess = TfsServerURL + "/" + ProjectCollectionName + "/" + ProjectName;


            // A missing session entry, or one that is not an Exception, fails the pattern match
            // and leaves the message empty.
            if (Session["ExceptionValue"] is Exception exceptionValue)
                ViewBag.ExceptionMessage = ExceptionHelper.ReportException(exceptionValue);
            else
                ViewBag.ExceptionMessage = string.Empty;


            // Clearing the entry stops a later visit from showing the same exception again.
            Session["ExceptionValue"] = null;
            DebugLogger.LogDebug("ErrorPageController.ErrorEx(): End");

            return View();
        }

        /// <summary>
        /// Shows the error message.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>ActionResult.</returns>
        [AllowAnonymous]
        public ActionResult ShowErrorMessage(string param)
        {
            DebugLogger.LogDebug("ErrorPageController.ErrorEx(): Start");
            // Compare returns 0 only on a case-insensitive match. Any other value, including null,
            // sets no ViewBag entries.
            switch (string.Compare(param, "cookiedisabled", StringComparison.CurrentCultureIgnoreCase))
            {
                case 0:
                    ViewBag.ProjectName = ProjectName;
                    ViewBag.ProjectTfsWebAccess = TfsServerURL + "/" + ProjectCollectionName + "/" + ProjectName;
                    ViewBag.ExceptionMessage = string.Format("Cookies must be allowed." + "Your browser is currently set to block cookies." + "Your browser must allow cookies before you can use {0}.", Resources.Common.ProductName);
                    break;
            }
            DebugLogger.LogDebug("ErrorPageController.ErrorEx(): End");
            // The view is named explicitly because this action's name differs from ErrorEx.
            return View("ErrorEx");
        }

        /// <summary>
        /// Errors the ex partial.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>ActionResult.</returns>
        [AllowAnonymous]
        public ActionResult ErrorExPartial(string param)
        {
            // The request parameter is stored unchanged as the message.
            ViewBag.ExceptionMessage = param;
            return PartialView();
        }

        /// <summary>
        /// Show 404 Error Page
        /// </summary>
        /// <returns>ActionResult.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA5386:AvoidHardcodingLocation", Justification="CodeQL #426"),AllowAnonymous]
        public ActionResult Error404()
        {
            // Setting TrySkipIisCustomErrors stops IIS from replacing this 404 body with its own
            // error page.
            Response.StatusCode = 404;
            Response.TrySkipIisCustomErrors = true;
            return View();

        }

        /// <summary>
        /// Show 500 Error Page
        /// </summary>
        /// <returns>ActionResult.</returns>
        [AllowAnonymous]
        public ActionResult Error()
        {
            // No status code is set here; this only keeps IIS from replacing the page.
            Response.TrySkipIisCustomErrors = true;
            return View();
        
        }


    }
}
