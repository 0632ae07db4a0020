/*
 * Settings of the smart docs module with two features. Both are in the searched list, font
 * settings first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class SmartDocsSettings : Module
    {
        [JsonProperty("SmartEditorFontSettings")]
        public Feature SmartEditorFontSettings { get; set; }

        [JsonProperty("SmartDocAreaFieldSettings")]
        public Feature SmartDocAreaFieldSettings { get; set; }
        /// <summary>
        /// Filled on first lookup and kept, so it reflects the two properties as they stood then.
        /// </summary>
        private List<Feature> Features;

        public override List<Feature> GetFeatureList()
        {
            return Features ?? (Features = new List<Feature>() { SmartEditorFontSettings, SmartDocAreaFieldSettings });
        }
    }
}
