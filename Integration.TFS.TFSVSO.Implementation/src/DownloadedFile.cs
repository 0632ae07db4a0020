/*
 * Pairs the contents of a downloaded file, as a stream, with its file name; both properties can be
 * set freely.
 */
using Torrarix.TfsClients.Api;
using System.IO;

namespace Integration.TFS.TFSVSO.Implementation {
    internal class DownloadedFile : IDownloadedFile {

        #region IDownloadedFile Members

        public Stream FileData { get; set; }
        public string FileName { get; set; }

        #endregion
    }
}
