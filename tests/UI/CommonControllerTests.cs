using System.Collections.Specialized;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using torneTo.Web.UI.Controllers;
using Xunit;

namespace torneTo.Tests.UI
{
    public class CommonControllerTests
    {
        /// <summary>Posts the baseline form (label, module, selected items, description) to Common/CreateBaseline.</summary>
        private static JObject CreateBaseline(string param)
        {
            var controller = UiTestContext.WithRequest(new CommonController(), "/Common/CreateBaseline");
            NameValueCollection form = controller.Request.Form;
            form["label"] = "Release 1";
            form["componentName"] = "torneToWebBaseline";
            form["baselineCreationRevisionState"] = "CreateBaselineWithLatestRevision";
            form["addHyperlinkInWorkItem"] = "false";
            form["baselineWorkItemRevisionChanged"] = "false";
            form["param"] = param;
            return JObject.FromObject(Assert.IsType<JsonResult>(controller.CreateBaseline()).Data);
        }

        [Fact]
        public void BaselineWithScriptInItsDescriptionIsRefused()
        {
            // The description arrives entity-encoded twice; the check sees the real tag.
            JObject answer = CreateBaseline("{\"selectedWorkItems\":[1,2],\"htmlDescription\":\"&amp;lt;script&amp;gt;alert(1)&amp;lt;/script&amp;gt;\"}");

            Assert.False((bool)answer["success"]);
            Assert.False((bool)answer["baselineCreated"]);
            Assert.Contains("unsafe or malicious HTML", (string)answer["message"]);
        }

        [Fact]
        public void BaselineOfNoWorkItemsIsRefused()
        {
            JObject answer = CreateBaseline("{\"selectedWorkItems\":[],\"htmlDescription\":\"<p>Notes</p>\"}");

            Assert.False((bool)answer["success"]);
            Assert.Equal("Select any work item before creating baseline.", (string)answer["message"]);
        }
    }
}
