/*
 * Holds a mapping between a server path and a local path as two settable strings, both set by the
 * internal constructor.
 */
using Torrarix.TfsClients.Api;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoScWorkingFolder :Torrarix.TfsClients.Api.ISCWorkingFolder
    {
        #region internal
        internal VsoScWorkingFolder(string serverItem, string localItem)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
        }


        #endregion internal

        public string LocalItem { get; set; }

        public string ServerItem { get; set; }
    }
}
