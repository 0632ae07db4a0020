/*
 * Registers the Usecase MVC area, routing Usecase/{controller}/{action}/{id} URLs to its
 * controllers.
 */
using System.Web.Mvc;
namespace torneTo.Web.UI.Areas.Usecase
{
    public class UsecaseAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Usecase";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Usecase/Cluster resolves to Cluster's Index action without an id; controller has no
            // default, so bare Usecase/ won't match.
            context.MapRoute(
                "Usecase_default",
                "Usecase/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
