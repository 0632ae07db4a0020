namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// The model (diagram) module: its tab in the workspace. The model pane itself is served by
    /// VSOTorneTo4TFSController.ModelPane.
    /// </summary>
    public class ModelController : BaseController
    {
        private const string CONST_MODEL_TAB_STRING = "MODEL|Model|Model|Index|ig-model-container|torneTo.Web.Model";

        public string GetTabIdentification()
        {
            return CONST_MODEL_TAB_STRING;
        }
    }
}
