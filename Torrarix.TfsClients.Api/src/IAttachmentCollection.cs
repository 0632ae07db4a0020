using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents the collection of attachments for a work item.
    /// </summary>
    public interface IAttachmentCollection
    {
        /// <summary>
        /// Gets the number of attachments in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the attachment at the specified index.
        /// </summary>
        IAttachment this[int index] { get; }


        /// <summary>
        /// Adds an attachment to the collection.
        /// </summary>
        /// <param name="attachment">The attachment to add to the collection.</param>
        /// <returns>The index at which the attachment has been added.</returns>
        int Add(IAttachment attachment);

        /// <summary>
        /// Adds an attachment to the collection.
        /// </summary>
        /// <param name="localFilePath">The file system path of the attachment to add to the collection.</param>
        /// <returns>The index at which the attachment has been added.</returns>
        int Add(string localFilePath);

        /// <summary>
        /// Removes all attachments from the collection.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns a value indicating whether a specified attachment is in the collection.
        /// </summary>
        /// <param name="attachment">The attachment to locate in the collection.</param>
        /// <returns><b>true</b> if the attachment is found in the collection; otherwise, <b>false</b></returns>
        bool Contains(IAttachment attachment);

        /// <summary>
        /// Returns a value indicating whether a specified attachment is in the collection.
        /// </summary>
        /// <param name="localFilePath">The file system path of the attachment to locate in the collection.</param>
        /// <returns><b>true</b> if the attachment is found in the collection; otherwise, <b>false</b></returns>
        bool Contains(string localFilePath);

        /// <summary>
        /// Gets the index of the specified attachment in the collection.
        /// </summary>
        /// <param name="attachment">The attachment to locate in the collection.</param>
        /// <returns>The index of the attachment in the collection, if found; otherwise, -1.</returns>
        int IndexOf(IAttachment attachment);

        /// <summary>
        /// Removes the specified attachment from the collection.
        /// </summary>
        /// <param name="attachment">The attachment to remove from the collection.</param>
        void Remove(IAttachment attachment);

        /// <summary>
        /// Removes the attachment from the collection at the specified index.
        /// </summary>
        /// <param name="index">The index of the attachment to remove.</param>
        void RemoveAt(int index);

        /// <summary>
        /// A dictionary containing local paths of all the attachments + attachment guids
        /// </summary>
        Dictionary<string, string> AttachmentDownloadedFiles {get;}


    }
}
