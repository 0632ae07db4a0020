/*
 * Describes one item to move, holding both the old and the new relative path and parent folder;
 * unlike in CopyJobData, ParentFolderPath here is a plain settable property that callers fill
 * themselves.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class MoveJobData
    {
        public bool WithWorkItemId { get; set; }
        public bool IsFolder { get; set; }
        public string Id { get; set; }
        public string OldRelServerPath { get; set; }
        public string RelServerPath { get; set; }
        public string OldParentFolderPath { get; set; }
        public string ParentFolderPath { get; set; }
        public string Name { get; set; }
        public string Result { get; set; }
        public string Type { get; set; }
        public string AccessTokenKey { get; set; }
        public string OperationStatus { get; set; }
    }
}
