using Integration.TFS.TFSVSO.Classes;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Base of the REST query runners: the project, the client parameters, the link types and the
    /// signed-in user, with the WIQL and paging helpers the runners share.
    /// </summary>
    internal abstract class VsoQueryRunner
    {
        private const int CONST_PAGE_SIZE = 200;
        protected WITrackingHttpClientParam mWiTrackingHttpClientParam;
        protected VsoWIProject _wiProject;
        protected IDictionary<string, WorkItemRelationType> mRelationTypes;
        protected ILoggedInUserInfo mUserInfo;

        protected VsoQueryRunner(WITrackingHttpClientParam wiTrackingHttpClientParam, VsoWIProject wiProject, IDictionary<string, WorkItemRelationType> relationTypes, ILoggedInUserInfo userInfo)
        {
            mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            _wiProject = wiProject;
            mRelationTypes = relationTypes;
            mUserInfo = userInfo;
        }

        protected VsoWIProject WiProject => _wiProject;

        protected WorkItemTrackingHttpClient NewClient() => new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));

        /// <summary>Fetches the work items 200 ids per request, in the order of the ids.</summary>
        protected List<WorkItem> GetWorkItemsPageWise(List<int> workItemIds, WorkItemExpand expand = WorkItemExpand.None)
        {
            DebugLogger.LogStart("VsoQueryRunner", "GetWorkItemsPageWise");
            var composed = new List<WorkItem>();
            try
            {
                var client = NewClient();
                for (int i = 0; i < workItemIds.Count; i += CONST_PAGE_SIZE)
                    composed.AddRange(client.GetWorkItemsAsync(workItemIds.GetRange(i, Math.Min(CONST_PAGE_SIZE, workItemIds.Count - i)), null, null, expand, WorkItemErrorPolicy.Omit).Result.Where(w => w != null));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("VsoQueryRunner", "GetWorkItemsPageWise");
            return composed;
        }

        /// <summary>The items are chosen by the ids alone; the wiql and variables are not used.</summary>
        protected List<WorkItem> RunFlatQuery(string wiql, Dictionary<string, string> variables, List<int> ids)
        {
            return GetWorkItemsPageWise(ids.Distinct().ToList(), WorkItemExpand.All);
        }

        /// <summary>The ids a stored query returns: the items of a flat query, the link targets of a link query.</summary>
        protected List<int> GetWorkItemIdsFromQueryGuid(Guid queryGuid)
        {
            var workItemIds = new List<int>();
            try
            {
                var query = NewClient().QueryByIdAsync(_wiProject.TeamProjectInternal.Id, queryGuid).Result;
                if (query == null)
                {
                    throw new Exception("Unable to get Query having GUID: " + queryGuid);
                }
                workItemIds = query.QueryType == QueryType.Flat
                    ? query.WorkItems.Select(w => w.Id).Distinct().ToList()
                    : query.WorkItemRelations.Where(w => w.Target != null).Select(w => w.Target.Id).Distinct().ToList();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return workItemIds;
        }

        /// <summary>Runs a link query whose @ids placeholder takes the ids 200 at a time, and joins the links.</summary>
        protected List<WorkItemLink> RunLinkQueryInChuncks(List<int> ids, string queryString)
        {
            var links = new List<WorkItemLink>();
            var client = NewClient();
            for (int i = 0; i < ids.Count; i += CONST_PAGE_SIZE)
            {
                var chunk = string.Join(",", ids.GetRange(i, Math.Min(CONST_PAGE_SIZE, ids.Count - i)));
                var result = client.QueryByWiqlAsync(new Wiql { Query = queryString.Replace("@ids", chunk) }, _wiProject.TeamProjectInternal.Id).Result;
                if (result.WorkItemRelations != null)
                {
                    links.AddRange(result.WorkItemRelations);
                }
            }
            return links;
        }
    }

    internal partial class VsoQueryRunnerForTraceability
    {
        /// <summary>
        /// Builds the matrix row of a link target that is not cached yet: the target is read with its
        /// relations, and its fields are shown as the query configuration that lists it names them.
        /// </summary>
        private HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModelForQueryBased(List<HorizontalMatrixQueryBasedTypeField> customFieldListForQuery, WorkItemLink link, VssCredentials credentials, string dateTimeFormat, float tzoffset, bool isTimeStampShow)
        {
            var workItem = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, credentials).GetWorkItemAsync(link.Target.Id, expand: WorkItemExpand.All).Result;
            var wiType = workItem.Fields["System.WorkItemType"].ToString();
            var customField = customFieldListForQuery?.FirstOrDefault(f => f.WorkItemIds != null && f.WorkItemIds.Contains(link.Target.Id)) ?? customFieldListForQuery?.FirstOrDefault();
            return ConvertToHorizontalMatrixWIModel(workItem, _wiProject.GetWorkItemFields(wiType), customField?.CustomFields, dateTimeFormat, tzoffset, isTimeStampShow);
        }

        /// <summary>"columns:rows": how many items of the column and of the row type lie in the matrix's area and iteration.</summary>
        internal string GetQueryCountForWIType(TraceabilityMatrixCustomeFields tmCustomFields)
        {
            string areaIterationClause = GetTmAreaIterationClause(tmCustomFields);
            int Count(string wiType) => NewClient().QueryByWiqlAsync(new Wiql { Query = CreateQueryString(false, null, wiType, string.Empty, null, areaIterationClause, true) }, _wiProject.TeamProjectInternal.Id).Result.WorkItems.Count();
            return Count(tmCustomFields.colWIType) + ":" + Count(tmCustomFields.rowWIType);
        }
    }
}
