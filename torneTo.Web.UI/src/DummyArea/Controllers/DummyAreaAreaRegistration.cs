/*
 * Registers the DummyArea MVC area with one route whose defaults point to
 * DummyController.DummyMethod, so a bare DummyArea URL reaches that action.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.DummyArea.Controllers
{
    
    /// <inheritdoc />
    public class DummyAreaAreaRegistration : AreaRegistration 
    {
        /// <inheritdoc />
        public override string AreaName 
        {
            get 
            {
                return "DummyArea";
            }
        }

        /// <inheritdoc />
        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // The namespace array limits controller lookup for this route to the DummyArea
            // controllers namespace, so a controller with the same name elsewhere is not matched.
            context.MapRoute(
                "DummyArea_default",
                "DummyArea/{controller}/{action}/{id}",
                new { controller = "Dummy", action = "DummyMethod", id = UrlParameter.Optional },
                new[] { "torneTo.Web.UI.DummyArea.Controllers" }
            );
        }
    }
}
