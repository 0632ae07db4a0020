/*
 * Settings classes for JSON serialization, with module settings grouped under UserSettings and
 * attached to a named collection that can be cloned.
 */
using Newtonsoft.Json;
using System;

namespace torneTo.Web.Common
{    
    //User Settings
    [Serializable]
    public class UserSettings
    {
        [JsonProperty("BaselineSettings")]
        public Module BaselineSettings { get; set; }

        [JsonProperty("ReviewManagementSettings")]
        public Module ReviewManagementSettings { get; set; }

        [JsonProperty("GeneralSettings")]
        public Module GeneralSettings { get; set; }   

        [JsonProperty("SmartDocsSettings")]
        public Module SmartDocsSettings { get; set; }

        [JsonProperty("VersionPackageSettings")]
        public Module VersionPackageSettings { get; set; }
    }

    [Serializable]
    public class CollectionSettings : ICloneable
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("UserSettings")]
        public UserSettings UserSettings { get; set; }

        /// <summary>
        /// Id and Name are copied, but UserSettings is the same reference, so changes made through
        /// the clone's settings also show in the original.
        /// </summary>
        public object Clone()
        {
            return new CollectionSettings
            {
                Id = this.Id,
                Name = this.Name,
                UserSettings = this.UserSettings
            };
        }
    }
}
