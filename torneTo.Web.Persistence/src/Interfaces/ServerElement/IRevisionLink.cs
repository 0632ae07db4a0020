/*
 * Read-only view of a link from a source revision to a target revision, recording who added it and
 * when in UTC.
 */
using System;

namespace torneTo.Web.Persistence.Interfaces.ServerElement
{
    public interface IRevisionLink
    {
        Int32 SourceId { get; }
        Int32 SourceRevisionId { get; }
        Int32 TargetId { get; }
        Int32 TargetRevisionId { get; }
        Boolean IsTargetLive { get; }
        String AddedBy { get; }
        System.DateTime AddedDateUtc { get; }
    }
}
