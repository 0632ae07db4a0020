/*
 * User-to-role pairs read from and written to JSON, and a collection wrapper that holds a list of
 * them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{    

    [Serializable]
    public class UsersDefaultRole
    {
        [JsonProperty("User")]
        public string User { get; set; }

        [JsonProperty("Role")]
        public string Role { get; set; }
    }

    [Serializable]
    public class UsersDefaultRoleCollection
    {
        /// <summary>
        /// This property has no JsonProperty attribute, so it serializes under its own property
        /// name.
        /// </summary>
        public List<UsersDefaultRole> UsersDefaultRole { get; set; }
    }
}
