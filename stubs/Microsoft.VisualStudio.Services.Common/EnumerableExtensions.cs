// Stands in for Microsoft.VisualStudio.Services.Common.EnumerableExtensions: ForEach over any sequence.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Services.Common
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action(item);
            }
        }
    }
}
