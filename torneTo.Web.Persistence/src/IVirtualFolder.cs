using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// A virtual folder item. Its children are held in SubVirtualItems, and each child can be a
    /// file or another folder.
    /// </summary>
    public interface IVirtualFolder : IVirtualItem
    {
        /// <summary>
        /// Gets the sub virtual items of folder.
        /// </summary>
        IList<IVirtualItem> SubVirtualItems { get; }
    }
}
