/*
 * Registers the SFBAAssistant MVC area so that URLs under SFBAAssistant/ route to this area's
 * controllers.
 */
using System.Web.Mvc;

namespace BA_Assistant.Areas.SFBAAssistant {
    public class SFBAAssistantAreaRegistration : AreaRegistration {
        public override string AreaName {
            get {
                return "SFBAAssistant";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) {
            // A URL without an action goes to Index and may leave out the id segment; the
            // controller segment has no default.
            context.MapRoute(
                "SFBAAssistant_default",
                "SFBAAssistant/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
