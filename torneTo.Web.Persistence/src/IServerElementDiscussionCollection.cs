using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Discussions or comments on an element.
    /// </summary>
    public interface IServerElementDiscussionCollection : IEnumerable<IServerElementDiscussion>
    {
        /// <summary>
        /// Adds a new announcement to the collection.
        /// </summary>
        /// <param name="comment">The text body of the announcement-</param>
        /// <returns>The combination of the latest announcement and the announcements previously cached</returns>
        IServerElementDiscussion AddComment(string comment);

        ///<summary>
        ///Overwrites previous comments with new ones
        ///Mostly incase of SP2010 where we overwrite the previously entered history in UI rather considering it as an create new comment
        ///</summary>
        ///<param name="comment">comment to be called</param>
        ///<returns>Announcement</returns>
        IServerElementDiscussion SetComment(string comment);

        /// <summary>
        /// Gets the responses at the specified index
        /// </summary>
        /// <param name="index">index of announcements</param>
        /// <returns></returns>
        IServerElementDiscussion this[int index] { get; }

        /// <summary>
        /// Gets the number of backup
        /// </summary>
        int Count { get; }
    }
}
