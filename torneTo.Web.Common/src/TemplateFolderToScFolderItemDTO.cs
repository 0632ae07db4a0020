/*
 * Represents a template folder in the same tree as TemplateFileToScFileItemDTO, with child items
 * and a rights management value. Its id, IsFolder, hasChildren and imageUrl are computed overrides
 * whose setters drop values, so only RelServerPath and Children decide them.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TemplateFolderToScFolderBridge", Namespace = "")]
    public class TemplateFolderToScFolderItemDTO : TemplateItemToScItemDTO
    {
        /// <summary>
        /// The id is the inherited relative server path, so two items with the same path share an
        /// id.
        /// </summary>
        [DataMember(Name = "id")]
        public override string id
        {
            get
            {
                return RelServerPath;
            }
            set { }
        }

        [DataMember(Name = "isFolder")]
        public override bool IsFolder
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        [DataMember(Name = "SubItemCollection")]
        public TemplateItemToScItemCollectionDTO Children { get; set; }

        [DataMember(Name = "isRoot")]
        public bool isRoot { get; set; }


        [DataMember(Name = "hasChildren")]
        public override bool hasChildren
        {
            // A null Children reports true, the same as a non-empty list; only an empty list gives
            // false. Example: null gives true, 0 items give false, 3 items give true.
            get
            {
                if (Children == null)
                {
                    return true;
                }
                else if (Children.Count > 0)
                {
                    return true;
                }
                return false;
            }
            set
            {

            }
        }

        [DataMember(Name = "imageUrl")]
        public override string imageUrl
        {
            get
            {
                return @"../Content/Icons/MRFF-folder.ico";
            }
            set { }
        }

        [DataMember(Name = "rightsManagementFeature")]
        public string RightsManagementFeature { get; set; }
    }
}
