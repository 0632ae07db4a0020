/*
 * Plain tree node for a query-folder combo tree: an integer id and parentid tie each node to its
 * parent, and the children list nests further nodes beside text, value, querytext, guid and tag
 * strings.
 */
using System.Collections.Generic;
using System.Web;

namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    public class ComboTreeQueryFolderTreeViewItem
    {
        public string text { get; set; }
        public string value { get; set; }
        public int id { get; set; }
        public int parentid { get; set; }
        public bool hasChildren { get; set; }
        public List<ComboTreeQueryFolderTreeViewItem> children { get; set; }
        public string querytext { get; set; }
        public string guid { get; set; }
        public string tag { get; set; }
    }
}
