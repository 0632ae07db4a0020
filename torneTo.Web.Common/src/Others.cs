/*
 * Name-value string pair; ConfigField keeps a list of these under its Others key.
 */
using Newtonsoft.Json;
using System;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class Others
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
