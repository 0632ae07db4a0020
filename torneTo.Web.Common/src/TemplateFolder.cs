/*
 * Marks a template item as a folder with child items, reusing every TemplateFile member and
 * changing how id works. IsFolder and hasChildren always return true whatever is assigned, so
 * every folder reports children even when Children is null or empty.
 */
using System.Runtime.Serialization;
using System;
namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TemplateFolder")]
    public class TemplateFolder : TemplateFile
    {
        /// <summary>
        /// Starts empty so the getter falls back to Name.
        /// </summary>
        string _folderId = string.Empty;

        [DataMember(Name = "id")]
        public override string id
        {
            // Unlike a file, a folder's id can be set; when it is null or empty the getter copies
            // Name into the field and keeps it, so a later rename does not change it. Example:
            // Name "Specs" with no id gives id "Specs", and renaming afterward still returns
            // "Specs".
            get
            {
                if (string.IsNullOrEmpty(_folderId))
                {
                    _folderId = Name;
                }
                return _folderId;
            }
            set { _folderId = value; }
        }

        [DataMember(Name = "isFolder")]
        public bool IsFolder
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        [DataMember(Name = "hasChildren")]
        public bool hasChildren
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        [DataMember(Name = "children")]
        public TemplateFileCollection Children { get; set; }

        [DataMember(Name = "rightsmanagementfeature")]
        public string Rightsmanagementfeature { get; set; }
    }
}
