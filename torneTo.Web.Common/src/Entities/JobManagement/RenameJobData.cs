/*
 * Describes one rename: the item's relative path and parent folder, its old and new values,
 * operation and component strings, access token key, status and result, and the folder and work
 * item flags.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class RenameJobData
    {
        public string Type { get; set; }
        public string RelServerPath { get; set; }
        public string ParentFolderPath { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string Operation { get; set; }
        public string Component { get; set; }
        public string AccessTokenKey { get; set; }
        public string OperationStatus { get; set; }
        public string Result { get; set; }
        public bool IsFolder { get; set; }

        public bool WithWorkItemId { get; set; }



    }




}
