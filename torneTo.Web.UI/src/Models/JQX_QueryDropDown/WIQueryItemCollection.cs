/*
 * Named list of WIQueryItem, used for a folder's Queries.
 */
namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    using System.Collections.Generic;

    public class WIQueryItemCollection : List<WIQueryItem>
    {
    }
}
