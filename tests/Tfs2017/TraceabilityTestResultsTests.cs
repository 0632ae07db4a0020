using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Tfs2017
{
    /// <summary>The test results that 010's type matrix (QueryRunnerForTraceability) sends beside its grid.</summary>
    public class TraceabilityTestResultsTests
    {
        [Fact]
        public void StoryRowHoldsTheResultOfEachOfItsTestCases()
        {
            var project = Tfs2017ClientTests.Connect(out _).Project;
            int story = Tfs2017ClientTests.Id("User signs in with a password"), tc1 = Tfs2017ClientTests.Id("Sign in with a valid password"), tc2 = Tfs2017ClientTests.Id("Sign in with a wrong password");
            var grid = project.GetTraceabilityDataSource(new TraceabilityMatrixCustomeFields { rowWIType = "User Story", colWIType = "Test Case", linkTypes = new List<string> { "Microsoft.VSTS.Common.TestedBy-Forward" },
                areaOperator = "Under", areaPath = "SampleProject", iterationOperator = "Under", iterationPath = "SampleProject" });
            // Keyed by test case: the order of the ids in the results' query makes no difference.
            var results = grid.testResults.Where(r => r.LinkedWorkItemId == story).ToDictionary(r => r.TestCaseID, r => string.Join(",", r.TestResults.Select(t => t.Outcome)));
            Assert.Equal(new Dictionary<int, string> { [tc1] = "Passed", [tc2] = "Failed" }, results);
        }
    }
}
