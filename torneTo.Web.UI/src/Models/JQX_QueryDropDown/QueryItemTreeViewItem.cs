/*
 * Leaf entry whose hasChildren always reads false and silently ignores assignments.
 */
namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    public class QueryItemTreeViewItem
    {
        public string Name { get; set; }
        public string id { get; set; }
        public bool hasChildren { get { return false; } set { } }
    }
}
