/*
 * A stored baseline: its label, author, creation times and the collection of work item records it
 * captured.
 */
using System;

namespace torneTo.Web.Persistence
{
    public interface IBaseline
    {
        string BaselineLabel { get; }
        IWorkItemInfoCollection WorkItemInfos { get; }
        string CreatedBy { get; }
        DateTime CreatedDate { get; }
        System.DateTime FileCreationDateTime { get; }
        DateTime LatestUpdateDateTime { get; }
    }
}
