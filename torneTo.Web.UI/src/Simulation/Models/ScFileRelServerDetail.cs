namespace torneTo.Web.UI.Simulation.Models
{
    /// <summary>
    /// Names a file, its type and the folder path that holds it.
    /// </summary>
    public class ScFileRelServerDetail
    {
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string FolderPath { get; set; }
    }
}
