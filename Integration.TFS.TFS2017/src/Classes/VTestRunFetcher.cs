using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Fetcher for Test Run items: the project's test runs, or those of the parent plans, with
    /// their run fields as properties. The results fetcher below reads them by id.
    /// </summary>
    internal class VTestRunFetcher : IVirtualWorkItemFetcher
    {
        private VirtualWorkItemDefinition definition;
        private WIProject _wiProject;
        private List<VirtualWorkItemDefinition> _children;

        public VTestRunFetcher(VirtualWorkItemDefinition definition, WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }

        /// <summary>
        /// Under a plan fetcher each run is linked below its plan and the plans are returned; under
        /// another fetcher the runs follow its items; otherwise the runs are returned flat. Errors
        /// are logged and an empty list is returned.
        /// </summary>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random, DateTimePatternInfo dateTimePatternInfo = null)
        {
            DebugLogger.LogStart("VTestRunFetcher", "Fetch");
            if (parentFetcher != null)
            {
                ParentFetcher = parentFetcher;
            }
            List<VirtualWorkItem> virtualItems = new List<VirtualWorkItem>();
            try
            {
                List<TestRun> testRuns = _wiProject.TestManagementWebApiClient.GetTestRunsAsync(_wiProject.Id, includeRunDetails: true).Result;
                if (definition.Ids != null && definition.Ids.Count > 0)
                {
                    testRuns = testRuns.Where(run => definition.Ids.Contains(run.Id)).ToList();
                }
                List<VirtualWorkItem> plans = parentData as List<VirtualWorkItem>;
                if (plans != null && ParentFetcher != null && ParentFetcher.Definition.VType == VType.TestPlan)
                {
                    foreach (VirtualWorkItem plan in plans)
                    {
                        plan.Links = plan.Links ?? new List<VirtualWorkItem>();
                        plan.Links.AddRange(testRuns.Where(run => run.Plan != null && run.Plan.Id == plan.Id).Select(ToVirtualWorkItem));
                    }
                    virtualItems = plans;
                }
                else if (plans != null && ParentFetcher != null)
                {
                    // Below a suite the runs follow the parent's items in one list; the results
                    // fetcher splits them again and hangs each run under its suite.
                    virtualItems = plans.Concat(testRuns.Select(ToVirtualWorkItem)).ToList();
                }
                else
                {
                    virtualItems = testRuns.Select(ToVirtualWorkItem).ToList();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VTestRunFetcher", "Fetch");
            return virtualItems;
        }

        private VirtualWorkItem ToVirtualWorkItem(TestRun testRun)
        {
            var fields = new List<Tuple<string, string>>
            {
                new Tuple<string, string>("System.Id", testRun.Id.ToString()),
                new Tuple<string, string>("System.Title", testRun.Name),
                new Tuple<string, string>("System.State", testRun.State),
                new Tuple<string, string>("Start Date", testRun.StartedDate.ToString()),
                new Tuple<string, string>("Completed Date", testRun.CompletedDate.ToString()),
                new Tuple<string, string>("Total Test", testRun.TotalTests.ToString()),
                new Tuple<string, string>("Pass Test", testRun.PassedTests.ToString()),
                new Tuple<string, string>("Owner", testRun.Owner == null ? string.Empty : testRun.Owner.DisplayName)
            };
            return new VirtualWorkItem
            {
                Id = testRun.Id.ToString(),
                Title = testRun.Name,
                State = testRun.State,
                VType = "Test Run",
                VirtualProperties = fields.Select(f => new VirtualProperty { Name = f.Item1, ReferenceName = f.Item1, FieldType = "String", Value = f.Item2 }).ToList()
            };
        }

        public VirtualWorkItemDefinition Definition { get => definition; set => definition = value; }
        public List<VirtualWorkItemDefinition> ChildrenDefinition { get => _children; set => _children = value; }
        public object ChildData { get; set; }
        public object ParentData { get; set; }
        public IVirtualWorkItemFetcher ParentFetcher { get; set; }
        public List<IVirtualWorkItemFetcher> Children { get; set; }
    }
}
