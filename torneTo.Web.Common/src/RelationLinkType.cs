using Newtonsoft.Json;
using System;

namespace torneTo.Web.Common
{
    /// <summary>
    /// A link type setting of a Feature: the link type's name and its configured value, read from the
    /// settings JSON like ConfigField.
    /// </summary>
    [Serializable()]
    public class RelationLinkType
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
