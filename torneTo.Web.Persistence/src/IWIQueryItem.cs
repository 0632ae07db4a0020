using System;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines a database query store resource
    /// </summary>
    public interface IWIQueryItem
    {
        /// <summary>
        /// Gets the query's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the query's unqiue id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets a flag indicating whether the query has been deleted.
        /// </summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Gets the immediate parent folder containing this query.
        /// </summary>
        IWIQueryFolder Parent { get; }

        /// <summary>
        /// Gets the fully qualified path including folder and name.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the query's actual text
        /// </summary>
        string QueryText { get; }
    }
}
