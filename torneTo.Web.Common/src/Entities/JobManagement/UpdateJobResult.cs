/*
 * Outcome of an update. It returns the item's Description and Tags together with its path, parent
 * folder, name, extension, numeric Result, success flag and BindingInfo.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class UpdateJobResult
    {
        public string Description { get; set; }

        public string Tags { get; set; }

        public bool WithWorkItemId { get; set; }

        public string Id { get; set; }

        public string RelServerPath { get; set; }

        public string ParentFolderPath { get; set; }

        public string Extension { get; set; }

        public string Name { get; set; }

        public int Result { get; set; }

        public string Component { get; set; }

        public bool IsFolder { get; set; }

        public bool IsOperationSuccess { get; set; }

        public BindingInfoCollection BindingInfo { get; set; }


    }
}
