using System.IO;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To hold the downloaded file and name of the file downloaded
    /// </summary>
    internal class DownloadedFile: torneTo.Web.Persistence.Interfaces.IDownloadedFile 
    {

        /// <summary>
        /// Gets or sets the file data.
        /// </summary>
        /// <value>The file data.</value>
        public Stream FileData { get; set; }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }
    }
}
