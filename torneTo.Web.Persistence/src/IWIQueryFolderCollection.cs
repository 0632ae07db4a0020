using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence {
    /// <summary>
    /// Interface for a collection of IWqQueryFolder
    /// </summary>
    public interface IWIQueryFolderCollection : IReadOnlyList<IWIQueryFolder> {
        /// <summary>
        /// Gets a specific folder by its id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IWIQueryFolder this[Guid id] { get; }
    }
}
