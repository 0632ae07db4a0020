/*
 * Wraps a caller-supplied list of source control items as a read-only collection with
 * case-insensitive name search, exact path lookup, indexing, a count and enumeration, all reading
 * the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    class SourceControlItemCollection : ISourceControlItemCollection
    {
        private List<ISourceControlItem> mInternalList = null;
        /// <summary>
        /// Keeps a reference to the given list rather than a copy, so later changes to that list
        /// show through here.
        /// </summary>
        internal SourceControlItemCollection(List<ISourceControlItem> items)
        {
            mInternalList = items;
        }

        public ISourceControlItem[] Find(string name)
        {
            // Compares with the current culture ignoring case, and returns an empty array, not
            // null, when nothing matches.
            return mInternalList.Where(c => String.Compare(c.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0).ToArray<ISourceControlItem>();
        }

        public ISourceControlItem GetItem(string path)
        {
            // Uses == on strings, so the path match is ordinal and case-sensitive; the first match
            // wins, and null comes back when none matches.
            return mInternalList.Where(c => c.Path == path).FirstOrDefault<ISourceControlItem>();
        }

        public ISourceControlItem this[int index]
        {
            get
            {
                return mInternalList[index];
            }
        }

        public int Count
        {
            get { return mInternalList.Count; }
        }

        public System.Collections.Generic.IEnumerator<ISourceControlItem> GetEnumerator()
        {
            return mInternalList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mInternalList.GetEnumerator();
        }
    }
}
