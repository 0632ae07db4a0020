/*
 * Exposes a Dictionary read-only: lookup by key, Count and enumeration, with no add or remove. The
 * source constructor keeps the passed dictionary itself, not a copy, so later changes to it show
 * through. Asking for a missing key throws KeyNotFoundException from the indexer.
 */
using System.Collections;
using System.Collections.Generic;

namespace Integration.TFS.Utility
{
    public class WrapperDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> mInternalDictionary;

        public WrapperDictionary()
        {
            mInternalDictionary = new Dictionary<TKey, TValue>();
        }

        public WrapperDictionary(Dictionary<TKey, TValue> source)
        {
            mInternalDictionary = source;
        }

        public TValue this[TKey key]
        {
            get { return mInternalDictionary[key]; }
        }

        public int Count
        {
            get { return mInternalDictionary.Count; }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return mInternalDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mInternalDictionary.GetEnumerator();
        }
    }
}
