/*
 * Adds a root flag, a folder id and a fileIdies string to the inherited folder item.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    public class ReviewWrapperFolderItem : ScFolderItem
    {
        public bool isRoot { get; set; }
        public string fileIdies { get; set; }
        public string folderId { get; set; }
    }
}
