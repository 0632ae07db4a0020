/*
 * Registers the ReferenceDocuments MVC area, so a bare ReferenceDocuments URL goes to the
 * ReferenceDocument controller's ViewReferenceDocument action with an optional id.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.ReferenceDocuments.Controllers
{
    /// <inheritdoc />
    public class ReferenceDocumentsAreaRegistration : AreaRegistration 
    {
        /// <inheritdoc />
        public override string AreaName 
        {
            get 
            {
                return "ReferenceDocuments";
            }
        }

        /// <inheritdoc />
        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // Controller lookup for this route is limited to the
            // torneTo.Web.UI.ReferenceDocuments.Controllers namespace, which avoids ambiguity when
            // another area defines a controller with the same name.
            context.MapRoute(
                "ReferenceDocuments_default",
                "ReferenceDocuments/{controller}/{action}/{id}",
                new { controller = "ReferenceDocument", action = "ViewReferenceDocument", id = UrlParameter.Optional },
                new[] { "torneTo.Web.UI.ReferenceDocuments.Controllers" }
            );
        }
    }
}
