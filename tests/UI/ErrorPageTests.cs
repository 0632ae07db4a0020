/*
 * A theory checks that each module's main action, with no licence feature in the session,
 * redirects to ErrorPage's ErrorExPartial in the root area. It then checks that this partial,
 * given the redirect's param, shows the not-authorized message.
 */
using System;
using System.Web.Mvc;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    public class ErrorPageTests
    {
        /// <summary>
        /// Each case is a lambda, so its controller and request are only built when that theory
        /// case runs.
        /// </summary>
        public static readonly TheoryData<Func<ActionResult>> RefusedModules = new TheoryData<Func<ActionResult>>
        {
            () => UiTestContext.WithRequest(new torneTo.Web.UI.Areas.Reporting.Controllers.ReportingController(), "/Reporting/Reporting/Reporting").Reporting(),
            () => UiTestContext.WithRequest(new torneTo.Web.UI.Areas.QWizard.Controllers.QWizardController(), "/QWizard/QWizard/QWizard").QWizard(),
            () => UiTestContext.WithRequest(new torneTo.Web.UI.Areas.SmartDocs.Controllers.SmartDocsController(), "/SmartDocs/SmartDocs/SmartDocs").SmartDocs(),
            () => UiTestContext.WithRequest(new torneTo.Web.UI.ReferenceDocuments.Controllers.ReferenceDocumentController(), "/ReferenceDocuments/ReferenceDocument/ViewReferenceDocument").ViewReferenceDocument(),
            () => UiTestContext.WithRequest(new torneTo.Web.UI.RequirementToolKit.Controllers.BaselineController(), "/RequirementToolkit/Baseline/ViewBaselines").ViewBaselines()
        };

        [Theory]
        [MemberData(nameof(RefusedModules))]
        public void AModuleWithoutItsFeatureShowsTheNotAuthorizedMessage(Func<ActionResult> openModule)
        {
            // The action must answer a route redirect, not a view.
            var redirect = Assert.IsType<RedirectToRouteResult>(openModule());

            Assert.Equal("ErrorPage", redirect.RouteValues["controller"]);
            Assert.Equal("ErrorExPartial", redirect.RouteValues["action"]);
            // An empty area sends the redirect out of the module's area to the root ErrorPage
            // controller.
            Assert.Equal("", redirect.RouteValues["area"]);
            var page = UiTestContext.WithRequest(new ErrorPageController(), "/ErrorPage/ErrorExPartial");
            // The param route value is passed on to the error action just as it came out of the
            // redirect.
            Assert.IsType<PartialViewResult>(page.ErrorExPartial((string)redirect.RouteValues["param"]));
            Assert.Equal("You are not authorized to access this feature.", page.ViewBag.ExceptionMessage);
        }
    }
}
