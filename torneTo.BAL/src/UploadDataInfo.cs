/*
 * Describes one file upload for data-contract serialization: the file's name, target folder, type
 * and bytes, whether to check it out, and optional work item details such as id, template, area
 * path, description and tags.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace torneTo.BAL
{

    /// <summary>
    /// Every property carries DataMember without a Name, so each is serialized under its own
    /// property name.
    /// </summary>
    [DataContract]
    public class UploadDataInfo
    {
        [DataMember]
        public string FileName
        {
            set;
            get;
        }

        [DataMember]
        public string ParentFolder
        {
            set;
            get;
        }

        [DataMember]
        public string Type
        {
            set;
            get;
        }

        /// <summary>
        /// The whole file content travels inside this one object.
        /// </summary>
        [DataMember]
        public byte[] FileData
        {
            set;
            get;
        }

        [DataMember]
        public bool CheckOutFile
        {
            set;
            get;
        }

        [DataMember]
        public bool WithWorkItem
        {
            set;
            get;
        }

        [DataMember]
        public string WorkItemId
        {
            set;
            get;
        }

        [DataMember]
        public string TemplateName
        {
            set;
            get;
        }

        [DataMember]
        public string AreaPath
        {
            set;
            get;
        }

        [DataMember]
        public string Description
        {
            set;
            get;
        }

        [DataMember]
        public string Tags
        {
            set;
            get;
        }
    }
}
