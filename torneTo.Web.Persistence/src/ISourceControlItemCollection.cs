using System.Collections.Generic;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// A read-only, indexed list of source control items. It adds lookup by name through Find,
    /// which returns an array because more than one item may share a name. It also adds lookup by
    /// server path through GetItem, which returns a single item.
    /// </summary>
    public interface ISourceControlItemCollection : IReadOnlyList<ISourceControlItem>
    {
        /// <summary>
        /// Finds the specific item by its name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ISourceControlItem[] Find(string name);

        /// <summary>
        /// Gets the source control item based on its server path.
        /// </summary>
        /// <param name="path">server path of item.</param>
        /// <returns>Source control item.</returns>
        ISourceControlItem GetItem(string path);
    }
}
