/*
 * Writes a temporary smart-report template and a stylesheet. It then asks a ProjectRepository,
 * connected as BaselineRepositoryTests.Connect does, for the HTML report of work items 1 and 2,
 * and expects titles from the linked items in the HTML.
 */
using System.Collections.Generic;
using System.IO;
using torneTo.BAL;
using Xunit;

namespace torneTo.Tests.BAL
{
    /// <summary>The smart report of chosen work items, their links walked as the template's levels say (a Parent level back up included).</summary>
    public class SmartReportByWorkItemIdTests
    {
        [Fact]
        public void ReportOfAFeatureAndItsStoryShowsTheFeatureWithItsStories()
        {
            string template = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".xml");
            const string title = "<Property refName=\"System.Title\" label=\"Title\"/>";
            // The levels are Feature, then its Child user stories, each story's Parent feature and
            // its Child tasks. Every level shows System.Title.
            File.WriteAllText(template, "<SmartReport><WorkItem type=\"Feature\">" + title + "<WorkItem type=\"User Story\" linkTypes=\"Child\">" + title +
                "<WorkItem type=\"Feature\" linkTypes=\"Parent\">" + title + "</WorkItem><WorkItem type=\"Task\" linkTypes=\"Child\">" + title + "</WorkItem></WorkItem></WorkItem></SmartReport>");
            // The stylesheet has the template's name with a .css extension and sits next to it.
            File.WriteAllText(Path.ChangeExtension(template, ".css"), "td { color: black; }");

            string html = new ProjectRepository(BaselineRepositoryTests.Connect()).GetSmartReportHtmlByWorkItemId(new List<int> { 1, 2 }, template, Path.ChangeExtension(template, ".css"), "http://127.0.0.1/wi/");

            // These titles come from the work items the connected server holds for ids 1 and 2 and
            // their links.
            Assert.Contains("Sign-in", html);
            Assert.Contains("User resets the password", html);
        }
    }
}
