using System;
using System.Collections.Generic;

namespace Facet.Combinatorics
{
    /// <summary>
    /// Each enumerated item is one arrangement, held as a list. Count is a long because totals
    /// outgrow int quickly; for example, 20! is about 2.4e18.
    /// </summary>
    internal interface IMetaCollection<T> : IEnumerable<IList<T>>
    {
        /// <summary>
        /// Total number of combinatorics.
        /// </summary>
        long Count { get; }

        /// <summary>
        /// Option to generate combinatorics with repetition.
        /// </summary>
        GenerateOption Type { get; }

        /// <summary>
        /// Upper index.
        /// </summary>
        int UpperIndex { get; }

        /// <summary>
        /// Lower index.
        /// </summary>
        int LowerIndex { get; }
    }
}
