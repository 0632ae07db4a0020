/*
 * Data contract for one file upload: the file name, parent folder, type, raw bytes and template
 * name, plus flags for checking the file out and for linking it to a work item.
 */
using System;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [DataContract(Name = "UploadDataInfo", Namespace = "")]
    public class UploadDataInfo
    {
        [DataMember(Name = "FileName")]
        public String FileName { get; set; }

        [DataMember(Name = "ParentFolder")]
        public String ParentFolder { get; set; }

        [DataMember(Name = "Type")]
        public String Type { get; set; }

        [DataMember(Name = "FileData")]
        public Byte[] FileData { get; set; }

        [DataMember(Name = "CheckOutFile")]
        public Boolean CheckOutFile { get; set; }

        [DataMember(Name = "WithWorkItem")]
        public Boolean WithWorkItem { get; set; }

        /// <summary>
        /// No Name is given here, so the member serializes under its property name, WorkItemId.
        /// </summary>
        [DataMember]
        public string WorkItemId { get; set; }

        [DataMember(Name = "TemplateName")]
        public String TemplateName { get; set; }
    }
}
