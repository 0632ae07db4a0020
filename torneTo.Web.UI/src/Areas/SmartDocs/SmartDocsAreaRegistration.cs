/*
 * Registers the SmartDocs MVC area with a single route, so that every URL under SmartDocs/ is sent
 * to a controller of the area, with the SmartDocs controller and action as defaults.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.SmartDocs
{
    public class SmartDocsAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "SmartDocs";
            }
        }

        /// <summary>
        /// For example, a bare /SmartDocs request falls back to controller SmartDocs and action
        /// SmartDocs, with no id.
        /// </summary>
        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The module pages link to /SmartDocs/SmartDocs/SmartDocs; only controllers of the area's namespace are matched.
            context.MapRoute(
                "SmartDocs_default",
                "SmartDocs/{controller}/{action}/{id}",
                new { area = "SmartDocs", controller = "SmartDocs", action = "SmartDocs", id = UrlParameter.Optional },
                new string[] { "torneTo.Web.UI.Areas.SmartDocs.Controllers" }
            );
        }
    }
}
