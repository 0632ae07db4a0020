/*
 * Groups a URL name with its file names and an untyped JSON file list.
 */
using System.Collections.Generic;

namespace torneTo.Web.UI.Simulation.Models
{
    public class FilesList
    {
        public string UrlName { get; set;}
        public List<string> FileNames { get; set; }
        public object FileJsonList { get; set; }
    }
}
