/*
 * Tree node with display text and value, an integer id and parentid linking it to its parent, and
 * its nested child nodes.
 */
#region

using System.Collections.Generic;

#endregion

namespace torneTo.Web.UI.Models.ProjecBasedDataInfo
{
    public class AreaIterationItemInfo
    {
        public string text { get; set; }
        public string value { get; set; }
        public int id { get; set; }
        public int parentid { get; set; }
        public bool hasChildren { get; set; }
        public List<AreaIterationItemInfo> children { get; set; }
    }
}
