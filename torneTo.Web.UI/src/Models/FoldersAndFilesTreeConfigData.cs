/*
 * Plain settings holder with no logic or defaults. It carries a name, HTML attributes, a CSS
 * class, client event handler names as strings, the action, controller and area that supply data,
 * file-type and component filters, and check box and horizontal scrollbar flags. Strings stay null
 * and flags false until a caller sets them.
 */
namespace torneTo.Web.UI.Models
{
    public class FoldersAndFilesTreeConfigData
    {
        #region Misc Properties
        public string Name { get; set; }

        public string HtmlAttributes { get; set; }
        
        public string OnDataBound { get; set; }

        public string OnSelect { get; set; }

        public string OnRequestEnd { get; set; }

        public string OnCheckBoxCheck { get; set; }

        #endregion

        #region Data Source Properties
        public string ActionName { get; set; }

        public string ControllerName { get; set; }

        public string AreaName { get; set; }
        #endregion

        #region Filter Parameters Values
        public string FileTypes { get; set; }

        public string ComponentName { get; set; }
        #endregion

        #region Check Boxes Properties
        public bool CheckBoxes { get; set; }

        public bool ShowCheckBoxOnFolder { get; set; }
        #endregion

        #region ClientSide Events
        public string OnExpand { get; set; }

        public string OnCollapse { get; set; }
        #endregion
        public string CssClass { get; set; }
        public bool ShowHorizontalScrollbar { get; set; }
    }
}
