/*
 * Registers the QWizard MVC area, whose routes begin with QWizard/ and default to the QWizard
 * controller and action.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.QWizard
{
    public class QWizardAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                // Must match the area value in the route defaults below, since MVC uses this name
                // to pick the Areas/QWizard folder for views.
                return "QWizard";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The module pages link to /QWizard/QWizard/QWizard; only controllers of the area's namespace are matched.
            context.MapRoute(
                "QWizard_default",
                "QWizard/{controller}/{action}/{id}",
                new { area = "QWizard", controller = "QWizard", action = "QWizard", id = UrlParameter.Optional },
                new string[] { "torneTo.Web.UI.Areas.QWizard.Controllers" }
            );
        }
    }
}
