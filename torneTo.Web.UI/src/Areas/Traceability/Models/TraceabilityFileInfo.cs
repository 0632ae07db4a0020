/*
 * Describes a file as a leaf node for a tree view and can carry traceability editor settings.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.Traceability.Models
{
    public class TraceabilityFileInfo
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        #region Tree View properties
        // These properties are used in the context of a tree view
        public virtual string id { get { return "-1"; } set { } }
        /// <summary>
        /// The tree-view members are computed and virtual: id is always "-1", text mirrors Name,
        /// hasChildren and IsFolder are false, and imageUrl is empty. Their setters discard any
        /// assigned value.
        /// </summary>
        public virtual string text { get { return Name; } set { } }
        public virtual bool hasChildren { get { return false; } set { } }
        public virtual bool IsFolder { get { return false; } set { } }
        public virtual string imageUrl { get { return string.Empty; } }
        #endregion

        //Traceability Editor Info.
        public TraceabilityEditorInfo EditorInfo { get; set; }
    }
}
