using torneTo.Web.Common;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a collection of ILinks associated with a WorkItem.
    /// </summary>
    public interface ILinkCollection
    {
        /// <summary>
        /// Gets the number of links in the collection.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the WorkItem associated with this collection of links..
        /// </summary>
        IWorkItem WorkItem { get; }


        /// <summary>
        /// Gets the specified link in the collection.
        /// </summary>
        ILink this[int index] { get; }

        /// <summary>
        /// Adds a link to this WorkItem.
        /// </summary>
        /// <param name="link">The link to add to the collection.</param>
        /// <returns>The zero-based index of the new link in the collection.</returns>
        int Add(IHyperLink link);

        /// <summary>
        /// Description: Unique Helper Function to handle Related Link (Other workitems)
        /// Adds a link to this WorkItem.
        /// </summary>
        /// <param name="linkedWorkItemId">The linked WorkItemId to add in the LinkCollection.</param>
        OperationResult AddLinkedWorkItem(int linkedWorkItemId, string linkType, string comments);

        /// <summary>
        /// Description: Unique Helper Function to handle Hyperlink
        /// Adds a Hyperlink to the LinkCollection in this WorkItem.
        /// </summary>
        /// <param name="location">The location (URI) parameter to the link.This paramater can be any valid External URI Link</param>
        /// <param name="comments">The comment to be added while adding the Hyperlink.</param>
        OperationResult AddHyperlinkLinkInWorkItem(int workItemId, string location, string comments);

        /// <summary>
        /// Removes all of the links from the collection.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns a value indicating whether the specified link is in the collection.
        /// </summary>
        /// <param name="link">The link to locate in the collection.</param>
        /// <returns>True if link is found in the collection; otherwise, false.</returns>
        bool Contains(ILink link);

        /// <summary>
        /// Returns a value indicating whether the specified link is in the collection.
        /// </summary>
        /// <param name="link">The link to locate in the collection.</param>
        /// <returns>True if link is found in the collection; otherwise, false.</returns>
        bool Contains(IRelatedLink link);

        /// <summary>
        /// Returns a value indicating whether the specified link is in the collection.
        /// </summary>
        /// <param name="link">The link to locate in the collection.</param>
        /// <returns>True if link is found in the collection; otherwise, false.</returns>
        bool Contains(IHyperLink link);

        /// <summary>
        /// Gets the index of the specified link in the collection.
        /// </summary>
        /// <param name="link">The link object to locate in the collection.</param>
        /// <returns>The zero-based index of the link, if found; otherwise, -1.</returns>
        int IndexOf(ILink link);

        /// <summary>
        /// Removes the specified link from the collection.
        /// </summary>
        /// <param name="link">The link object to locate in the collection.</param>
        void Remove(ILink link);

        /// <summary>
        /// Removes the link at the specified index from the collection.
        /// </summary>
        void RemoveAt(int index);
    }
}
