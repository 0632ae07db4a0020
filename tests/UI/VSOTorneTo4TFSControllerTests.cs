using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    public class VSOTorneTo4TFSControllerTests
    {
        private static VSOTorneTo4TFSController Controller(string path)
        {
            return UiTestContext.WithRequest(new VSOTorneTo4TFSController(), path);
        }

        /// <summary>Serves the extension's button pages in a domain whose appSettings the test gives.</summary>
        public class ButtonProbe : System.MarshalByRefObject
        {
            public string[] RequestReviewButton()
            {
                var controller = Controller("/VSOTorneTo4TFS/RequestReviewButton");
                controller.RequestReviewButton("btn", "dlg", "hub", " login ");
                return new string[] { controller.ViewBag.ExtensionPointIdentification, controller.ViewBag.ReviewWorkItemCreationLimit.ToString(), controller.ViewBag.loginDialogContributerId };
            }
        }

        private static WorkItemInfoCollection Items(params int[] ids)
        {
            var items = new WorkItemInfoCollection();
            items.AddRange(ids.Select(id => new WorkItemInfo { WorkItemId = id, WorkItemTitle = "old " + id }));
            return items;
        }

        [Fact]
        public void ReviewButtonNamesTheReviewTabAndTheReviewLimit()
        {
            var probe = Common.SettingsDomain.Create<ButtonProbe>("ConfigurationStateFields", "Standalone, Tfs", "Review.Creation.Limit", "250");

            Assert.Equal(new[] { "torneTo.Web.ReviewManagement", "250", "login" }, probe.RequestReviewButton());
        }

        [Fact]
        public void OldCopilotButtonForwardsItsIdsUnderTheNamesTheAliceButtonTakes()
        {
            var controller = Controller("/VSOTorneTo4TFS/Copilot4DevOpsButton");

            var result = Assert.IsType<RedirectToRouteResult>(controller.Copilot4DevOpsButton("b1", "d1", "l1"));

            Assert.Equal("AliceGPTButton", result.RouteValues["action"]);
            Assert.Equal("b1", result.RouteValues["aliceButtonId"]);
            Assert.Equal("d1", result.RouteValues["aliceDialogId"]);
        }

        [Fact]
        public void FetchedWorkItemsReplaceTheirOlderCopiesAndComeFirst()
        {
            var controller = Controller("/VSOTorneTo4TFS/Index");
            controller.VSOWorkItemInfoCollection = Items(1, 2, 3);
            WorkItemInfoCollection fetched = Items(3, 4);
            fetched[0].WorkItemTitle = "new 3";

            ((IWIManagment)controller).AfterGetWorkItemByIds(fetched, null);

            Assert.Equal(new[] { 3, 4, 1, 2 }, controller.VSOWorkItemInfoCollection.Select(w => w.WorkItemId));
            Assert.Equal("new 3", controller.VSOWorkItemInfoCollection[0].WorkItemTitle);
        }

        [Fact]
        public void SmartReportJobOfWorkItemIdsGoesToTheProjectService()
        {
            var controller = Controller("/Job/StartJob");
            string data = "{\"isQueryText\":\"false\",\"UiGuid\":\"g1\",\"reportPath\":\"r.xml\",\"cssPath\":\"r.css\",\"workItemUrl\":\"u\",\"workitemIds\":\"[5,6]\",\"wiql\":\"SELECT\"}";

            OperationResult result = controller.BeforeStartJob(data, "smartReport");

            var job = Assert.IsType<JobEventResult>(result.Tag);
            Assert.Equal(OperationStatusTypes.Success, result.OperationStatus);
            Assert.EndsWith("/Services/ProjectService.svc/workitem/smartreportbyworkitemId", job.JobUri);
            var param = CommonUtility.Deserialize<SmartReportParamCollection>(job.JobData);
            Assert.Equal(new[] { 5, 6 }, param.AllWorkItemIDs);
            Assert.Equal("SELECT", param.SmartReportQueryData);
            Assert.Equal("g1", controller.Request.Headers[BaseController.UI_GUID]);
        }

        [Fact]
        public void LicenceInformationAnswersFromTheSession()
        {
            var controller = Controller("/VSOTorneTo4TFS/GetLicenseInformation");
            controller.LicenseInformation = new LicenseInfo { AllowedFeatures = new List<string> { "torneTo.Web.Copilot4DevOpsLite" } };

            JObject answer = JObject.FromObject(controller.GetLicenseInformation().Data);

            Assert.Equal("True", (string)answer["IsCopilot4DevOpsLiteEnabled"]);
            Assert.Contains("torneTo.Web.Copilot4DevOpsLite", (string)answer["LicenseInformation"]);
        }

        [Fact]
        public void TestPlanCopyIsRefusedWithoutTheTestManagementFeature()
        {
            var controller = Controller("/VSOTorneTo4TFS/CopyTestPlan");
            controller.LicenseInformation = new LicenseInfo { AllowedFeatures = new List<string> { "torneTo.Web.Baseline" } };

            OperationResult result = controller.CopyTestPlan(new CopyTestPlanParam());

            Assert.Equal("You are not allowed to use this feature. Please contact your administrator.", result.Message);
            Assert.Null(result.Tag);
        }
    }
}
