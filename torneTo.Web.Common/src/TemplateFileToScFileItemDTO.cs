/*
 * Represents a template file as an item of the tree built on TemplateItemToScItemDTO, adding the
 * file guid, extension, type and content. Its IsFolder and imageUrl overrides are computed and
 * ignore assignment, so deserializing cannot change them.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TemplateFileToScFileItemDTO")]
    public class TemplateFileToScFileItemDTO : TemplateItemToScItemDTO
    {
        [DataMember(Name = "FileGuid")]
        public string FileGuid { get; set; }

        /// <summary>
        /// Always false for files; the empty setter keeps the member writable for serialization
        /// while dropping the value.
        /// </summary>
        [DataMember(Name = "IsFolder")]
        public override bool IsFolder
        {
            get
            {
                return false;
            }
            set
            {

            }
        }
        [DataMember(Name = "imageUrl")]
        public override string imageUrl
        {
            // Picks the icon from the inherited IsMetaTemplate: true gives the meta-template icon,
            // false the document icon.
            get
            {
                if (IsMetaTemplate)
                {
                    return @"../Content/Icons/meta-template-black.ico";
                }
                return @"../Content/Icons/document-template-black.ico";
            }
            set { }
        }

        [DataMember(Name = "fileExtension")]
        public string FileExtension { get; set; }

        [DataMember(Name = "fileType")]
        public FileType FileType { get; set; }

        [DataMember(Name = "fileContent")]
        public string FileContent { get; set; }

        [DataMember(Name = "templateTreeItemContent")]
        public string TemplateTreeItemContent { get; set; }
    }
}
