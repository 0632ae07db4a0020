/*
 * Holds the project, collection and account GUIDs together as settable values.
 */
using System;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoGuids
    {
        internal Guid ProjectGuid { get; set; }
        internal Guid CollectionGuid { get; set; }
        internal Guid AccountGuid { get; set; }
    }
}
