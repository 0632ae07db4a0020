/*
 * Registers the Reporting MVC area and its one route, so URLs beginning with Reporting/ reach that
 * area's controllers.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.Reporting
{
    public class ReportingAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Reporting";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Reporting/Foo resolves to controller Foo, action Index, no id; plain Reporting/ has
            // no controller default, so this route skips it.
            context.MapRoute(
                "Reporting_default",
                "Reporting/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
