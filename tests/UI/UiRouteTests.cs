/*
 * Builds the UI's route table by registering three areas and then RouteConfig's routes, and
 * matches fake request paths against it. It also uses reflection to check the attributes on the
 * package-link removal actions. A final test binds a posted form with DefaultModelBinder to check
 * that an empty parent path is kept as posted.
 */
using System.Web.Mvc;
using System.Web.Routing;
using Xunit;

namespace torneTo.Tests.UI
{
    public class UiRouteTests
    {
        /// <summary>
        /// A new RouteCollection on every call keeps the tests independent; areas are registered
        /// before RouteConfig because the first matching route wins, so area URLs never fall to the
        /// default route.
        /// </summary>
        private static RouteData Route(string path)
        {
            var routes = new RouteCollection();
            foreach (AreaRegistration area in new AreaRegistration[]
            {
                new torneTo.Web.UI.Areas.ReviewMngt.ReviewMngtAreaRegistration(),
                new torneTo.Web.UI.Areas.SmartDocs.SmartDocsAreaRegistration(),
                new torneTo.Web.UI.RequirementToolKit.Controllers.RequirementToolkitAreaRegistration()
            })
                area.RegisterArea(new AreaRegistrationContext(area.AreaName, routes));
            torneTo.Web.UI.RouteConfig.RegisterRoutes(routes);
            // GetRouteData returns null when no route matches, and the assertions would then fail
            // with a NullReferenceException.
            return routes.GetRouteData(new FakeHttpContext(path));
        }

        [Fact]
        public void RootOpensTheSignInScreen()
        {
            // The bare root carries no segments, so the controller and action come entirely from
            // the route's defaults.
            RouteData data = Route("/");
            Assert.Equal("User", data.Values["controller"]);
            Assert.Equal("SignIn", data.Values["action"]);
        }

        [Fact]
        public void AreaUrlReachesTheAreaController()
        {
            RouteData data = Route("/RequirementToolkit/Baseline/ViewBaselines");
            Assert.Equal("RequirementToolkit", data.DataTokens["area"]);
            Assert.Equal("Baseline", data.Values["controller"]);
            Assert.Equal("ViewBaselines", data.Values["action"]);
        }

        [Fact]
        public void ModuleUrlOpensTheModule()
        {
            RouteData data = Route("/SmartDocs/SmartDocs/SmartDocs");
            Assert.Equal("SmartDocs", data.DataTokens["area"]);
            Assert.Equal("SmartDocs", data.Values["controller"]);
            Assert.Equal("SmartDocs", data.Values["action"]);
            // The Namespaces token limits controller lookup to the area's namespace, so a
            // same-named controller elsewhere cannot be chosen.
            Assert.Contains("torneTo.Web.UI.Areas.SmartDocs.Controllers", (string[])data.DataTokens["Namespaces"]);
        }

        [Fact]
        public void PackageLinksAreRemovedOnlyByAPostOfTheScreensForm()
        {
            foreach (string action in new[] { "RemovePackageVariantLink", "RemoveSubPackageLink", "RemoveLinkedPackageLink" })
            {
                // GetMethod returns null for a missing action and throws if the name is
                // overloaded; passing true to IsDefined also counts inherited attributes.
                System.Reflection.MethodInfo remove = typeof(torneTo.Web.UI.Controllers.VariantManagementController).GetMethod(action);
                Assert.True(remove.IsDefined(typeof(HttpPostAttribute), true), action);
                Assert.True(remove.IsDefined(typeof(ValidateAntiForgeryTokenAttribute), true), action);
            }
        }

        [Fact]
        public void APostedPackageRootKeepsItsEmptyParentPath()
        {
            // The "[0]." prefix binds the first element of the list; the empty ParentPath is the
            // value under test.
            var posted = new System.Collections.Specialized.NameValueCollection { { "[0].ParentSmartDocsSection.TagSection.WorkItemInfo.ParentPath", "" }, { "[0].ParentSmartDocsSection.TagSection.WorkItemInfo.Type", "Feature" } };
            var binding = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(System.Collections.Generic.List<torneTo.Web.Common.Entities.RevisionLink.VersionPackageSmartDocsDTO>)),
                ValueProvider = new NameValueCollectionValueProvider(posted, System.Globalization.CultureInfo.InvariantCulture)
            };

            // DefaultModelBinder normally turns an empty posted string into null unless the
            // property's metadata turns that off, so the assertion checks that this path survives
            // binding as an empty string.
            var collection = (System.Collections.Generic.List<torneTo.Web.Common.Entities.RevisionLink.VersionPackageSmartDocsDTO>)new DefaultModelBinder().BindModel(new ControllerContext(), binding);

            Assert.Equal(string.Empty, collection[0].ParentSmartDocsSection.TagSection.WorkItemInfo.ParentPath);
        }
    }
}
