/*
 * Registers the SmartNote MVC area with a single route, so that every URL under SmartNote/ is sent
 * to a controller of the area, with the SmartNote controller and action as defaults.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.SmartNote
{
    public class SmartNoteAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "SmartNote";
            }
        }

        /// <summary>
        /// For example, a bare /SmartNote request falls back to controller SmartNote and action
        /// SmartNote, with no id.
        /// </summary>
        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The module pages link to /SmartNote/SmartNote/SmartNote; only controllers of the area's namespace are matched.
            context.MapRoute(
                "SmartNote_default",
                "SmartNote/{controller}/{action}/{id}",
                new { area = "SmartNote", controller = "SmartNote", action = "SmartNote", id = UrlParameter.Optional },
                new string[] { "torneTo.Web.UI.Areas.SmartNote.Controllers" }
            );
        }
    }
}
