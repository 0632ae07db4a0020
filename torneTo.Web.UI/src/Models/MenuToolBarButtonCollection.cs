using System.Collections.Generic;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents the List of buttons to be added in Menutoolbar
    /// </summary>
    public class MenuToolBarButtonCollection:List<MenuToolBarButton>
    {

    }


}
