/*
 * Extension methods over the work item tracking REST client. Two helpers read a work item id from
 * the end of a relation URL and a work item's type from its fields. One fetches many work items by
 * id in concurrent batches of up to 200. One creates work items and retries those the server
 * rejects over a field, adding a default value for that field. The fetch and create methods start
 * every request before waiting, then block on the tasks, so callers get plain lists despite the
 * Async names. Errors met while waiting are logged through Helper.Log or recorded as failed
 * OperationResult entries instead of being thrown.
 */
namespace Integration.TFS.TFSVSO.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Torrarix.TfsClients.Api;
    using torneTo.Web.Common;
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
    using Microsoft.VisualStudio.Services.WebApi.Patch.Json;

    /// <summary>
    /// The extensions.
    /// </summary>
    internal static class Extensions
    {
        #region Static members

        /// <summary>
        /// The get work item id.
        /// </summary>
        /// <param name="workItemRelation">
        /// The work item relation.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int GetWorkItemId(this WorkItemRelation workItemRelation)
        {
            // The id is the last path segment of the relation URL: a URL ending in /workItems/42
            // gives 42.
            var link = workItemRelation.Url;
            var lastIndex = link.LastIndexOf('/');
            var subStr = link.Substring(lastIndex + 1);
            var workItemId = 0;
            // If that segment is not an integer, TryParse leaves 0, so 0 is the result for any
            // non-numeric link. A URL with no slash gives LastIndexOf -1, and the whole string is
            // parsed.
            int.TryParse(subStr, out workItemId);
            return workItemId;
        }

        /// <summary>
        /// The get work items async.
        /// </summary>
        /// <param name="workItemTrackingHttpClient">
        /// The workitem client.
        /// </param>
        /// <param name="ids">
        /// The ids.
        /// </param>
        /// <param name="expand">
        /// The expand.
        /// </param>
        /// <param name="asofDateTime">
        /// The snapshot date time.
        /// </param>
        /// <returns>
        /// The <see cref="List{WorkItem}"/>.
        /// </returns>
        public static List<WorkItem> GetWorkItemsAsyncCustom(this WorkItemTrackingHttpClient workItemTrackingHttpClient, IEnumerable<int> ids, WorkItemExpand? expand = WorkItemExpand.All, DateTime? asofDateTime = default(DateTime?))
        {
            var retWorkItems = new List<WorkItem>();
            // i counts ids in the batch being filled; p counts ids seen overall, so the last id
            // can flush a partial batch.
            var i = 0;
            var th = new List<int>();
            var tasklist = new List<Task>();

            // An empty id sequence returns an empty list without calling the service.
            if (ids.Count() == 0)
            {
                return retWorkItems;
            }

            try
            {
                var p = 0;
                foreach (var id in ids)
                {
                    th.Add(id);
                    ++i;
                    // A batch is sent when it reaches 200 ids or at the last id. Example: 450 ids
                    // send batches of 200, 200 and 50, all in flight before any is awaited.
                    if (i == 200 || p + 1 == ids.Count())
                    {
                        var batchGetWorkItemsTask = workItemTrackingHttpClient.GetWorkItemsAsync(th, asOf: asofDateTime, expand: expand, errorPolicy: WorkItemErrorPolicy.Omit);
                        tasklist.Add(batchGetWorkItemsTask);
                        th.Clear();
                        i = 0;
                    }

                    p++;
                }

                try
                {
                    // WaitAll throws if any batch fails; the error is logged and the batches that
                    // succeeded are still collected below.
                    Task.WaitAll(tasklist.ToArray());
                }
                catch (AggregateException ae)
                {
                    Helper.Log(LogLevel.Error, ae);
                }

                // Items are appended batch by batch in the order the batches were issued, not the
                // order they finished.
                tasklist.ForEach(task =>
                {
                    // Failed batches are skipped so that reading Result does not throw.
                    if (task.Status != TaskStatus.RanToCompletion)
                    {
                        return;
                    }

                    retWorkItems.AddRange(((Task<List<WorkItem>>)task).Result);
                });
            }
            catch (AggregateException e)
            {
                // An AggregateException escaping the batching is logged, and whatever was
                // collected so far is returned; other exception types propagate.
                Helper.Log(LogLevel.Error, e);
            }

            return retWorkItems;
        }

        /// <summary>
        /// The get work item type.
        /// </summary>
        /// <param name="workItem">
        /// The work item.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetWorkItemType(this WorkItem workItem)
        {
            // The type is read from the fields dictionary, so the item must have been fetched with
            // the System.WorkItemType field present.
            return workItem.Fields["System.WorkItemType"].ToString();
        }

        /// <summary>
        /// The create work items async.
        /// </summary>
        /// <param name="workItemTrackingHttpClient">
        /// The workitem client.
        /// </param>
        /// <param name="defaultValues">
        /// The default values.
        /// </param>
        /// <param name="projectGuid">
        /// The project guid.
        /// </param>
        /// <param name="workItemTypes">
        /// The work item types.
        /// </param>
        /// <param name="docList">
        /// The doc list.
        /// </param>
        /// <param name="workItemFields">
        /// The work item fields.
        /// </param>
        /// <param name="userInfo">User information of the owner of the access token</param>
        /// <returns>
        /// The <see cref="List{OperationResult}"/>.
        /// </returns>
        public static List<OperationResult> CreateWorkItemsAsync(
            this WorkItemTrackingHttpClient workItemTrackingHttpClient,
            IDictionary<string, string> defaultValues,
            Guid projectGuid,
            List<string> workItemTypes,
            List<JsonPatchDocument> docList,
            Dictionary<string, List<WorkItemField>> workItemFields,
            ILoggedInUserInfo userInfo)
        {
            // workItemTypes[i] and docList[i] describe the same item. Both lists are rewritten in
            // place after a round with retries, so the caller's lists then hold only the items
            // retried in the last such round.
            var operationResultList = new List<OperationResult>();
            var workitemTasks = new List<Task<WorkItem>>();
            var newWorkItem = new WorkItem();
            var newWITypes = new List<string>();
            var newBatchPatch = new List<JsonPatchDocument>();
            var newWorkitemTasks = new List<Task<WorkItem>>();
            // Every patch operation this method appends is remembered across all rounds, so the
            // repeat check below can tell defaults it added from the caller's own operations.
            var addedDefaults = new List<JsonPatchOperation>();

            try
            {
                for (var i = 0; i < workItemTypes.Count; i++)
                {
                    // All first-round creates start before any is awaited; the loop is bounded by
                    // workItemTypes.Count, so docList needs at least that many entries.
                    var createWorkItemTask = workItemTrackingHttpClient.CreateWorkItemAsync(docList[i], projectGuid, workItemTypes[i]);
                    workitemTasks.Add(createWorkItemTask);
                }

                // Each pass awaits one round of tasks. Items rejected over a fixable field get a
                // new create task queued for the next round, and the loop ends when a round queues
                // none.
                do
                {
                    for (var i = 0; i < workitemTasks.Count; i++)
                    {
                        try
                        {
                            // Wait throws an AggregateException when the create fails, which is
                            // why the handler reads InnerException to get the service's message.
                            workitemTasks[i].Wait();
                            if (workitemTasks[i].Status == TaskStatus.RanToCompletion)
                            {
                                newWorkItem = workitemTasks[i].Result;

                                // A completed task that returns a null item is still recorded as a
                                // failure.
                                var result = newWorkItem == null ? new OperationResult(OperationStatusTypes.Failed) : new OperationResult(OperationStatusTypes.Success, newWorkItem);
                                operationResultList.Add(result);
                            }
                        }
                        catch (Exception e)
                        {
                            var ex = e.InnerException;
                            var exceptionMessage = ex.Message;
                            // A message that mentions "field" after its first character is treated
                            // as a rule validation failure that a default value might satisfy.
                            var index = exceptionMessage.IndexOf("field", StringComparison.CurrentCulture);
                            if (index > 0)
                            {
                                //rule validation failed:
                                try
                                {
                                    // The rejected field is found by its display or reference name
                                    // appearing in the message; the first match in workItemFields
                                    // for this type wins.
                                    var tempFields = workItemFields[workItemTypes[i]];
                                    var tempField =
                                        tempFields.Find(
                                            field => exceptionMessage.Contains(field.Name) || exceptionMessage.Contains(field.ReferenceName));

                                    if (tempField != null)
                                    {
                                        var value = new object();
                                        var spcField = false;
                                        // Two reference names get fixed values: the assigned-to
                                        // field takes the token owner's account name, and the
                                        // application type field a fixed string. Other fields get
                                        // a value chosen by field type.
                                        switch (tempField.ReferenceName)
                                        {
                                            case "System.AssignedTo":
                                                value = userInfo.AccountName;
                                                spcField = true;
                                                break;
                                            case "Microsoft.VSTS.Feedback.ApplicationType":
                                                value = "Web Application";
                                                spcField = true;
                                                break;
                                        }

                                        if (!spcField)
                                        {
                                            // Integer and Double both get 0, DateTime the current
                                            // local time, and Html an empty body; other types keep
                                            // the placeholder object.
                                            switch (tempField.Type)
                                            {
                                                case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.String:
                                                    value = string.Format("New {0}", workItemTypes[0]);
                                                    break;
                                                case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Integer:
                                                    value = 0;
                                                    break;
                                                case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Double:
                                                    value = 0;
                                                    break;
                                                case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.DateTime:
                                                    value = DateTime.Now;
                                                    break;
                                                case Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.FieldType.Html:
                                                    value = "<html><body> </body></html>";
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                        // A default the server has already refused for this
                                        // field is not sent again, nor one made anew each pass
                                        // (a bare object, the current time), so the retries come
                                        // to an end, with the item's failure.
                                        if (docList[i].Exists(o => o.Path == "/fields/" + tempField.ReferenceName && (Equals(o.Value, value) || addedDefaults.Contains(o))))
                                        {
                                            operationResultList.Add(new OperationResult(OperationStatusTypes.Failed, null, ex));
                                            continue;
                                        }

                                        // The default is appended as an Add operation to the
                                        // item's own patch document. The retry therefore sends the
                                        // caller's operations plus every default added in earlier
                                        // rounds.
                                        var operation = new JsonPatchOperation()
                                        {
                                            Operation = Microsoft.VisualStudio.Services.WebApi.Patch.Operation.Add,
                                            Path = "/fields/" + tempField.ReferenceName,
                                            Value = value
                                        };

                                        docList[i].Add(operation);
                                        addedDefaults.Add(operation);

                                        // The type and document are queued in the same order as
                                        // the new task, which keeps index i aligned for the next
                                        // round.
                                        newWITypes.Add(workItemTypes[i]);
                                        newBatchPatch.Add(docList[i]);

                                        var createWorkItemTask = workItemTrackingHttpClient.CreateWorkItemAsync(docList[i], projectGuid, workItemTypes[i]);
                                        newWorkitemTasks.Add(createWorkItemTask);
                                    }
                                    else
                                    {
                                        operationResultList.Add(new OperationResult(OperationStatusTypes.Failed, null, ex));
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // An error while choosing or adding a default is only logged,
                                    // and the item is not retried.
                                    Helper.Log(LogLevel.Error, ex1);
                                }
                            }
                            else
                            {
                                // A message that starts with TF237111 is reported with its 218
                                // status; any other non-field error as a plain failure.
                                if (exceptionMessage.IndexOf("TF237111", StringComparison.CurrentCulture) == 0)
                                {
                                    var opr = new ExceptionDetails() { Details = exceptionMessage, Status = 218 };

                                    operationResultList.Add(new OperationResult(OperationStatusTypes.Failed, opr));
                                }
                                else
                                {
                                    operationResultList.Add(new OperationResult(OperationStatusTypes.Failed, null, ex));
                                }
                            }
                        }
                    }

                    // The finished round is cleared before the retries are swapped in, so a round
                    // with no retries leaves the list empty and ends the loop.
                    if (workitemTasks.Count > 0)
                    {
                        workitemTasks.Clear();
                    }

                    if (newWorkitemTasks.Count > 0)
                    {
                        // The lists are replaced by the retried subset so that workitemTasks[i],
                        // workItemTypes[i] and docList[i] line up again. Example: with three items
                        // where only the second fails over a field, the next round has one task,
                        // one type and one document, all at index 0.
                        workItemTypes.Clear();
                        workItemTypes.AddRange(newWITypes);
                        newWITypes.Clear();

                        docList.Clear();
                        docList.AddRange(newBatchPatch);
                        newBatchPatch.Clear();

                        workitemTasks.AddRange(newWorkitemTasks);
                        newWorkitemTasks.Clear();
                    }
                }
                while (workitemTasks.Count > 0);
            }
            catch (AggregateException e)
            {
                // An AggregateException outside the per-task handling is logged, and the results
                // gathered so far are returned.
                Helper.Log(LogLevel.Error, e);
            }

            return operationResultList;
        }

        #endregion
    }
}
