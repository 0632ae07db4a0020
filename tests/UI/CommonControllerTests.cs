/*
 * Tests CommonController: baselines it refuses, the Word import rule-set tree read through a
 * hosted CommonService, and a virtual work item type added to the project's types. The two
 * baseline tests share CreateBaseline. It fills the request form with fixed fields plus the given
 * JSON param and reads the JsonResult's Data as JSON.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using torneTo.Tests.Services;
using torneTo.Web.Common.Entities;
using torneTo.Web.Services;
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
            // Assert.IsType fails the test unless the action returns a JsonResult; its anonymous
            // Data is turned into a JObject so it can be read by field name.
            return JObject.FromObject(Assert.IsType<JsonResult>(controller.CreateBaseline()).Data);
        }

        [Fact]
        public void BaselineWithScriptInItsDescriptionIsRefused()
        {
            // The description arrives entity-encoded twice; the check sees the real tag.
            JObject answer = CreateBaseline("{\"selectedWorkItems\":[1,2],\"htmlDescription\":\"&amp;lt;script&amp;gt;alert(1)&amp;lt;/script&amp;gt;\"}");

            // Both success and baselineCreated must be false, and the message must name the unsafe
            // HTML.
            Assert.False((bool)answer["success"]);
            Assert.False((bool)answer["baselineCreated"]);
            Assert.Contains("unsafe or malicious HTML", (string)answer["message"]);
        }

        /// <summary>The Word import dialog's rule-set tree, from CommonService's listing of the workspace's full paths: the default rule set and the user's own.</summary>
        [Fact]
        public void TheWordImportRuleSetTreeHoldsTheDefaultAndTheUsersRuleSets()
        {
            string token = ReviewManagementServiceTests.Connect();
            // A random eight-character suffix gives each run its own rule-set name, so an earlier
            // run's file cannot satisfy the check below.
            string saved = "Mine " + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                new WordImportService().UploadRulesetFile(new UploadFile { FileName = saved + ".xml", FileData = Encoding.UTF8.GetBytes("<RulesSets><Heading1 WiType=\"Feature\" Property=\"Title\"/></RulesSets>") });
            }
            finally
            {
                // HttpContext.Current is cleared even if the upload throws, so the later calls on
                // this thread start with no current context.
                HttpContext.Current = null;
            }
            // The using block disposes the hosted service once the assertions are done.
            using (var services = ServiceHttpTests.Host<CommonService, ICommonService>())
            {
                JArray tree = JArray.Parse(UiOverServices.For(services).WordImportRuleSets(token, "torneToWebSmartDocs"));

                // The tree must have exactly two top-level folders, in this order.
                Assert.Equal(new[] { "Default", "Smart Docs" }, tree.Select(folder => (string)folder["text"]));
                // Single() fails unless the Default folder holds exactly one rule set, named
                // "Basic".
                Assert.Equal("Basic", (string)tree[0]["children"].Single()["text"]);
                // The saved rule set is listed by its name without the ".xml" extension.
                Assert.Contains(tree[1]["children"], ruleSet => (string)ruleSet["text"] == saved);
            }
        }

        [Fact]
        public void ASingleVirtualWorkItemTypeIsListedWithTheProjectTypes()
        {
            var controller = UiTestContext.WithRequest(new CommonController(), "/Common/GetTFSProjectWorkitemTypes");
            // The project has one real type and no hidden ones, so the only other entry can come
            // from the argument.
            controller.TfsProjectInfo = new Web.UI.Models.TfsProjectInfo { WorkItemTypes = new[] { "Bug" }, HiddenWorkItemTypes = new string[0] };

            JObject answer = JObject.FromObject(controller.GetTFSProjectWorkitemTypes("Epic Group").Data);

            // The virtual type name passed to the action comes after the project's own types.
            Assert.Equal(new[] { "Bug", "Epic Group" }, answer["data"].Select(type => (string)type));
        }

        [Fact]
        public void BaselineOfNoWorkItemsIsRefused()
        {
            JObject answer = CreateBaseline("{\"selectedWorkItems\":[],\"htmlDescription\":\"<p>Notes</p>\"}");

            Assert.False((bool)answer["success"]);
            // With an empty selection, the action refuses with this exact message.
            Assert.Equal("Select any work item before creating baseline.", (string)answer["message"]);
        }
    }
}
