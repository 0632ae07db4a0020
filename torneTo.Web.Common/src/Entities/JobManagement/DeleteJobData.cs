/*
 * Describes one item to delete: its relative server path, folder flag, access token key, and
 * status and result strings, plus the work item fields WithWorkItemId, WorkItemId, isDeleteWI and
 * BindingInfo, with CustomData as a free string.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class DeleteJobData
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string RelServerPath { get; set; }
        public string AccessTokenKey { get; set; }
        public string OperationStatus { get; set; }
        public string Result { get; set; }
        public bool IsFolder { get; set; }
        public bool WithWorkItemId { get; set; }
        public string CustomData { get; set; }
        public BindingInfoCollection BindingInfo { get; set; }

        public int WorkItemId { get; set; }

        public bool isDeleteWI { get; set; }
    }
}
