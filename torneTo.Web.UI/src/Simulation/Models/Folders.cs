/*
 * Pairs a folder name with an array of its file names.
 */
namespace torneTo.Web.UI.Simulation.Models
{
    public class Folders
    {
        public string FolderName { get; set; }
        public string[] FileList { get; set; }
    }
}
