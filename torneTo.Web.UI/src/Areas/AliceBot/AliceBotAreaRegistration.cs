/*
 * Registers the AliceBot MVC area with one route that maps AliceBot/{controller}/{action}/{id}
 * URLs, with Index as the default action and an optional id.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.AliceBot
{
    /// <inheritdoc />
    public class AliceBotAreaRegistration : AreaRegistration 
    {
        /// <inheritdoc />
        public override string AreaName 
        {
            get 
            {
                return "AliceBot";
            }
        }

        /// <inheritdoc />
        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // A URL for this route must name a controller, because only the action and id have
            // defaults.
            context.MapRoute(
                "AliceBot_default",
                "AliceBot/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
