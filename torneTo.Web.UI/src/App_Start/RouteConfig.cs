using System.Web.Mvc;
using System.Web.Routing;

namespace torneTo.Web.UI
{
    public static class RouteConfig
    {
        /// <summary>
        /// The root routes; "/" opens the sign-in screen, which sends a signed-in user on to his projects.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "User", action = "SignIn", id = UrlParameter.Optional },
                new[] { "torneTo.Web.UI.Controllers" }
            );
        }
    }
}
