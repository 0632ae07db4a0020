using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Defines an interface to a read-only collection of IServerProperty objects.
    /// </summary>
    public interface IServerElementPropertyCollection : IReadOnlyList<IServerElementProperty>, IDisposable
    {
        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.IReadOnlyCollection`1"/>.
        /// </summary>
        new int Count { get; }

        /// <summary>
        /// Gets an item from the collection by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        new IServerElementProperty this[int index] { get; }

        /// <summary>
        /// Gets an element by finding it with the specified element name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IServerElementProperty this[string name] { get; }

        /// <summary>
        /// Returns true is the element was found in the collection
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Contains(IServerElementProperty value);

        /// <summary>
        /// Returns true if an item with the specified id is found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool Contains(int id);

        /// <summary>
        /// returns true if an item with the specified name is found
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        bool Contains(string fieldName);

        /// <summary>
        /// Gets an item and throws an InvalidOperationException if the item is not found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IServerElementProperty GetById(int id);

        /// <summary>
        /// Returns the index of the specified item or -1
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        int IndexOf(IServerElementProperty value);

        /// <summary>
        /// Gets an item by it's id and returns null if the item is not found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IServerElementProperty TryGetById(int id);
    }
}
