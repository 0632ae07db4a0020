/*
 * A serializable list of variant infos with two constructors: one creates an empty list, and the
 * other starts from an existing sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [CollectionDataContract(Namespace = "", Name = "revVariantInfoCollection")]
    public class RevVariantInfoCollection : List<RevVariantInfo>
    {
        public RevVariantInfoCollection() : base()
        {
        }

        /// <summary>
        /// Copies the sequence into a new list, but the list still points at the same variant info
        /// objects.
        /// </summary>
        public RevVariantInfoCollection(IEnumerable<RevVariantInfo> collection) : base(collection)
        {
        }
    }
}
