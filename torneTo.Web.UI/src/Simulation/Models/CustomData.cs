/*
 * Settings for one source-to-destination copy job read by Utility.CopyCustomData, with flags that
 * limit what is copied and how file names are cleaned.
 */
namespace torneTo.Web.UI.Simulation.Models
{
    public class CustomData
    {
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public bool IsFilesOnly { get; set; }
        public bool RemoveEscapeChars { get; set; }
        public RequiredFiles Required { get; set; }
        public bool isOnlyRequiredFile { get; set; }
    }
}
