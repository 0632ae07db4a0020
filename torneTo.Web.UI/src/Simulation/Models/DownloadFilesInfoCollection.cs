/*
 * Wraps a list of DownloadFileInfo entries as one FileParams object.
 */
using System.Collections.Generic;

namespace torneTo.Web.UI.Simulation.Models
{
    public class DownloadFilesInfoCollection
    {
        public List<DownloadFileInfo> FileParams { get; set; }
    }
}
