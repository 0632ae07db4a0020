/*
 * Wraps a List of IBaselineMetaInfo and passes each list-style member straight to it, giving a
 * mutable collection in insertion order. Contains, IndexOf and Remove use the list's equality;
 * BaselineMetaInfo does not override Equals, so these match only the same instance. IsReadOnly has
 * a private setter that nothing here assigns, so it reports false.
 */
using System.Collections;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class BaselineMetaInfoCollection : IBaselineMetaInfoCollection
    {
        /// <summary>
        /// Created empty in the constructor and never replaced, so it is never null.
        /// </summary>
        private List<IBaselineMetaInfo> mBaselines;

        internal BaselineMetaInfoCollection()
        {
            this.mBaselines = new List<IBaselineMetaInfo>();
        }

        public int IndexOf(IBaselineMetaInfo item)
        {
            return mBaselines.IndexOf(item);
        }

        public void Insert(int index, IBaselineMetaInfo item)
        {
            mBaselines.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            mBaselines.RemoveAt(index);
        }

        public IBaselineMetaInfo this[int index]
        {
            get { return mBaselines[index]; }
            set { mBaselines[index] = value; }
        }

        public void Add(IBaselineMetaInfo item)
        {
            mBaselines.Add(item);
        }

        public void Clear()
        {
            mBaselines.Clear();
        }

        public bool Contains(IBaselineMetaInfo item)
        {
            return mBaselines.Contains(item);
        }

        public void CopyTo(IBaselineMetaInfo[] array, int arrayIndex)
        {
            mBaselines.CopyTo(array, arrayIndex);
        }

        public bool Remove(IBaselineMetaInfo item)
        {
            return mBaselines.Remove(item);
        }

        public int Count
        {
            get { return mBaselines.Count; }
        }

        public bool IsReadOnly { get; private set; }

        public IEnumerator<IBaselineMetaInfo> GetEnumerator()
        {
            return mBaselines.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mBaselines.GetEnumerator();
        }
        
    }
}
