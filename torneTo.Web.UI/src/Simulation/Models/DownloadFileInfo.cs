/*
 * Describes one file to download: its work item, file name, server path and file type.
 */
namespace torneTo.Web.UI.Simulation.Models
{
    public class DownloadFileInfo
    {
        public string WorkItemId { get; set; }
        public string FileName { get; set; }
        public string ServerPath { get; set; }
        public string FileType { get; set; }
    }
}
