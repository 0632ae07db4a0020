/*
 * Settings of the version package module with one feature, VersionPkgMetaDataInfo, which is also
 * the only one the name indexer searches.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class VersionPackageSettings : Module
    {
        [JsonProperty("VersionPkgMetaDataInfo")]
        public Feature VersionPkgMetaDataInfo { get; set; }

        private List<Feature> Features;

        public override List<Feature> GetFeatureList()
        {
            return Features ?? (Features = new List<Feature>() { VersionPkgMetaDataInfo });
        }
    }
}
