/*
 * A list of block entries, adding no members beyond List's own.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace torneTo.BAL
{
    internal class BlockMetaInfoCollection : List<BlockMetaInfo>
    {
        public BlockMetaInfoCollection() : base()
        {
        }
    }
}
