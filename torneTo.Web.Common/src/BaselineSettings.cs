/*
 * Settings of the baseline module, one Feature per JSON key. GetFeatureList gathers all eight
 * features into the order that the inherited Module indexer searches when it looks up a
 * ConfigField by name. ModuleConverter creates an instance when the JSON path ends in
 * BaselineSettings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class BaselineSettings : Module
    {
        [JsonProperty("CopyBaseline")]
        public Feature CopyBaseline { get; set; }

        [JsonProperty("CompareBaseline")]
        public Feature CompareBaseline { get; set; }

        [JsonProperty("SectionsConfigurations")]
        public Feature SectionsConfigurations { get; set; }

        [JsonProperty("WorkitemDisplayFields")]
        public Feature WorkitemDisplayFields { get; set; }

        [JsonProperty("WiFieldsForCompareBaseline")]
        public Feature WiFieldsForCompareBaseline { get; set; }

        [JsonProperty("FieldsConfigurations")]
        public Feature FieldsConfigurations { get; set; }

        [JsonProperty("LinkTypeForCopyBaseline")]
        public Feature LinkTypeForCopyBaseline { get; set; }

        [JsonProperty("HyperlinkInWorkitem")]
        public Feature HyperlinkInWorkitem { get; set; }

        /// <summary>
        /// Cache of the feature list, filled on the first GetFeatureList call. Json.NET skips it
        /// because it is private and has no attribute.
        /// </summary>
        private List<Feature> Features;

        /// <summary>
        /// The list captures the property values at its first call, so call this only after
        /// deserialization has set them. A property replaced later is not seen.
        /// </summary>
        public override List<Feature> GetFeatureList()
        {
            // CompareBaseline is listed last, so it wins no name clash over the other features.
            // Order sets which feature wins when two hold a field with the same name.
            return Features ?? (Features = new List<Feature>() { CopyBaseline, FieldsConfigurations, HyperlinkInWorkitem, LinkTypeForCopyBaseline, SectionsConfigurations, WiFieldsForCompareBaseline, WorkitemDisplayFields, CompareBaseline });
        }
    }
}
