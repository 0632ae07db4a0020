namespace torneTo.Web.Common.Entities.JobManagement
{
    public class CopyJobResult
    {
        /// <summary>
        /// us this to get the same as a workitemId
        /// </summary>
        public bool IsWithWorkItemId { get; set; }     

        /// <summary>
        /// ID of item to be copied
        /// </summary>
        public string OrignalId { get; set; }

        /// <summary>
        /// ID of copied item
        /// </summary>
        public string CloneId { get; set; }
        public string CopiedRelServerPath { get; set; }
        public string RelServerPath { get; set; }
        public string CopiedParentFolderPath { get; set; }
        public string NewFileExistsRelServerPath { get; set; }
        public string Extension { get; set; }
        public string CopiedName { get; set; }
        public string Name { get; set; }
        public int Result { get; set; }
        public string Component { get; set; }
        public bool IsFolder { get; set; }
        public bool IsOperationSuccess { get; set; }
        /// <summary>
        /// Derived from RelServerPath in the same way: "/x/y" gives "/x". A path without '/'
        /// throws, and an assigned value is discarded.
        /// </summary>
        public string ParentFolderPath
        {
            get
            {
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
        /// <summary>
        /// A single string, despite its name. Any dictionary encoding inside it is decided by the
        /// caller.
        /// </summary>
        public string RelServerPathDictionary { get; set; }
    }
}
