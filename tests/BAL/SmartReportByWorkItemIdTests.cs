using System.Collections.Generic;
using System.IO;
using torneTo.BAL;
using torneTo.Web.Persistence;
using Xunit;

namespace torneTo.Tests.BAL
{
    /// <summary>The smart report of chosen work items, their links walked as the template's levels say (a Parent level back up included).</summary>
    public class SmartReportByWorkItemIdTests
    {
        private static IPersistenceServer Connect()
        {
            var settings = new Dictionary<string, object>
            {
                { "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection" }, { "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002" },
                { "SetProjectName", "SampleProject" }, { "ScRootFolder", "$/SampleProject" }, { "applicationfolder", "torneTo" },
                { "connectedteamfolder", "SampleProject Team" }, { "connectedteamguid", "5a1e0000-0000-0000-0000-000000000003" },
                { "collectionName", "DefaultCollection" }, { "collectionId", "5a1e0000-0000-0000-0000-000000000001" }
            };
            var credentials = new Dictionary<string, object> { { "CreUserName", "alice" }, { "CrePassword", "alice-pass" }, { "CreUserDomain", "SAMPLE" } };
            return (IPersistenceServer)PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, settings, credentials, Path.GetTempPath(), null, false, false).Tag;
        }

        [Fact]
        public void ReportOfAFeatureAndItsStoryShowsTheFeatureWithItsStories()
        {
            string template = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".xml");
            const string title = "<Property refName=\"System.Title\" label=\"Title\"/>";
            File.WriteAllText(template, "<SmartReport><WorkItem type=\"Feature\">" + title + "<WorkItem type=\"User Story\" linkTypes=\"Child\">" + title +
                "<WorkItem type=\"Feature\" linkTypes=\"Parent\">" + title + "</WorkItem><WorkItem type=\"Task\" linkTypes=\"Child\">" + title + "</WorkItem></WorkItem></WorkItem></SmartReport>");
            File.WriteAllText(Path.ChangeExtension(template, ".css"), "td { color: black; }");

            string html = new ProjectRepository(Connect()).GetSmartReportHtmlByWorkItemId(new List<int> { 1, 2 }, template, Path.ChangeExtension(template, ".css"), "http://127.0.0.1/wi/");

            Assert.Contains("Sign-in", html);
            Assert.Contains("User resets the password", html);
        }
    }
}
