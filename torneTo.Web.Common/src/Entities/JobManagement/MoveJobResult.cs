/*
 * Outcome of a move. It carries the old and new paths, parent folders and names, the extension, a
 * numeric Result alongside the IsOperationSuccess flag, and the item's BindingInfo.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class MoveJobResult
    {
        public bool WithWorkItemId { get; set; }
        public string Id { get; set; }
        public string OldRelServerPath { get; set; }
        public string RelServerPath { get; set; }
        public string OldParentFolderPath { get; set; }
        public string ParentFolderPath { get; set; }
        public string Extension { get; set; }
        public string OldName { get; set; }
        public string Name { get; set; }
        public int Result { get; set; }
        public string Component { get; set; }
        public bool IsFolder { get; set; }
        public bool IsOperationSuccess { get; set; }
        public BindingInfoCollection BindingInfo { get; set; }

    }
}
