/*
 * Outcome of a rename. It has the same path, name, status and BindingInfo fields as MoveJobResult
 * and adds who made the change, their display name, an image URL and the change date.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class RenameJobResult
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

        public string ChangedBy { get; set; }
        public string ChangedByName { get; set; }
        /// <summary>
        /// Kept as a string, so its format is whatever the producer writes.
        /// </summary>
        public string ChangedDate { get; set; }
        public string ChangedUserImageUrl { get; set; }
    }




}
