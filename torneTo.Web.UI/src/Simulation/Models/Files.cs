/*
 * Carries a local server path, the selected file's relative path, a JSON file list and a flag.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Simulation.Models
{
    public class Files
    {
        public string LocalServerPath { get; set; }
        public string SelectedFileRelServerPath { get; set; }
        public JsonResult FileJsonList { get; set; }
        public bool IsSyncfusion { get; set; }
    }
}
