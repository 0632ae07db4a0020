/*
 * Carries a downloaded file as a stream plus its name; the caller sets both after construction.
 */
using Torrarix.TfsClients.Api;
using System.IO;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// Class used for downloaded files
    /// </summary>
    internal class DownloadedFile : IDownloadedFile
    {
        #region Properties

        public Stream FileData { get; set; }

        public string FileName { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Both properties stay null until they are assigned.
        /// </summary>
        public DownloadedFile()
        {

        }

        #endregion
    }
}
