using System;
using System.Collections;
using System.Collections.Generic;

namespace Facet.Combinatorics
{
    /// <summary>
    /// The combinations of a given size (LowerIndex) drawn from a list of items (UpperIndex items),
    /// without repetition, each as a list in lexicographic order of the item positions.
    /// </summary>
    public class Combinations<T> : IMetaCollection<T>
    {
        private readonly List<T> mValues;

        public Combinations(IList<T> values, int lowerIndex)
        {
            mValues = new List<T>(values);
            LowerIndex = lowerIndex;
        }

        public GenerateOption Type => GenerateOption.WithoutRepetition;

        public int UpperIndex => mValues.Count;

        public int LowerIndex { get; }

        /// <summary>n! / (k! (n - k)!), or 0 when k is outside 0..n.</summary>
        public long Count
        {
            get
            {
                if (LowerIndex < 0 || LowerIndex > UpperIndex) return 0;
                long count = 1;
                for (int i = 1; i <= LowerIndex; i++) count = count * (UpperIndex - LowerIndex + i) / i;
                return count;
            }
        }

        public IEnumerator<IList<T>> GetEnumerator()
        {
            int k = LowerIndex, n = UpperIndex;
            if (k < 0 || k > n) yield break;
            int[] index = new int[k];
            for (int i = 0; i < k; i++) index[i] = i;
            while (true)
            {
                var combination = new List<T>(k);
                foreach (int i in index) combination.Add(mValues[i]);
                yield return combination;
                int pos = k - 1;
                while (pos >= 0 && index[pos] == n - k + pos) pos--;
                if (pos < 0) yield break;
                index[pos]++;
                for (int i = pos + 1; i < k; i++) index[i] = index[i - 1] + 1;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
