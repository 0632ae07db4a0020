using System;
using System.Collections.Generic;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : IWIProject, IDisposable
    {
        /// <summary>
        /// Adds to each work item the link to the item at the same index of linkedWorkItemIdList, with
        /// the link type and comment at that index, then saves all of them in one batch. One result per
        /// work item, in input order: Tag holds the saved work item, or the result is Failed with the
        /// reason (the link was refused, or the save failed).
        /// </summary>
        public List<OperationResult> AddLinkedWorkItemInBatch(IList<IWorkItem> workItems, List<int> linkedWorkItemIdList, List<string> linkTypeList, List<string> commentsList)
        {
            DebugLogger.LogStart("WIProject", "AddLinkedWorkItemInBatch");
            var results = new List<OperationResult>();
            var toSave = new List<IWorkItem>();
            var positions = new List<int>();
            for (int i = 0; i < workItems.Count; i++)
            {
                OperationResult linkResult = workItems[i].Links.AddLinkedWorkItem(linkedWorkItemIdList[i], linkTypeList[i], commentsList != null && i < commentsList.Count ? commentsList[i] : null);
                results.Add(linkResult);
                if (linkResult.OperationStatus == OperationStatusTypes.Success)
                {
                    toSave.Add(workItems[i]);
                    positions.Add(i);
                }
            }
            if (toSave.Count > 0)
            {
                OperationResult[] saved = BatchSave(toSave);
                for (int j = 0; j < saved.Length; j++)
                {
                    results[positions[j]] = saved[j];
                }
            }
            DebugLogger.LogEnd("WIProject", "AddLinkedWorkItemInBatch");
            return results;
        }
    }
}
