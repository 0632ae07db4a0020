/*
 * One setting group: a list of named config fields and a list of relation link types.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class Feature
    {
        [JsonProperty("ConfigField")]
        public List<ConfigField> ConfigField { get; set; }
        [JsonProperty("RelationLinkType")]
        public List<RelationLinkType> RelationLinkType { get; set; }
    }
}
