using System;
using System.Collections.Generic;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Compares strings ordinally, ignoring case when asked (used to match link type names).
    /// </summary>
    internal class StringEqualityComparer : IEqualityComparer<string>
    {
        private readonly StringComparer mComparer;

        public StringEqualityComparer(bool ignoreCase)
        {
            mComparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        }

        public bool Equals(string x, string y)
        {
            return mComparer.Equals(x, y);
        }

        public int GetHashCode(string obj)
        {
            return mComparer.GetHashCode(obj);
        }
    }
}
