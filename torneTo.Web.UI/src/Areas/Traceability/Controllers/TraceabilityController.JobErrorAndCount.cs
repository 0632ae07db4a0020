/*
 * Holds the traceability controller's handlers for background jobs that report an error, and its
 * async item count. JobError receives a job's JSON payload and the operation name. For Rename and
 * Move it reverts the matching cached item to its old name or path, then echoes the payload back.
 * GetTraceabilityCountAsync runs in two phases across calls. The first call queues a
 * hierarchy-loading job and records its id in Redis under a per-token key. Later calls poll that
 * job and count the traceability files once it has succeeded.
 */
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    using Common;
    using Common.Entities.JobManagement;

    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        /// <summary>
        /// Read once per controller instance from the application settings.
        /// </summary>
        private string mServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
        /// <summary>
        /// HTML mail body with the bracketed tokens [traceabilityname] and [traceabilitylink];
        /// nothing in this file fills them in.
        /// </summary>
        private string TRACEABILITY_SUCCESSFUL_GENERATION_EMAIL_CONTENT =
            "<div>" +
                   "<div style='padding-left: 15px;margin-bottom: 15px;'>" +
                       "Hi,<br><br>" +
                       "This is to notify that Traceability \"[traceabilityname]\" has been generated successfully. You can access it from the following link:" +                     
                   "</div>" +
                   "<p><a href =\"[traceabilitylink]\" style='font-size:150%;margin-left:13px;'>Open Traceability File</a></p>" +
                   "<p style = 'padding-left:15px;' > Thanks,</p>"+
               "</div>";
        /// <summary>
        /// Same layout as the generation mail, but the link token is [traceabilityfilelink] and
        /// points to an exported Excel file.
        /// </summary>
        private string TRACEABILITY_SUCCESSFUL_EXPORT_TO_EXCEL_CONTENT =
   "<div>" +
          "<div style='padding-left: 15px;margin-bottom: 15px;'>" +
              "Hi,<br><br>" +
              "This is to notify that Traceability \"[traceabilityname]\" has been generated successfully. You can download export to excel file from the following link:" +
          "</div>" +
          "<p><a href =\"[traceabilityfilelink]\" style='font-size:150%;margin-left:13px;'>Open Excel File</a></p>" +
          "<p style = 'padding-left:15px;' > Thanks,</p>" +
      "</div>";

        /// <summary>
        /// Returns Success even when the payload cannot be parsed or the operation name matches
        /// none of the cases; in those cases no JSON is attached.
        /// </summary>
        public OperationResult JobError(string data, string operation)
        {
            DebugLogger.LogDebug("TraceabilityController.JobError(): Start");
            var result = new OperationResult(OperationStatusTypes.Success);
            try
            {
                if (operation == "Rename")
                {
                    // The payload holds the path after the rename, so the cached item is found by
                    // RelServerPath rather than by its old value.
                    var rename = JsonConvert.DeserializeObject<Common.Entities.JobManagement.RenameJobData>(data);
                    var traceabilityCollection = TraceabilityInfoCollection;
                    if (traceabilityCollection != null)
                    {
                        var traceabilityiInfo = GetScItemByRelServerPath(rename.RelServerPath, traceabilityCollection);
                        if (traceabilityiInfo != null)
                        {
                            traceabilityiInfo.Name = rename.OldValue;
                            // Replace swaps every occurrence of NewValue in the path; e.g.
                            // NewValue "B", OldValue "A", path "/x/B" gives "/x/A".
                            traceabilityiInfo.RelServerPath = traceabilityiInfo.RelServerPath.Replace(rename.NewValue, rename.OldValue);
                            // Writes the changed collection back through the property so the
                            // restored entry is kept beyond this local reference.
                            TraceabilityInfoCollection = traceabilityCollection;
                        }
                    }
                    var renameResult = JsonConvert.SerializeObject(rename);
                    var jsonResult = Json(renameResult);
                    result = new OperationResult(OperationStatusTypes.Success, jsonResult);
                }
                else if (operation == "Delete")
                {
                    // Delete changes no cached state; the payload is only echoed back.
                    var del = JsonConvert.DeserializeObject<Common.Entities.JobManagement.DeleteJobData>(data);
                    var delResult = JsonConvert.SerializeObject(del);
                    var jsonResult = Json(delResult);
                    result = new OperationResult(OperationStatusTypes.Success, jsonResult);
                }
                if (operation == "Move")
                {
                    var move = JsonConvert.DeserializeObject<Common.Entities.JobManagement.MoveJobResult>(data);
                    var traceabilityCollection = TraceabilityInfoCollection;
                    if (traceabilityCollection != null)
                    {
                        // Looks up by the pre-move path, then maps the destination part of the
                        // path back to the origin; e.g. RelServerPath "/new", OldRelServerPath
                        // "/old" turns "/new/f" into "/old/f".
                        var traceabilityInfo = GetScItemByRelServerPath(move.OldRelServerPath, traceabilityCollection);
                        if (traceabilityInfo != null)
                        {
                            traceabilityInfo.RelServerPath = traceabilityInfo.RelServerPath.Replace(move.RelServerPath, move.OldRelServerPath);
                            TraceabilityInfoCollection = traceabilityCollection;
                        }
                    }
                    var moveResult = JsonConvert.SerializeObject(move);
                    var jsonResult = Json(moveResult);
                    result = new OperationResult(OperationStatusTypes.Success, jsonResult);
                }

            }
            catch (Exception)
            {

            }
            DebugLogger.LogDebug("TraceabilityController.JobError(): End");
            return result;
        }

        #region Async Methods
        /// <summary>
        /// Never awaits; the IsPending result tells the caller to ask again later until a count is
        /// available.
        /// </summary>
        private async Task<CountableComponentResult> GetTraceabilityCountAsync()
        {
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityCount(): Start");
            var collection = new ScItemCollection();
            var fileType = FileType.Traceability.ToString();
            if (TraceabilityInfoCollection == null)
            {
                // No job id is stored for this token, so no hierarchy load is in progress and one
                // has to be started.
                if (!RedisHelper.KeyExist(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJobId"))
                {
                    // Copied to a local so the queued lambda captures the token as it is now,
                    // rather than reading the property when the job runs.
                    var tokenKey = TokenKey;
                    var jobId = JobManager.Add(() => GetAllFolderExplorerHierarchyJob(fileType, tokenKey), null);
                    // The 24-hour expiry limits how long a job id that is never collected stays in
                    // the cache.
                    RedisHelper.SaveInCache(tokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJobId", jobId, TimeSpan.FromHours(24));
                    return new CountableComponentResult { IsPending = true };
                }
                var traceabilityJobId = RedisHelper.LoadFromCache(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJobId");
                if (JobManager.GetJobState(traceabilityJobId) == JobStates.Succeeded)
                {
                    // TypeNameHandling.All restores the concrete item types recorded in the cached
                    // JSON, so derived items in the collection keep their runtime types.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.All
                    };
                    collection = JsonConvert.DeserializeObject<ScItemCollection>(RedisHelper.LoadFromCache(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJob"), settings);
                    // A missing or empty cache entry gives a count of zero and leaves
                    // TraceabilityInfoCollection unset, so the next call starts a new job.
                    if (collection == null)
                        collection = new ScItemCollection();
                    else
                    {
                        TraceabilityInfoCollection = collection;
                    }
                    collection = GetFileCollection(collection, fileType);
                    // Both keys are cleared once the result has been consumed, so a later load
                    // starts a fresh job instead of reusing this result.
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJobId");
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJob");
                    return new CountableComponentResult { Count = collection.Count, IsPending = false };
                }
                else
                    return new CountableComponentResult { IsPending = true };
            }
            else
            {
                // The collection is already in memory, so any leftover job id and result from an
                // earlier load are discarded.
                if (RedisHelper.KeyExist(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJobId"))
                {
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJobId");
                    RedisHelper.RemoveFromCache(TokenKey + " : GetAllFolderExplorerHierarchyTraceabilityJob");
                }
                collection = TraceabilityInfoCollection;
                collection = GetFileCollection(collection, fileType);
                return new CountableComponentResult { Count = collection.Count, IsPending = false };
            }
        }
        #endregion
    }
}
