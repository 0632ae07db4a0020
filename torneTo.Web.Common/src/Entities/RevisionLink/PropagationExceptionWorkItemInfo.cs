namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;

    /// <summary>A work item revision named by a propagation exception, at its path in the package.</summary>
    [Serializable]
    public class PropagationExceptionWorkItemInfo
    {
        public PropagationExceptionWorkItemInfo()
        {
        }

        /// <summary>Without a path, the path the work item has in its package.</summary>
        public PropagationExceptionWorkItemInfo(string path, RevWorkItemInfo workItem)
        {
            Path = path ?? workItem.Path;
            WorkItemId = workItem.WorkItemId;
            WorkItemRev = workItem.WorkItemRev;
            WorkItemUpdateId = workItem.WorkItemUpdateId;
            IsLive = workItem.IsLive;
        }

        public string Path { get; set; }

        public int WorkItemId { get; set; }

        public int WorkItemRev { get; set; }

        public int WorkItemUpdateId { get; set; }

        public bool IsLive { get; set; }
    }
}
