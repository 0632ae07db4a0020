/*
 * Declares delegate signatures, used within the traceability query runner, that build a
 * horizontal-matrix or traceability-grid work item model from one link read against the full link
 * list. Some signatures also narrow the result with custom-field or query-based type filters. A
 * mutable result holder carries a query run's state: original and updated query strings, source
 * and linked work item IDs, and the matrix data sources.
 */
namespace Integration.TFS.TFS2017.Implementation
{
    using Torrarix.TfsClients.Api;
    using torneTo.Web.Common;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using System.Collections.Generic;

    internal partial class QueryRunnerForTraceability : QueryRunner
    {
        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrix(List<WorkItemLinkInfo> workItemLinks, WorkItemLinkInfo linkInfo);

        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrixFilter(
            List<WorkItemLinkInfo> workItemLinks,
            WorkItemLinkInfo linkInfo,
            List<HorizontalMatrixCustomField> wilinkTypeFilter);

        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrixFilterForQueryBased(
            List<WorkItemLinkInfo> workItemLinks,
            WorkItemLinkInfo linkInfo,
            List<HorizontalMatrixQueryBasedTypeField> wilinkTypeFilter);

        /// <summary>
        /// Takes both filter lists at once, so custom-field and query-based type filtering can
        /// apply in one call.
        /// </summary>
        private delegate HorizontalMatrixWIModel DelegateForHorizontalMatrixQueryBasedTypeFilter(
            List<WorkItemLinkInfo> workItemLinks,
            WorkItemLinkInfo linkInfo,
            List<HorizontalMatrixCustomField> wilinkTypeFilter,
            List<HorizontalMatrixQueryBasedTypeField> wilinkTypeFilterForQueryBased);

        private delegate TraceabilityWIModel DelegateForTraceabilityGrid(List<WorkItemLinkInfo> workItemLinks, WorkItemLinkInfo linkInfo);

        private partial class QueryOutput
        {
            public HorizontalMatrixDataSource LinkedMatrixDataSource { get; set; }

            public string QueryString { get; set; }

            public List<string> WorkItemTypes { get; set; }

            public List<HorizontalMatrixCustomField> HmCustomFields { get; set; }

            public string UpdatedQueryString { get; set; }

            public HorizontalMatrixDataSource MatrixToReturn { get; set; }

            public Query QueryForWorkItemType { get; set; }

            public List<int> SourceWorkItemIDs { get; set; }

            public List<int> LinkedWorkItemIDs { get; set; }

            public bool IsSpecificWorkItems { get; set; }

            public List<HorizontalMatrixQueryBasedTypeField> HorizontalMatrixQueryBasedTypeFields { get; set; }

            public List<IWorkItem> WorkItems { get; set; }

            /// <summary>
            /// Only the flag is set here; every reference property stays null until a caller
            /// assigns it.
            /// </summary>
            public QueryOutput()
            {
                this.IsSpecificWorkItems = false;
            }

            /// <summary>
            /// Stores the query's work item collection and its link list as given, and starts with
            /// IsSpecificWorkItems false, as the parameterless constructor does.
            /// </summary>
            public QueryOutput(WorkItemCollection collection, List<WorkItemLinkInfo> workItemLinkInfos)
            {
                this.WorkItemCollection = collection;
                this.WorkItemLinkInfos = workItemLinkInfos;
                this.IsSpecificWorkItems = false;
            }
        }
    }
}
