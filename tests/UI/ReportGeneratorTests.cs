/*
 * Builds a baseline comparison with one deleted work item and no second baseline, runs the report
 * generator's non-public report method through reflection, and checks that the resulting HTML
 * reports the item as missing from the current version.
 */
using System.Reflection;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.RequirementToolKit.Models;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>The UI's baseline difference report, written as HTML from a comparison result.</summary>
    public class ReportGeneratorTests
    {
        [Fact]
        public void AWorkItemDeletedSinceTheBaselineIsReportedAgainstTheCurrentVersion()
        {
            var title = new FieldComparisonResult { FieldName = "Title", FieldFirstValue = "User resets the password", FieldSecondValue = "" };
            var deleted = new BaselineWorkItemComparisonResult { FirstWorkItemId = 3, FirstRevisionNumber = 1, FirstWorkItemType = "User Story", FirstWorkItemTitle = "User resets the password",
                BaselineWorkItemComparisonStatus = WorkItemComparisonResultEnum.Deleted, BasicComparisonResult = new WorkItemBasicsComparisonResult { TitleFieldComparisonResult = title } };
            var generator = new ReportGenerator();
            generator.ReportGenerationParametersProp.ShowAllWorkItems = true;
            // Compared with the current version: there is no second baseline.
            generator.ReportGenerationParametersProp.BaselineComparisonResultProp = new BaselineComparisonResult
            {
                FirstBaseline = new Baseline { BaselineLabel = "Release 1", Properties = new BaselineProperties { CreatedBy = "Alice Admin", CreatedDate = "01/05/2026" }, WorkItemInfos = new WorkItemInfoCollection() },
                BaselineWorkItemComparisonResultList = new BaselineWorkItemComparisonResultCollection { deleted }
            };

            // GenerateReport is non-public and takes no arguments, so it is reached through
            // reflection and can work only from the parameters set on the generator above; its
            // string result is the report's HTML.
            string report = (string)typeof(ReportGenerator).GetMethod("GenerateReport", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(generator, null);

            // The expected text numbers the deleted item 2.1 and names the current version as the
            // other side, because no second baseline was given.
            Assert.Contains("2.1. Work Item 3 does not exist in Current Version", report);
        }
    }
}
