using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class ConfigField
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Extra name and value pairs that belong to this field.
        /// </summary>
        [JsonProperty("Others")]
        public List<Others> Others { get; set; }

        /// <summary>
        /// Nested fields, e.g. the per work item type settings of a field configuration.
        /// </summary>
        [JsonProperty("Items")]
        public List<ConfigField> Items { get; set; }
    }
}
