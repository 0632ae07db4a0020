/*
 * Groups two nullable lists, template config entries and template responses; both stay null until
 * assigned.
 */
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    public class AliceBotTemplateConfiguration
    {
        public IList<AliceBotTemplateConfig>? Config { get; set; }
        public IList<AliceBotTemplateResponse>? Responses { get; set; }
    }
}
