/*
 * Represents one value of a configurable field with its selection flag, related name/value pairs
 * and an opaque custom data string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class ConfigureParameterFieldValues
    {
        [DataMember(Name = "configureFieldRefValue")]
        public string? ConfigureFieldValue { get; set; }

        [DataMember(Name = "isSelected")]
        public bool IsSelected { get; set; }
        /// <summary>
        /// Stays null rather than empty when no pairs were supplied, so callers check it before
        /// iterating.
        /// </summary>
        [DataMember(Name = "configureParamsPair")]
        public List<PropertyPair>? ConfigureParamsPair { get; set; }
        [DataMember(Name = "customData")]
        public string? CustomData { get; set; }
    }
}
