/*
 * Describes a template tree item, a file by default, with its name, type, content, image and
 * server path, plus flags for enabled, override, meta and recycle templates. TemplateFolder
 * derives from it, and the two KnownType entries let a TemplateFile-typed member, such as a
 * folder's children, carry either type through data contract serialization.
 */
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "templateFile")]
    [KnownType(typeof(TemplateFolder))]
    [KnownType(typeof(TemplateFile))]
    public class TemplateFile
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// On a file the id always returns TemplateGuidId, and the empty setter drops incoming
        /// values, so a received id never replaces the guid. It is virtual so TemplateFolder can
        /// keep its own id; both id and templateGuidId go on the wire.
        /// </summary>
        [DataMember(Name = "id")]
        public virtual string id
        {
            get { return TemplateGuidId; }
            set { }
        }

        /// <summary>
        /// Set to true in the initializer, so a newly constructed item reads as enabled unless
        /// changed.
        /// </summary>
        [DataMember(Name = "isEnable")]
        public bool IsEnable { get; set; } = true;        

        [DataMember(Name = "fileType")]
        public FileType FileType { get; set; }

        [DataMember(Name = "fileContent")]
        public string FileContent { get; set; }

        [DataMember(Name = "imageUrl")]
        public string imageUrl { get; set; }

        [DataMember(Name = "imageContent")]
        public string ImageContent { get; set; }

        [DataMember(Name = "fileServerPath")]
        public string FileServerPath { get; set; }

        [DataMember(Name = "fileExtension")]
        public string FileExtension { get; set; }

        [DataMember(Name = "overrideTemplate")]
        public bool OverrideTemplate { get; set; }

        [DataMember(Name = "templateGuidId")]
        public string TemplateGuidId { get; set; }

        [DataMember(Name = "templateTreeItemContent")]
        public string TemplateTreeItemContent { get; set; }

        [DataMember(Name = "isMetaTemplate")]
        public bool IsMetaTemplate { get; set; }

        [DataMember(Name = "isRecycleTemplate")]
        public bool IsRecycleTemplate { get; set; }

        [DataMember(Name = "excludeDeletedWIType")]
        public bool ExcludeDeletedWIType { get; set; }
    }
}
