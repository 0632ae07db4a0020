/*
 * Tree node for a query folder: string id, display text, nested children and a QueryText string.
 */
using System.Collections.Generic;

namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    public class QueryFolderTreeViewItem
    {
        public string text { get; set; }
        public string id { get; set; }
        public bool hasChildren { get; set; }
        public List<QueryFolderTreeViewItem> children { get; set; }
        public string QueryText { get; set; }
    }
}
