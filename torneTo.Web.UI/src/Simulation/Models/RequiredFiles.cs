/*
 * Holds the directories to create (PathList) and the From-to-To file copies (FileList) that
 * Utility applies when staging required custom data.
 */
using System.Collections.Generic;

namespace torneTo.Web.UI.Simulation.Models
{
    public class RequiredFiles
    {
        public List<string> PathList { get; set; }
        public List<RequiredFile> FileList { get; set; }
    }

    public class RequiredFile
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
