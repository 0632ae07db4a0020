/*
 * Fetch builds one work item query for the project's test plans and completes it through
 * VirtualWorkItemFactory.GetAreaIterationPath, using the escaped project name and the definition.
 * It adds an id filter when the definition names ids, runs the query through the WIProject and
 * turns each plan into a VirtualWorkItem. PopulateProperties fills each item's properties from the
 * fields the definition lists. The finished list is stored on the shared VirtualDataCache, so
 * later plan fetches on that cache get the same list instance without querying again.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Fetcher for Test Plan items: the project's test plan work items (or only the chosen ones)
    /// become the top nodes of the virtual tree; suites and runs hang below them.
    /// </summary>
    internal class VTestPlanFetcher : IVirtualWorkItemFetcher
    {
        /// <summary>
        /// Selects only Test Plan work items whose state is not empty; the text is handed to
        /// GetAreaIterationPath before it is run, never run as it stands.
        /// </summary>
        private const string planQuery = "SELECT [System.Id],[System.WorkItemType],[System.Title],[System.AssignedTo],[System.State],[System.Tags] FROM workitems WHERE [System.TeamProject] = '@project' AND [System.WorkItemType] = 'Test Plan' AND [System.State] <> ''";

        /// <summary>
        /// Read by Fetch and PopulateProperties on every call, so replacing it through Definition
        /// changes the next query and the properties read.
        /// </summary>
        private VirtualWorkItemDefinition definition;
        private WIProject _wiProject;
        private List<VirtualWorkItemDefinition> _children;

        public VTestPlanFetcher(VirtualWorkItemDefinition definition, WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }

        /// <summary>
        /// Plans already fetched in this operation are reused. Errors are logged and an empty list
        /// is returned.
        /// </summary>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random, DateTimePatternInfo dateTimePatternInfo = null)
        {
            DebugLogger.LogStart("VTestPlanFetcher", "Fetch");
            if (parentFetcher != null)
            {
                // A null parentFetcher keeps the parent set by an earlier call.
                ParentFetcher = parentFetcher;
            }
            List<VirtualWorkItem> virtualItems = new List<VirtualWorkItem>();
            try
            {
                // The cached list is the same instance each time; items changed later, such as
                // plans whose Links the run fetcher extends, come back changed.
                if (virtualData.PlanVirtualWorkitems != null)
                {
                    return virtualData.PlanVirtualWorkitems;
                }
                // Doubling single quotes keeps the name inside a quoted query literal, e.g. Team's
                // becomes Team''s.
                string queryString = VirtualWorkItemFactory.GetAreaIterationPath(planQuery, _wiProject.Name.Replace("'", "''"), definition);
                if (definition.Ids != null && definition.Ids.Count > 0)
                {
                    // For example, Ids 12 and 40 append " AND [System.Id] IN (12,40)".
                    queryString += " AND [System.Id] IN (" + string.Join(",", definition.Ids) + ")";
                }
                // A null result leaves the list empty, and that empty list is still cached below.
                List<IWorkItem> plans = _wiProject.RunFlatQuery(queryString, false);
                if (plans != null)
                {
                    foreach (IWorkItem plan in plans)
                    {
                        virtualItems.Add(new VirtualWorkItem
                        {
                            Id = plan.Id.ToString(),
                            Title = plan.Title,
                            VType = "Test Plan",
                            VirtualProperties = PopulateProperties(plan)
                        });
                    }
                }
                // Reached only when nothing threw, so a failed query is tried again by the next
                // call, while an empty result is kept.
                virtualData.PlanVirtualWorkitems = virtualItems;
            }
            catch (Exception ex)
            {
                // The items built before the failure are returned but not cached.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VTestPlanFetcher", "Fetch");
            return virtualItems;
        }

        /// <summary>
        /// Reads the definition's fields from a plan work item; a null value becomes an empty
        /// string and a missing field is skipped.
        /// </summary>
        private List<VirtualProperty> PopulateProperties(IWorkItem workItem)
        {
            List<VirtualProperty> virtualProperties = new List<VirtualProperty>();
            // With no field names the item gets no properties; otherwise they follow the order of
            // VProperties.
            foreach (string field in definition.VProperties ?? new List<string>())
            {
                try
                {
                    // Any exception while reading one field skips only that field; the rest are
                    // still read.
                    IField helper = workItem.Fields[field];
                    virtualProperties.Add(new VirtualProperty
                    {
                        Name = helper.Name,
                        ReferenceName = helper.ReferenceName,
                        FieldType = helper.FieldDataType,
                        Value = helper.Value == null ? string.Empty : helper.Value.ToString(),
                        IsHtml = helper.IsHtml
                    });
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return virtualProperties;
        }

        public VirtualWorkItemDefinition Definition { get => definition; set => definition = value; }
        public List<VirtualWorkItemDefinition> ChildrenDefinition { get => _children; set => _children = value; }
        public object ChildData { get; set; }
        public object ParentData { get; set; }
        /// <summary>
        /// Set by Fetch only from a non-null argument; ChildData, ParentData and Children are left
        /// to other code.
        /// </summary>
        public IVirtualWorkItemFetcher ParentFetcher { get; set; }
        public List<IVirtualWorkItemFetcher> Children { get; set; }
    }
}
