/*
 * Holds three module settings typed as the abstract Module. Reading them needs a converter such as
 * ModuleConverter to pick the concrete class.
 */
using Newtonsoft.Json;
using System;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class SystemSettings
    {
        [JsonProperty("BaselineSettings")]
        public Module BaselineSettings { get; set; }

        [JsonProperty("ReviewManagementSettings")]
        public Module ReviewManagementSettings { get; set; }

        [JsonProperty("GeneralSettings")]
        public Module GeneralSettings { get; set; }
    }
}
