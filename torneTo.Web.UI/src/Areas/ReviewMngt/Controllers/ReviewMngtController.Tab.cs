namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController
    {
        /// <summary>The review management tab string, as the extension points name their tab.</summary>
        public string GetTabIdentification()
        {
            return CONST_REVIEWMNGT_TAB_STRING;
        }
    }
}
