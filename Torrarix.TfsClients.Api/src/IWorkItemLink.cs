/*
 * One link between two work items, given by source and target ID, with added and removed dates in
 * plain and UTC forms, the users involved, and a comment.
 */
using System;

namespace Torrarix.TfsClients.Api
{
    public interface IWorkItemLink
    {
        DateTime AddedDate { get; }
        DateTime AddedDateUtc { get; }
        DateTime RemovedDate { get; }
        DateTime RemovedDateUTc { get; }
        int SourceId { get; }
        int TargetId { get; }
        bool IsNew { get; }
        string Name { get; }
        string AddedBy { get; }
        string RemovedBy { get; }
        string Comment { get; }
    }

}
