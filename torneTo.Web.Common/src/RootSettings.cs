/*
 * Top of the settings document: an identifier, a version string, and user, per-collection and
 * system settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable()]
    public class RootSettings
    {
        [JsonProperty("MongoGuid")]
        public Guid MongoGuid { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("UserSettings")]
        public UserSettings UserSettings { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Json.NET maps it by its own name, CollectionSettings.
        /// </summary>
        public List<CollectionSettings> CollectionSettings { get; set; }

        [JsonProperty("SystemSettings")]
        public SystemSettings SystemSettings { get; set; }
    }
}
