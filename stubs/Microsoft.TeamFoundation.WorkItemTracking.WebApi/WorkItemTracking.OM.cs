// Stands in for more of Microsoft.TeamFoundation.WorkItemTracking.WebApi, the part the TFS 2017 client (010) calls:
// a type's field instances and icon, the updates of a work item by project, and $batch updates, on the
// AzureDevOpsStandIn store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi.Patch.Json;

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models
{
    public class WorkItemIcon { public string Id { get; set; } public string Url { get; set; } }
    public partial class WorkItemType { public WorkItemIcon Icon { get; set; } }
    /// <summary>One request of a $batch call: an update of one work item by a JSON patch document.</summary>
    public class WitBatchRequest
    {
        public string Method { get; set; } public string Uri { get; set; } public IDictionary<string, string> Headers { get; set; } public string Body { get; set; }
        internal int Id; internal JsonPatchDocument Document; internal bool BypassRules;
    }
    public class WitBatchResponse { public int Code { get; set; } public IDictionary<string, string> Headers { get; set; } public string Body { get; set; } }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.WebApi
{
    public partial class WorkItemTrackingHttpClient
    {
        public Task<List<WorkItemTypeFieldInstance>> GetWorkItemTypeFieldsAsync(Guid project, string type, WorkItemTypeFieldsExpandLevel? expand = null, object userState = null) =>
            GetWorkItemTypeAsync(project, type, userState).ContinueWith(t => t.Result.Fields.ToList());
        public Task<List<WorkItem>> GetWorkItemsAsync(Guid project, IEnumerable<int> ids, IEnumerable<string> fields = null, DateTime? asOf = null, WorkItemExpand? expand = null, WorkItemErrorPolicy? errorPolicy = null, object userState = null) =>
            GetWorkItemsAsync(ids, fields, asOf, expand, errorPolicy, userState);
        public Task<List<WorkItemUpdate>> GetUpdatesAsync(Guid project, int id, int? top = null, int? skip = null, object userState = null) => GetUpdatesAsync(id, top, skip, userState);
        public Task<WorkItemUpdate> GetUpdateAsync(Guid project, int id, int updateNumber, object userState = null) => GetUpdateAsync(id, updateNumber, userState);
        public Task<WorkItemQueryResult> QueryByWiqlAsync(Wiql wiql, bool? timePrecision, int? top = null, object userState = null) => QueryByWiqlAsync(wiql, (string)null, timePrecision, top, userState);

        public WitBatchRequest CreateWorkItemBatchRequest(int id, JsonPatchDocument document, bool bypassRules, bool suppressNotifications) =>
            new WitBatchRequest { Method = "PATCH", Uri = "/_apis/wit/workItems/" + id + "?api-version=4.1", Headers = new Dictionary<string, string> { ["Content-Type"] = "application/json-patch+json" }, Body = Newtonsoft.Json.JsonConvert.SerializeObject(document), Id = id, Document = document, BypassRules = bypassRules };

        /// <summary>Runs each update in order; a failed one answers 400 (404 for a missing work item) with the error, the others 200.</summary>
        public Task<List<WitBatchResponse>> ExecuteBatchRequest(IEnumerable<WitBatchRequest> requests, object userState = null) => Task.Run(() => requests.Select(r =>
        {
            try { var w = UpdateWorkItemAsync(r.Document, r.Id, bypassRules: r.BypassRules).Result; return new WitBatchResponse { Code = 200, Body = Newtonsoft.Json.JsonConvert.SerializeObject(w) }; }
            catch (Exception e) { var m = (e.InnerException ?? e).Message; return new WitBatchResponse { Code = m.StartsWith("TF401232") ? 404 : 400, Body = m }; }
        }).ToList());
    }
}
