
/*
 * Carries script and style bundle strings grouped by UI library, plus flags for optional
 * review-dialog and FreeLancer content; it only stores values and builds no bundles.
 */
namespace torneTo.Web.UI.Models
{
    public class MRScriptBundle
    {
        public string KendoScriptBundle { get; set; }

        public string JQXScriptBundle { get; set; }

        public string IGPluginScriptBundle { get; set; }

        public string OtherScriptBundle { get; set; }

        public string OtherStylesBundle { get; set; }

        public bool IncludeReviewDialog { get; set; }

        public string SfScriptBundle { get; set; }

        public string SfCommonScriptBundle { get; set; }

        public string SfDependentBundle { get; set; }

        /// <summary>
        /// Kept apart from the two FreeLancer bundle strings that follow, so setting one does not
        /// set the others.
        /// </summary>
        public bool IncludeFreeLancerBundles { get; set; }

        public string FreeLancerScriptBundle { get; set; }

        public string FreeLancerStylesBundle { get; set; }   
    }
}
