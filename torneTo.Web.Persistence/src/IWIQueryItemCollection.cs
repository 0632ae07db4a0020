using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence {
    /// <summary>
    /// Interface for a collection of IQueryDefinition
    /// </summary>
    public interface IWIQueryItemCollection : IReadOnlyList<IWIQueryItem> {
        /// <summary>
        /// Gets a specific query definition by its id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IWIQueryItem this[Guid id] { get; }
    }
}
