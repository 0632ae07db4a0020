/*
 * Describes a folder node for a tree view: text mirrors Name, and IsFolder is always true because
 * its setter ignores assignments.
 */
namespace torneTo.Web.UI.Areas.Traceability.Models
{
    public class TraceabilityFolderInfo
    {
        #region Public Properties

        public string id { get; set; }

        public bool hasChildren { get; set; }

        public string Name { get; set; }

        public string text { get { return this.Name; } }

        public bool IsFolder { get { return true; } set { } }

        #endregion
    }
}
