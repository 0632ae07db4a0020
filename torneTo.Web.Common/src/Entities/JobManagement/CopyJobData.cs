/*
 * Describes one item to copy, with its relative server path and target path; ParentFolderPath is
 * computed from RelServerPath, and any value assigned to it is ignored.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class CopyJobData
    {
        public bool IsWithWorkItemId { get; set; }
        public bool IsFolder { get; set; }
        public string Id { get; set; }
        public string RelServerPath { get; set; }
        public string ParentFolderPath
        {
            get
            {
                // Keeps everything before the last slash, so "/docs/a.txt" gives "/docs". "/a.txt"
                // leaves an empty string, and null or empty input skips the cut; both of these end
                // as "/".
                var path = this.RelServerPath;
                if (!string.IsNullOrEmpty(path))
                {
                    path = path.Substring(0, path.LastIndexOf('/'));
                }
                if (string.IsNullOrEmpty(path))
                {
                    path = "/";
                }
                return path;
            }
            set { /* Read only property not settable*/ }
        }
        public string TargetRelServerPath { get; set; }
        public string Name { get; set; }
        public string Result { get; set; }
        public string Type { get; set; }
        public string OperationStatus { get; set; }
    }
}
