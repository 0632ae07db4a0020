/*
 * Registers the ReviewMngt MVC area and its one default route, so that URLs under ReviewMngt/
 * reach controllers in the area's Controllers namespace.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.ReviewMngt
{
    public class ReviewMngtAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "ReviewMngt";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The action segment has no default, so a URL must name the action; for example
            // ReviewMngt/ReviewMngt/Index matches with no id. The namespace array stops same-named
            // controllers elsewhere from being chosen.
            context.MapRoute(
                "ReviewMngt_default",  
                "ReviewMngt/{controller}/{action}/{id}", 
                new { area = "ReviewMngt", controller = "ReviewMngt", id = UrlParameter.Optional},
                new string[] { "torneTo.Web.UI.Areas.ReviewMngt.Controllers" }
            );
        }
    }
}
