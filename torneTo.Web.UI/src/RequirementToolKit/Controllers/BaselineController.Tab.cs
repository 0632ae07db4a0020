namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController
    {
        /// <summary>The baseline tab string, as the extension points name their tab.</summary>
        public string GetTabIdentification()
        {
            return CONST_BASELINE_TAB_STRING;
        }
    }
}
