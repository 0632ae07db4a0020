using System.Collections;
using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents the collection of comments associated with a WorkItem.
    /// </summary>
    public interface IDiscussionCollection : IEnumerable<IDiscussion>
    {

        /// <summary>
        /// Adds a new comment for this work item, working with TFS 2013 and 2015.
        /// </summary>
        /// <param name="comment">Comment text.</param>
        /// <returns>The IDiscussion object relating to new comment added for this work item.</returns>
        IDiscussion AddComment(string comment);

        /// <summary>
        /// Sets the comment for this work item, only when it has not been saved earlier, working with TFS 2013 and 2015.
        /// </summary>
        /// <param name="comment">The comment text to use for this work item.</param>
        /// <returns>IDiscussion object corresponding with the new comment associated with this work item.</returns>
        /// <remarks>This is used to write a custom Save Work Item logic.<br /><br />
        /// If this method is used, calling <see cref="AddComment(String)"/>
        /// throws an exception.</remarks>
        IDiscussion SetComment(string comment);

        /// <summary>
        /// Gets the comment at the specified index in this work item.
        /// </summary>
        IDiscussion this[int index] { get; }

        /// <summary>
        /// Gets the number of comments in this collection.
        /// </summary>
        int Count { get; }
    }
}
