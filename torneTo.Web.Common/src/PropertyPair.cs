using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the Property pair(Name and Value).
    /// </summary>
    [DataContract(Name = "PropertyPair", Namespace = "")]
    [Serializable]
    public class PropertyPair
    {
        /// <summary>
        /// Gets or sets the property name.
        /// </summary>
        [DataMember(Name = "name")]
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [DataMember(Name = "value")]
        public string? Value { get; set; }

        /// <summary>
        /// Marks a Value that holds HTML markup rather than plain text.
        /// </summary>
        [DataMember(Name = "isHtml")]
        public bool IsHtml { get; set; }
    }
}
