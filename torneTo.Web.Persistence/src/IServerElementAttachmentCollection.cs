/*
 * An indexed attachment list. Add takes a local file path and returns an int. Contains works by
 * attachment or by path, but Remove and IndexOf take only an attachment or an index.
 * AttachmentDownloadedFiles is a string-to-string map.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IServerElementAttachmentCollection))]
    public interface IServerElementAttachmentCollection
    {
        int Count { get; }
        void RefreshCount(); 
        IServerElementAttachment this[int index] { get; }
        void Clear();
        bool Contains(IServerElementAttachment serverElementAttachment);
        bool Contains(string localFilePath);
        int IndexOf(IServerElementAttachment serverElementAttachment);
        void Remove(IServerElementAttachment serverElementAttachment);
        void RemoveAt(int index);
        Dictionary<string, string> AttachmentDownloadedFiles { get; }
        int Add(string localFilePath);
    }
}
