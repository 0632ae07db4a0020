/*
 * Named list of WIQueryFolder, used for a folder's SubFolders.
 */
using System.Collections.Generic;

namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    public class WIQueryFolderCollection : List<WIQueryFolder>
    {
    }
}
