/*
 * Checks that CompareWorkItems, with the services app unreachable, still answers success and
 * reports the work item as deleted at the requested revision. It points the ServiceAddress setting
 * at a loopback port that was free a moment earlier.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    public class CommonControllerComparisonTests
    {
        [Fact]
        public void AWorkItemTheServiceCannotGiveIsAnsweredAsDeleted()
        {
            // The services app is down: nothing listens where the setting points.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the operating system pick a free port; reading that port and then
            // stopping the listener leaves an address where nothing listens.
            probe.Start();
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // AppSettings is read-only; setting the non-public IsReadOnly flag to false lets the
            // test overwrite ServiceAddress.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings["ServiceAddress"] = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var controller = UiTestContext.WithRequest(new CommonController(), "/Common/CompareWorkItems");
            var panel = new WorkItemPanelItemsInfo { FirstWorkItemId = 7, FirstWorkItemRevisionId = 3, SecondWorkItemId = 7, SecondWorkItemRevisionId = 3 };

            // .Result blocks until the action's task completes; JObject.FromObject lets the
            // anonymous Data be read by property name.
            JObject answer = JObject.FromObject(controller.CompareWorkItems(panel).Result.Data);

            Assert.True((bool)answer["success"]);
            Assert.True((bool)answer["workItemPanelComparedItem"]["WorkItemDeleted"]);
            // The revision number echoes FirstWorkItemRevisionId, 3, even though the item could
            // not be fetched.
            Assert.Equal(3, (int)answer["workItemPanelComparedItem"]["RevisionNumber"]);
        }
    }
}
