/*
 * A work item attachment: file name, extension and length, local and UTC times for attaching,
 * creation and last write, a URI, an id and a file guid. The comment is editable, and Download
 * returns the contents as a byte array.
 */
using System;
using System.Diagnostics.Contracts;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IServerElementAttachment))]
    public interface IServerElementAttachment
    {
        DateTime AttachedTime { get; }
        DateTime AttachedTimeUtc { get; }
        string Comment { get; set; }
        DateTime CreationTime { get; }
        DateTime CreationTimeUtc { get; }
        string Extension { get; }
        bool IsSaved { get; }
        DateTime LastWriteTime { get; }
        DateTime LastWriteTimeUtc { get; }
        long Length { get; }
        string Name { get; }
        Uri Uri { get; }
        byte[] Download();

        int Id { get; }
        string FileGuid { get; }
    }
}
