using System.IO;

namespace torneTo.Web.Persistence.Interfaces {
    /// <summary>
    /// Contains data for the downloaded file.
    /// </summary>
    public interface IDownloadedFile {

        /// <summary>
        /// Gets or sets file's data stream.
        /// </summary>
        Stream FileData { get; set; }

        /// <summary>
        /// Gets or sets file's name.
        /// </summary>
        string FileName { get; set; }
    }
}
