/*
 * Data contract carrying one exported spreadsheet's folder path, file name, created and modified
 * dates as preformatted strings, work item count and file URL; with no Namespace set on the
 * contract, the serializer uses its default namespace, derived from the CLR namespace.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.ExportExcel
{
    [Serializable]
    [DataContract(Name = "exportFileDetailsToExcel")]
    public class ExportFileDetailsToExcel
    {
        [DataMember(Name = "folderPath")]
        public string FolderPath { get; set; }
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "modifiedDate")]
        public string ModifiedDate { get; set; }
        
        [DataMember(Name = "workItemCount")]
        public int WorkItemCount { get; set; }

        [DataMember(Name = "fileUrl")]
        public string FileUrl { get; set; }
    }
}
