using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Virtual work items over the REST clients, as 010's fetchers read them: the test plans, suites and test
    /// cases (work items on the host) and the test points, runs and results that the definition tree names,
    /// level by level. Points, runs and results become items of their own types ("Test Point", "Test Run",
    /// "Test Results") whose fields are the values read.
    /// </summary>
    internal partial class VsoWIProject
    {
        private readonly Dictionary<string, WorkItemType> mVirtualTypes = new Dictionary<string, WorkItemType>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Where an item of the tree sits: its plan, suite, test case, run and point (0: not fixed).</summary>
        private sealed class VScope
        {
            public int Plan, Suite, TestCase, Run, Point;
            public VScope With(Action<VScope> set) { var s = (VScope)MemberwiseClone(); set(s); return s; }
        }

        /// <summary>The known fields and, for a virtual item type, its own string fields.</summary>
        private List<WorkItemField> FieldsFor(WorkItemType type) => !mVirtualTypes.ContainsKey(type.Name) ? AllFields :
            AllFields.Concat(type.Fields.Where(i => !AllFields.Any(f => f.ReferenceName == i.ReferenceName)).Select(i => new WorkItemField { Name = i.Name, ReferenceName = i.ReferenceName, Type = FieldType.String })).ToList();

        /// <summary>
        /// The items of the definition tree below the plans and suites of ids (all of the project's when none),
        /// each item's children before it, as 010's VirtualWorkItemQueryRunner flattens them.
        /// </summary>
        public IList<IWorkItem> GetVirtuaItems(VirtualWorkItemDefinition virtualWorkItemDefinition, List<int> ids, bool isSkipTestCase = false, DateTimePatternInfo dateTimePatternInfo = null)
        {
            var items = new List<IWorkItem>();
            try
            {
                AddVirtualItems(virtualWorkItemDefinition, new VScope(), ids ?? new List<int>(), items);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return items;
        }

        private void AddVirtualItems(VirtualWorkItemDefinition definition, VScope scope, List<int> ids, List<IWorkItem> items)
        {
            foreach (var level in VirtualLevel(definition, scope, ids))
            {
                foreach (var child in definition.Children ?? new List<VirtualWorkItemDefinition>())
                {
                    AddVirtualItems(child, level.Item2, ids, items);
                }
                items.Add(level.Item1);
            }
        }

        private IWorkItem WorkItemById(int id) => Wrap(WorkItemClient.GetWorkItemAsync(id).Result);

        private IEnumerable<Microsoft.VisualStudio.Services.TestManagement.TestPlanning.WebApi.TestSuite> ScopeSuites(VScope s, List<int> ids) =>
            (s.Plan != 0 ? new List<int> { s.Plan } : PlanClient.GetTestPlansAsync(Id).Result.Select(p => p.Id).ToList())
                .SelectMany(p => PlanClient.GetTestSuitesForPlanAsync(Id, p).Result).Where(x => s.Suite != 0 ? x.Id == s.Suite : ids.Count == 0 || ids.Contains(x.Id));

        private IEnumerable<Microsoft.TeamFoundation.TestManagement.WebApi.TestCaseResult> ScopeResults(VScope s) =>
            (s.Run != 0 ? new List<int> { s.Run } : TestManagementClient.GetTestRunsAsync(Id, planId: s.Plan == 0 ? null : s.Plan).Result.Select(r => r.Id).ToList())
                .SelectMany(r => TestManagementClient.GetTestResultsAsync(Id, r).Result)
                .Where(r => (s.Suite == 0 || r.TestSuite?.Id == s.Suite.ToString()) && (s.Point == 0 || r.TestPoint?.Id == s.Point.ToString()) && (s.TestCase == 0 || r.TestCase?.Id == s.TestCase.ToString()));

        /// <summary>
        /// The items of one level of the tree within the scope, each with the scope of its children; points and
        /// results only of the definition's test configurations, when it names some.
        /// </summary>
        private IEnumerable<Tuple<IWorkItem, VScope>> VirtualLevel(VirtualWorkItemDefinition definition, VScope s, List<int> ids)
        {
            bool Chosen(int configuration) => definition.TestConfigs == null || definition.TestConfigs.Count == 0 || definition.TestConfigs.Contains(configuration);
            switch (definition.VType)
            {
                case VType.TestPlan:
                    return PlanClient.GetTestPlansAsync(Id).Result.Where(p => (s.Plan == 0 || p.Id == s.Plan) && (ids.Count == 0 || ids.Contains(p.Id)))
                        .Select(p => Tuple.Create(WorkItemById(p.Id), s.With(x => x.Plan = p.Id))).ToList();
                case VType.TestSuite:
                    return ScopeSuites(s, ids).Select(x => Tuple.Create(WorkItemById(x.Id), s.With(v => { v.Plan = x.Plan.Id; v.Suite = x.Id; }))).ToList();
                case VType.TestCase:
                    return ScopeSuites(s, ids).SelectMany(x => PlanClient.GetTestCaseListAsync(Id, x.Plan.Id, x.Id).Result.Select(c => Tuple.Create(WorkItemById(c.WorkItem.Id), s.With(v => { v.Plan = x.Plan.Id; v.Suite = x.Id; v.TestCase = c.WorkItem.Id; })))).ToList();
                case VType.TestPoints:
                    return ScopeSuites(s, ids).SelectMany(x => PlanClient.GetPointsListAsync(Id, x.Plan.Id, x.Id).Result).Where(p => (s.TestCase == 0 || p.testCaseReference.Id == s.TestCase) && Chosen(p.Configuration.Id))
                        .Select(p => Tuple.Create(Virtual("Test Point", p.Id, p.testCaseReference.Name, p.Results.State.ToString(), ("Outcome", p.Results.Outcome.ToString()), ("Tester", p.Tester?.DisplayName), ("Config Name", p.Configuration.Name),
                            ("Plan Id", p.TestPlan.Id), ("Suite Id", p.TestSuite.Id), ("Test Case Id", p.testCaseReference.Id), ("Build Number", p.Results.LastRunBuildNumber)),
                            s.With(v => { v.Plan = p.TestPlan.Id; v.Suite = p.TestSuite.Id; v.TestCase = p.testCaseReference.Id; v.Point = p.Id; }))).ToList();
                case VType.TestRun:
                    return TestManagementClient.GetTestRunsAsync(Id, planId: s.Plan == 0 ? null : s.Plan, includeRunDetails: true).Result.Where(r => s.Suite == 0 || ScopeResults(s.With(v => v.Run = r.Id)).Any())
                        .Select(r => Tuple.Create(Virtual("Test Run", r.Id, r.Name, r.State, ("Start Date", r.StartedDate), ("Completed Date", r.CompletedDate), ("Total Test", r.TotalTests), ("Pass Test", r.PassedTests), ("Owner", r.Owner?.DisplayName), ("Build Number", r.BuildNumber)),
                            s.With(v => v.Run = r.Id))).ToList();
                case VType.TestResults:
                    return ScopeResults(s).Where(r => r.Configuration == null || Chosen(int.Parse(r.Configuration.Id))).Select(r => Tuple.Create(Virtual("Test Results", r.Id, r.TestRun.Name + " / " + r.TestCaseTitle, r.State, ("Outcome", r.Outcome), ("Owner", r.Owner?.DisplayName), ("Run By", r.RunBy?.DisplayName), ("Comment", r.Comment),
                        ("Config Name", r.Configuration?.Name), ("Completed Date", r.CompletedDate), ("Plan Id", r.TestPlan?.Id), ("Suite Id", r.TestSuite?.Id), ("Test Case Id", r.TestCase?.Id), ("Test Point Id", r.TestPoint?.Id)), s)).ToList();
                default:
                    return Enumerable.Empty<Tuple<IWorkItem, VScope>>();
            }
        }

        /// <summary>An item of a virtual type: id, title, state and the given values as its fields.</summary>
        private IWorkItem Virtual(string type, int id, string title, string state, params (string, object)[] values)
        {
            var fields = new Dictionary<string, object> { ["System.Id"] = id, ["System.Title"] = title, ["System.State"] = state, ["System.WorkItemType"] = type, ["System.TeamProject"] = Name };
            foreach (var (name, value) in values)
            {
                fields[name] = value ?? string.Empty;
            }
            lock (mVirtualTypes)
            {
                if (!mVirtualTypes.TryGetValue(type, out var t))
                {
                    mVirtualTypes[type] = t = new WorkItemType { Name = type, ReferenceName = type.Replace(" ", ""), Description = type, XmlForm = "<FORM />", Fields = new List<WorkItemTypeFieldInstance>() };
                }
                foreach (var name in fields.Keys.Where(k => !t.Fields.Any(f => f.ReferenceName == k)))
                {
                    ((List<WorkItemTypeFieldInstance>)t.Fields).Add(new WorkItemTypeFieldInstance { Name = name, ReferenceName = name, Field = new WorkItemFieldReference { Name = name, ReferenceName = name } });
                }
            }
            return Wrap(new WorkItem { Id = id, Rev = 1, Fields = fields });
        }
    }
}
