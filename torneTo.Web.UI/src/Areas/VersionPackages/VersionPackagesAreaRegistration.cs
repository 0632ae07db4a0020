/*
 * Registers the VersionPackages MVC area with one default route whose action defaults to Index and
 * whose id segment is optional.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.VersionPackages
{
    public class VersionPackagesAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                // Should match the literal area prefix in the route URL below.
                return "VersionPackages";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "VersionPackages_default",
                "VersionPackages/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
