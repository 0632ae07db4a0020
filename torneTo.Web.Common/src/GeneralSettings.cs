/*
 * Settings of the general module, one Feature per JSON key. The inherited name indexer searches
 * only five features: PropertyPanel, WorkItemProperties, ProjectRepository, WorkitemDisplayFields
 * and CopilotModelSettings. The rest, such as DatePattern or AutoSaveSettings, are read only
 * through their own properties. PropertyPanelFieldExist gives a lookup limited to the property
 * panel.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class GeneralSettings : Module
    {
        [JsonProperty("PropertyPanel")]
        public Feature PropertyPanel { get; set; }

        [JsonProperty("WorkItemProperties")]
        public Feature WorkItemProperties { get; set; }

        [JsonProperty("ProjectRepository")]
        public Feature ProjectRepository { get; set; }

        [JsonProperty("ConfigureEmailSettings")]
        public Feature ConfigureEmailSettings { get; set; }

        [JsonProperty("SectionsConfigurations")]
        public Feature SectionsConfigurations { get; set; }

        [JsonProperty("PermissionsSettings")]
        public Feature PermissionsSettings { get; set; }

        [JsonProperty("ConfigParamsDefaultField")]
        public Feature ConfigParamsDefaultField { get; set; }

        [JsonProperty("DatePattern")]
        public Feature DatePattern { get; set; }

        [JsonProperty("TimePattern")]
        public Feature TimePattern { get; set; }

        [JsonProperty("DateTimePatternConfigurations")]
        public Feature DateTimePatternConfigurations { get; set; }

        [JsonProperty("WorkitemDisplayFields")]
        public Feature WorkitemDisplayFields { get; set; }

        [JsonProperty("WorkitemReadonlyFields")]
        public Feature WorkitemReadonlyFields { get; set; }

        [JsonProperty("WiFieldsForCompare")]
        public Feature WiFieldsForCompare { get; set; }

        [JsonProperty("WorkItemMapping")]
        public Feature WorkItemMapping { get; set; }

        [JsonProperty("HoverPopup")]
        public Feature HoverPopup { get; set; }

        [JsonProperty("AutoSaveSettings")]
        public Feature AutoSaveSettings { get; set; }

        [JsonProperty("SourceControlCredentials")]
        public Feature SourceControlCredentials { get; set; }

        [JsonProperty("TablePropertiesConfigurations")]
        public Feature TablePropertiesConfigurations { get; set; }

        [JsonProperty("SystemDefinedPropertiesConfigurations")]
        public Feature SystemDefinedPropertiesConfigurations { get; set; }

        [JsonProperty("CopilotModelSettings")]
        public Feature CopilotModelSettings { get; set; }

        /// <summary>
        /// Built lazily and never rebuilt. It keeps the feature references present on first use, so
        /// later property assignments do not reach the indexer.
        /// </summary>
        private List<Feature> Features;

        public override List<Feature> GetFeatureList()
        {
            // Order decides clashes. A name found in PropertyPanel hides the same name in
            // WorkItemProperties and every feature after it, because the indexer stops at its
            // first match.
            return Features ?? (Features = new List<Feature>() { PropertyPanel, WorkItemProperties, ProjectRepository, WorkitemDisplayFields, CopilotModelSettings });
        }

        /// <summary>
        /// Returns the first PropertyPanel field whose Name equals key exactly (case-sensitive).
        /// Returns null when the panel, its field list or a match is missing. No other feature is
        /// searched.
        /// </summary>
        public ConfigField PropertyPanelFieldExist(string key)
        {
            if (PropertyPanel != null && PropertyPanel.ConfigField != null && PropertyPanel.ConfigField.Count > 0)
                return PropertyPanel.ConfigField.Find(field => field.Name == key);
            else
                return null;
        }

        /// <summary>
        /// Declared after the methods but mapped like the other keys. This feature and the two
        /// below are not in the feature list.
        /// </summary>
        [JsonProperty("WorkItemConfigurations")]
        public Feature WorkItemConfigurations { get; set; }
        [JsonProperty("CompareLinksConfigurations")]
        public Feature CompareLinksConfigurations { get; set; }
        [JsonProperty("LinkWithSourceWorkItem")]
        public Feature LinkWithSourceWorkItem { get; set; }
    }
}
