/*
 * Registers the Traceability MVC area with one route, Traceability/{controller}/{action}/{id}. A
 * bare "Traceability/" URL reaches the Traceability controller's Index action, and id is optional.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.Traceability
{
    public class TraceabilityAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Traceability";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Passing the namespace array limits controller lookup to
            // Areas.Traceability.Controllers, so controllers with the same name in other
            // namespaces are not matched by this route.
            context.MapRoute(
                "Traceability_default",
                "Traceability/{controller}/{action}/{id}",
                new { controller = "Traceability", action = "Index", id = UrlParameter.Optional },
                new[] { "torneTo.Web.UI.Areas.Traceability.Controllers" }
            );
        }
    }
}
