// Stands in for Microsoft.TeamFoundation.TestManagement.Client (TFS object model, test management):
// test cases and shared steps with their steps XML, plans, suites, points, configurations and results,
// read from the host stand-in's store. Queries ("SELECT * FROM X WHERE a IN (..) AND b = v") filter its records.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AzureDevOpsStandIn;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.TestManagement.Client
{
    public enum TestActionType { ValidateStep, ActionStep }
    public enum TestOutcome { Unspecified, None, Passed, Failed, Inconclusive, Timeout, Aborted, Blocked, NotExecuted, Warning, Error, NotApplicable, Paused, InProgress }
    public enum TestResultState { Unspecified, Pending, Queued, InProgress, Paused, Completed }
    public enum TestSuiteType { None, DynamicTestSuite, StaticTestSuite, RequirementTestSuite }

    /// <summary>Step text that may hold HTML: the cast gives the raw text, ToPlainText the text without tags.</summary>
    public class ParameterizedString
    {
        readonly string text;
        public ParameterizedString(string s) { text = s ?? ""; }
        public string ToPlainText() => System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
        public override string ToString() => text;
        public static explicit operator string(ParameterizedString p) => p?.text;
        public static implicit operator ParameterizedString(string s) => new ParameterizedString(s);
    }
    public class TestAttachmentLink { public string Name { get; set; } public string Uri { get; set; } public string Comment { get; set; } }
    public interface ITestAttachment { string Name { get; } Uri Uri { get; } string AttachmentType { get; } string Comment { get; } }
    class OmTestAttachment : ITestAttachment
    {
        public OmTestAttachment(string name, Uri uri) { Name = name; Uri = uri; }
        /// <summary>
        /// Every attachment here reports the fixed type "GeneralAttachment" and an empty Comment,
        /// whatever the file is. The real object model gives each attachment its own recorded type
        /// and comment.
        /// </summary>
        public string Name { get; } public Uri Uri { get; } public string AttachmentType => "GeneralAttachment"; public string Comment => "";
    }
    public interface ITestAction { int Id { get; } }
    public interface ITestStep : ITestAction
    {
        ParameterizedString Title { get; set; }
        ParameterizedString ExpectedResult { get; set; }
        TestActionType TestStepType { get; set; }
        IList<ITestAttachment> Attachments { get; }
        ITestAttachment CreateAttachment(string localPath);
    }
    public interface ISharedStepReference : ITestAction { int SharedStepId { get; set; } ISharedStep FindSharedStep(); }
    class OmTestStep : ITestStep
    {
        public int Id { get; set; }
        public ParameterizedString Title { get; set; } = "";
        public ParameterizedString ExpectedResult { get; set; } = "";
        public TestActionType TestStepType { get; set; }
        public IList<ITestAttachment> Attachments { get; } = new List<ITestAttachment>();
        public ITestAttachment CreateAttachment(string localPath) => new OmTestAttachment(System.IO.Path.GetFileName(localPath), new Uri(new Uri(System.IO.Path.GetFullPath(localPath)).AbsoluteUri));
    }
    class OmSharedStepReference : ISharedStepReference
    {
        internal ITestManagementTeamProject Project;
        public int Id { get; set; }
        public int SharedStepId { get; set; }
        public ISharedStep FindSharedStep() => Project?.SharedSteps.Find(SharedStepId);
    }
    public class TestActionCollection : List<ITestAction> { }

    /// <summary>What test cases and shared steps share: a work item and its steps.</summary>
    public interface ITestBase
    {
        int Id { get; }
        string Title { get; set; }
        int Revision { get; }
        WorkItem WorkItem { get; }
        TestActionCollection Actions { get; }
        void LoadActions(string xml, IList<TestAttachmentLink> attachments);
        ITestStep CreateTestStep();
        ISharedStepReference CreateSharedStepReference();
        void Save();
    }
    public interface ITestCase : ITestBase { System.Data.DataTable DefaultTableReadOnly { get; } }
    public interface ITestCase2 : ITestCase { bool ReferencesSharedParameterDataSet { get; } int DefaultSharedParameterDataSetWorkItemId { get; } }
    public interface ITestCase3 : ITestCase2 { ISharedParameterDataSet DefaultSharedParameterDataSet { get; } }
    public interface ISharedStep : ITestBase { }
    public interface ISharedParameterDataSet { string Title { get; } IList<string> ParameterNames { get; } }

    class OmTestBase : ITestCase3, ISharedStep
    {
        internal ITestManagementTeamProject Project;
        public OmTestBase(WorkItem wi, ITestManagementTeamProject p = null) { WorkItem = wi; Project = p; if (wi?[StepsField] is string xml) LoadActions(xml, null); }
        const string StepsField = "Microsoft.VSTS.TCM.Steps";
        public WorkItem WorkItem { get; }
        public int Id => WorkItem?.Id ?? 0;
        public int Revision => WorkItem?.Rev ?? 0;
        public string Title { get => WorkItem?.Title; set { if (WorkItem != null) WorkItem.Title = value; } }
        public TestActionCollection Actions { get; } = new TestActionCollection();
        /// <summary>The test case's parameter values: one column per parameter, one row per iteration (none in the store's test cases).</summary>
        public System.Data.DataTable DefaultTableReadOnly => new System.Data.DataTable();
        /// <summary>
        /// These three members are fixed in this stub: false, -1 and null. So no test case ever
        /// references a shared parameter data set. The real test case reads this link from its own
        /// fields.
        /// </summary>
        public bool ReferencesSharedParameterDataSet => false;
        public int DefaultSharedParameterDataSetWorkItemId => -1;
        public ISharedParameterDataSet DefaultSharedParameterDataSet => null;
        /// <summary>Reads the steps XML: &lt;step&gt; elements with their two texts, &lt;compref ref="id"&gt; for shared steps.</summary>
        public void LoadActions(string xml, IList<TestAttachmentLink> attachments)
        {
            Actions.Clear();
            if (string.IsNullOrWhiteSpace(xml)) return;
            foreach (var e in XElement.Parse(xml).Elements())
            {
                int.TryParse((string)e.Attribute("id"), out var id);
                if (e.Name.LocalName == "compref") Actions.Add(new OmSharedStepReference { Id = id, SharedStepId = int.Parse((string)e.Attribute("ref")), Project = Project });
                else if (e.Name.LocalName == "step")
                {
                    var s = e.Elements("parameterizedString").Select(x => x.Value).ToList();
                    var step = new OmTestStep { Id = id, Title = s.ElementAtOrDefault(0) ?? "", ExpectedResult = s.ElementAtOrDefault(1) ?? "", TestStepType = (string)e.Attribute("type") == "ActionStep" ? TestActionType.ActionStep : TestActionType.ValidateStep };
                    foreach (var a in attachments ?? new TestAttachmentLink[0])
                        if (a.Comment == "[OmTestStep=" + id + "]:") step.Attachments.Add(new OmTestAttachment(a.Name, new Uri(a.Uri)));
                    Actions.Add(step);
                }
            }
        }
        public ITestStep CreateTestStep() => new OmTestStep { Id = Actions.Select(a => a.Id).DefaultIfEmpty(1).Max() + 1 };
        public ISharedStepReference CreateSharedStepReference() => new OmSharedStepReference { Id = Actions.Select(a => a.Id).DefaultIfEmpty(1).Max() + 1, Project = Project };
        /// <summary>Writes the actions back as steps XML into the work item and saves it.</summary>
        public void Save()
        {
            int n = 1;
            var x = new XElement("steps", new XAttribute("id", 0), Actions.Select(a => a is ISharedStepReference r
                ? new XElement("compref", new XAttribute("id", ++n), new XAttribute("ref", r.SharedStepId))
                : new XElement("step", new XAttribute("id", ++n), new XAttribute("type", ((ITestStep)a).TestStepType),
                    new XElement("parameterizedString", new XAttribute("isformatted", "true"), ((ITestStep)a).Title.ToString()),
                    new XElement("parameterizedString", new XAttribute("isformatted", "true"), ((ITestStep)a).ExpectedResult.ToString()), new XElement("description"))));
            x.SetAttributeValue("last", n);
            WorkItem[StepsField] = x.ToString(SaveOptions.DisableFormatting);
            WorkItem.Save();
        }
    }
    public class TestBaseHelper { public ITestBase Create() => new OmTestBase(null); }

    public interface ITestManagementService { ITestManagementTeamProject GetTeamProject(string projectName); ITestManagementTeamProject GetTeamProject(Project project); }
    class OmTestManagementService : ITestManagementService
    {
        readonly TfsTeamProjectCollection tpc;
        public OmTestManagementService(TfsTeamProjectCollection c) { tpc = c; }
        public ITestManagementTeamProject GetTeamProject(string name) => new OmTestManagementTeamProject(tpc, name);
        public ITestManagementTeamProject GetTeamProject(Project p) => GetTeamProject(p.Name);
    }
    public interface ITestManagementTeamProject
    {
        string TeamProjectName { get; }
        TestCaseHelper TestCases { get; }
        SharedStepHelper SharedSteps { get; }
        TestPlanHelper TestPlans { get; }
        TestSuiteHelper TestSuites { get; }
        TestResultHelper TestResults { get; }
        TestConfigurationHelper TestConfigurations { get; }
    }
    class OmTestManagementTeamProject : ITestManagementTeamProject
    {
        internal readonly TfsTeamProjectCollection Tpc; internal readonly WorkItemStore Wit;
        public OmTestManagementTeamProject(TfsTeamProjectCollection c, string name)
        {
            Tpc = c; TeamProjectName = name; Wit = c.GetService<WorkItemStore>();
            TestCases = new TestCaseHelper(this); SharedSteps = new SharedStepHelper(this); TestPlans = new TestPlanHelper(this);
            TestSuites = new TestSuiteHelper(this); TestResults = new TestResultHelper(this); TestConfigurations = new TestConfigurationHelper(this);
        }
        public string TeamProjectName { get; }
        internal HostStore S => Tpc.Store;
        public TestCaseHelper TestCases { get; } public SharedStepHelper SharedSteps { get; } public TestPlanHelper TestPlans { get; }
        public TestSuiteHelper TestSuites { get; } public TestResultHelper TestResults { get; } public TestConfigurationHelper TestConfigurations { get; }
        internal OmTestBase Base(WorkItem w) => new OmTestBase(w, this);
    }

    /// <summary>The WHERE clause of a test management query: conditions "Field IN (..)" or "Field = v" joined by AND,
    /// ended by GROUP BY or ORDER BY; GroupBy names the field of "GROUP BY [Field]" (lower case), or null.</summary>
    static class TcmQuery
    {
        public static bool Match(string query, Func<string, object> field)
        {
            var m = Regex.Match(query, @"\bwhere\b(.*?)(\b(group|order)\s+by\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) return true;
            foreach (var cond in Regex.Split(m.Groups[1].Value, @"\band\b", RegexOptions.IgnoreCase))
            {
                var c = Regex.Match(cond.Trim(), @"^\[?(\w+)\]?\s*(in|=|<>)\s*\(?(.*?)\)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!c.Success) continue;
                var vals = c.Groups[3].Value.Split(',').Select(v => v.Trim().Trim('\'')).ToList();
                var have = Convert.ToString(field(c.Groups[1].Value.ToLowerInvariant()));
                var hit = vals.Any(v => string.Equals(v, have, StringComparison.OrdinalIgnoreCase));
                if (hit == (c.Groups[2].Value == "<>")) return false;
            }
            return true;
        }
        public static string GroupBy(string query) => Regex.Match(query, @"\bgroup\s+by\s+\[?(\w+)\]?", RegexOptions.IgnoreCase) is var m && m.Success ? m.Groups[1].Value.ToLowerInvariant() : null;
    }
    public abstract class HelperBase { internal OmTestManagementTeamProject P; }
    public class TestCaseHelper : HelperBase
    {
        internal TestCaseHelper(OmTestManagementTeamProject p) { P = p; }
        public ITestCase Find(int id) => P.Base(P.Wit.GetWorkItem(id));
        public ITestCase Find(int id, int revision) => P.Base(P.Wit.GetWorkItem(id, revision));
        /// <summary>Test cases of the work item query (WIQL, or "SELECT * FROM WorkItem WHERE Id IN (..)").</summary>
        public IEnumerable<ITestCase> Query(string query) => P.Wit.Query(Wiql(query)).Cast<WorkItem>().Select(w => (ITestCase)P.Base(w)).ToList();
        internal static string Wiql(string q) => Regex.Replace(Regex.Replace(q, @"from\s+workitems?\b", "FROM WorkItems", RegexOptions.IgnoreCase), @"\[?\bId\b\]?(?=\s*(in|=|desc|asc|$))", "[System.Id]", RegexOptions.IgnoreCase);
    }
    public class SharedStepHelper : HelperBase
    {
        internal SharedStepHelper(OmTestManagementTeamProject p) { P = p; }
        public ISharedStep Find(int id) => P.Base(P.Wit.GetWorkItem(id));
        public IEnumerable<ISharedStep> Query(string query) => P.Wit.Query(TestCaseHelper.Wiql(query)).Cast<WorkItem>().Select(w => (ISharedStep)P.Base(w)).ToList();
    }

    public interface ITestConfiguration { int Id { get; } string Name { get; } bool IsDefault { get; } }
    class OmTestConfiguration : ITestConfiguration { public int Id { get; set; } public string Name { get; set; } public bool IsDefault { get; set; } }
    public class TestConfigurationHelper : HelperBase
    {
        internal TestConfigurationHelper(OmTestManagementTeamProject p) { P = p; }
        public IList<ITestConfiguration> Query(string q) => P.S.TestConfigurations.Where(c => c.Project == P.TeamProjectName && TcmQuery.Match(q, f => f == "name" ? c.Name : f == "configurationid" || f == "id" ? c.Id : null))
            .Select(c => (ITestConfiguration)new OmTestConfiguration { Id = c.Id, Name = c.Name, IsDefault = c.IsDefault }).ToList();
    }

    public interface ITestPlan { int Id { get; } string Name { get; } string AreaPath { get; } string Iteration { get; } IStaticTestSuite RootSuite { get; } ITestPointCollection QueryTestPoints(string query); }
    public class ITestPlanCollection : List<ITestPlan> { }
    class OmTestPlan : ITestPlan
    {
        internal OmTestManagementTeamProject P; internal TestPlanRecord R;
        public int Id => R.Id; public string Name => R.Name; public string AreaPath => R.AreaPath; public string Iteration => R.Iteration;
        public IStaticTestSuite RootSuite => (IStaticTestSuite)P.TestSuites.Find(R.RootSuiteId);
        public ITestPointCollection QueryTestPoints(string q)
        {
            var c = new ITestPointCollection();
            c.AddRange(P.S.TestPoints.Where(t => t.PlanId == Id && TcmQuery.Match(q, f => f == "testcaseid" ? t.TestCaseId : f == "suiteid" ? t.SuiteId : f == "pointid" || f == "id" ? t.Id : f == "configurationid" ? t.ConfigurationId : null))
                .Select(t => (ITestPoint)new OmTestPoint { P = P, R = t, Plan = this }));
            return c;
        }
    }
    public class TestPlanHelper : HelperBase
    {
        internal TestPlanHelper(OmTestManagementTeamProject p) { P = p; }
        public ITestPlan Find(int id) => Query("SELECT * FROM OmTestPlan WHERE PlanId = " + id).FirstOrDefault();
        public ITestPlanCollection Query(string q)
        {
            var c = new ITestPlanCollection();
            c.AddRange(P.S.TestPlans.Where(t => t.Project == P.TeamProjectName && TcmQuery.Match(q, f => f == "planid" || f == "id" ? t.Id : f == "name" ? (object)t.Name : null)).Select(t => (ITestPlan)new OmTestPlan { P = P, R = t }));
            return c;
        }
    }

    public interface ITestSuiteBase { int Id { get; } string Title { get; } TestSuiteType TestSuiteType { get; } ITestPlan Plan { get; } IList<ITestCase> TestCases { get; } IList<ITestCase> AllTestCases { get; } }
    public interface IStaticTestSuite : ITestSuiteBase { IList<ITestSuiteBase> SubSuites { get; } }
    public interface IRequirementTestSuite : ITestSuiteBase { int RequirementId { get; } }
    public class ITestSuiteCollection : List<ITestSuiteBase> { }
    class OmTestSuite : IStaticTestSuite, IRequirementTestSuite
    {
        internal OmTestManagementTeamProject P; internal TestSuiteRecord R;
        public int Id => R.Id; public string Title => R.Name; public int RequirementId => R.RequirementId;
        public TestSuiteType TestSuiteType => Enum.TryParse<TestSuiteType>(R.SuiteType, out var t) ? t : TestSuiteType.StaticTestSuite;
        public ITestPlan Plan => P.TestPlans.Find(R.PlanId);
        public IList<ITestCase> TestCases => R.TestCaseIds.Select(i => P.TestCases.Find(i)).ToList();
        public IList<ITestCase> AllTestCases => TestCases.Concat(SubSuites.SelectMany(s => s.AllTestCases)).GroupBy(t => t.Id).Select(g => g.First()).ToList();
        public IList<ITestSuiteBase> SubSuites => P.S.TestSuites.Where(s => s.ParentId == Id && s.PlanId == R.PlanId).Select(s => (ITestSuiteBase)new OmTestSuite { P = P, R = s }).ToList();
    }
    public class TestSuiteHelper : HelperBase
    {
        internal TestSuiteHelper(OmTestManagementTeamProject p) { P = p; }
        public ITestSuiteBase Find(int id) => Query("SELECT * FROM OmTestSuite WHERE SuiteId = " + id).FirstOrDefault();
        public ITestSuiteCollection Query(string q)
        {
            var plans = new HashSet<int>(P.S.TestPlans.Where(p => p.Project == P.TeamProjectName).Select(p => p.Id));
            var c = new ITestSuiteCollection();
            c.AddRange(P.S.TestSuites.Where(s => plans.Contains(s.PlanId) && TcmQuery.Match(q, f => f == "requirementid" ? s.RequirementId : f == "suiteid" || f == "id" ? s.Id : f == "planid" ? s.PlanId : f == "title" ? (object)s.Name : null))
                .Select(s => (ITestSuiteBase)new OmTestSuite { P = P, R = s }));
            return c;
        }
    }

    public interface ITestPoint
    {
        int Id { get; } int TestCaseId { get; } int SuiteId { get; } int ConfigurationId { get; } string ConfigurationName { get; }
        ITestPlan Plan { get; } ITestCase TestCaseWorkItem { get; }
        int MostRecentRunId { get; } int MostRecentResultId { get; } TestOutcome MostRecentResultOutcome { get; } TestResultState MostRecentResultState { get; }
        ITestCaseResult MostRecentResult { get; }
    }
    public class ITestPointCollection : List<ITestPoint> { }
    class OmTestPoint : ITestPoint
    {
        internal OmTestManagementTeamProject P; internal TestPointRecord R;
        public ITestPlan Plan { get; internal set; }
        public int Id => R.Id; public int TestCaseId => R.TestCaseId; public int SuiteId => R.SuiteId; public int ConfigurationId => R.ConfigurationId;
        public string ConfigurationName => P.S.TestConfigurations.FirstOrDefault(c => c.Id == R.ConfigurationId)?.Name;
        public ITestCase TestCaseWorkItem => P.TestCases.Find(R.TestCaseId);
        public int MostRecentRunId => R.LastRunId; public int MostRecentResultId => R.LastResultId;
        public TestOutcome MostRecentResultOutcome => Enum.TryParse<TestOutcome>(R.Outcome, out var o) ? o : TestOutcome.Unspecified;
        /// <summary>
        /// In this stub the state depends only on whether the point has a last run: Completed if it
        /// does, Unspecified if not. The real test point reports the recorded state of its most
        /// recent result, which can also be pending or in progress.
        /// </summary>
        public TestResultState MostRecentResultState => R.LastRunId > 0 ? TestResultState.Completed : TestResultState.Unspecified;
        public ITestCaseResult MostRecentResult => P.S.TestResults.FirstOrDefault(r => r.Id == R.LastResultId) is TestResultRecord r ? new OmTestCaseResult { P = P, R = r } : null;
    }

    public class TestCaseResultIdentifier { public TestCaseResultIdentifier(int runId, int resultId) { TestRunId = runId; TestResultId = resultId; } public int TestRunId { get; } public int TestResultId { get; } }
    public interface ITestCaseResult
    {
        TestCaseResultIdentifier Id { get; }
        int TestRunId { get; } int TestResultId { get; } int TestPointId { get; } int TestCaseId { get; } int TestConfigurationId { get; } string TestConfigurationName { get; }
        TestOutcome Outcome { get; } TestResultState State { get; } bool IsFinished { get; } string BuildNumber { get; } string Comment { get; } DateTime DateCompleted { get; }
    }
    public class ITestCaseResultCollection : List<ITestCaseResult> { }
    class OmTestCaseResult : ITestCaseResult
    {
        internal OmTestManagementTeamProject P; internal TestResultRecord R;
        public TestCaseResultIdentifier Id => new TestCaseResultIdentifier(R.RunId, R.Id);
        public int TestRunId => R.RunId; public int TestResultId => R.Id; public int TestPointId => R.PointId; public int TestCaseId => R.TestCaseId;
        public int TestConfigurationId => R.ConfigurationId; public string TestConfigurationName => P.S.TestConfigurations.FirstOrDefault(c => c.Id == R.ConfigurationId)?.Name;
        public TestOutcome Outcome => Enum.TryParse<TestOutcome>(R.Outcome, out var o) ? o : TestOutcome.Unspecified;
        /// <summary>
        /// State is always Completed and IsFinished is always true in this stub, for every result.
        /// The real result reports its recorded state, so it can be unfinished.
        /// </summary>
        public TestResultState State => TestResultState.Completed; public bool IsFinished => true;
        public string BuildNumber => P.S.TestRuns.FirstOrDefault(r => r.Id == R.RunId)?.BuildNumber;
        public string Comment => R.Comment; public DateTime DateCompleted => R.CompletedDate.ToLocalTime();
    }
    public class TestResultHelper : HelperBase
    {
        internal TestResultHelper(OmTestManagementTeamProject p) { P = p; }
        /// <summary>Results newest first; with GROUP BY [Field], the newest of each value of the field.</summary>
        public ITestCaseResultCollection Query(string q)
        {
            var runs = new HashSet<int>(P.S.TestRuns.Where(r => r.Project == P.TeamProjectName).Select(r => r.Id));
            var c = new ITestCaseResultCollection(); var g = TcmQuery.GroupBy(q);
            Func<TestResultRecord, string, object> field = (r, f) => f == "testcaseid" ? r.TestCaseId : f == "testrunid" ? r.RunId : f == "testpointid" ? r.PointId : f == "outcome" ? (object)r.Outcome : null;
            c.AddRange(P.S.TestResults.Where(r => runs.Contains(r.RunId) && TcmQuery.Match(q, f => field(r, f)))
                .OrderByDescending(r => r.CompletedDate).GroupBy(r => g == null ? r.Id : field(r, g)).Select(x => x.First()).Select(r => (ITestCaseResult)new OmTestCaseResult { P = P, R = r }));
            return c;
        }
    }
}
