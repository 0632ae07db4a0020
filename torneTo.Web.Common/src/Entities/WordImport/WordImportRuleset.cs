using System.Collections.Generic;

namespace torneTo.Web.Common
{
    /// <summary>
    /// The rule set files for Word import: the module's defaults and the user's saved ones.
    /// </summary>
    public class WordImportRuleset
    {
        public List<string> DefaultRulesetFile { get; set; }

        public List<string> RulesetFiles { get; set; }
    }
}
