/*
 * Holds the feature-group settings read from JSON. CommonFeatureGroups binds its properties to
 * lower-camel JSON keys through Newtonsoft attributes. FeaturesGroups has no such attributes, so
 * its properties keep their own names when serialized. ModulesGroup puts both kinds of group under
 * one section, along with flags for saving to the database and showing in the UI.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    public class CommonFeatureGroups
    {
        [JsonProperty("featureGroupId")]
        public string FeatureGroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("sectionId")]
        public string SectionId { get; set; }

        [JsonProperty("subFeatureGroups")]
        public List<string> SubFeatureGroups { get; set; }
    }

    public class FeaturesGroups : ICloneable
    {
        public List<string> Features { get; set; }

        public string FeatureGroupId { get; set; }

        public string SectionId { get; set; }

        public bool IsInherited { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public object Clone()
        {
            // This is a shallow copy: the clone shares the same Features list instance as the
            // original, so adding or removing a feature on either one changes both.
            return new FeaturesGroups
            {
                Features = Features,
                FeatureGroupId = FeatureGroupId,
                SectionId = SectionId,
                IsInherited = IsInherited,
                Name = Name,
                Value = Value,
            };
        }
    }

    public class ModulesGroup
    {
        public string SectionName { get; set; }

        public bool SaveOnDb { get; set; }

        public bool EnableOnUi { get; set; }

        public string SectionId { get; set; }

        public List<CommonFeatureGroups> CommonFeatureGroups { get; set; }

        public List<FeaturesGroups> FeaturesGroups { get; set; }
    }
}
