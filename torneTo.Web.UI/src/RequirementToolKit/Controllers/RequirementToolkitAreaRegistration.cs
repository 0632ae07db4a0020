/*
 * Registers the RequirementToolkit MVC area with one default route, so URLs of the form
 * RequirementToolkit/{controller}/{action}/{id} resolve to controllers in this namespace.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public class RequirementToolkitAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "RequirementToolkit";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "RequirementToolkit_default",
                "RequirementToolkit/{controller}/{action}/{id}",
                new { controller = "Baseline", action = "Index", id = UrlParameter.Optional },
                new string[] { "torneTo.Web.UI.RequirementToolKit.Controllers" });
        }
    }
}
