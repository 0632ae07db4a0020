using System.Web.Mvc;
using torneTo.Web.UI.Controllers;

namespace torneTo.Web.UI.Models
{
    public static partial class UIUtility
    {
        /// <summary>The controller that owns the operation whose sign-in failed (a review response: the review module).</summary>
        public static BaseController GetControllerBasedOnReauthenticationOperations(OperationsForReauthentication operation, ControllerContext controllerContext)
        {
            string componentName = operation == OperationsForReauthentication.SendReviewResponse ? ComponentName.torneToWebReviewManagement.ToString() : null;
            return GetComponent<BaseController>(componentName, controllerContext);
        }
    }
}
