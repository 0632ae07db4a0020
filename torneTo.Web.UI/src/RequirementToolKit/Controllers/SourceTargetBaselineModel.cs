/*
 * Holds two baseline info collections, one for copied targets and one for targets, so they can be
 * passed together.
 */
using torneTo.Web.Common;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public class SourceTargetBaselineModel
    {
        public BaselineInfoCollection TargetCopied { get; set; }

        public BaselineInfoCollection Target { get; set; }
    }
}
