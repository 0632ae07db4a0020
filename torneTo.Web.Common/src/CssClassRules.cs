using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the css Calss Rules Name and Value.
    /// </summary>
    [DataContract(Name = "cssClassRules ", Namespace = "")]
    [Serializable]
    public class CssClassRules
    {
        /// <summary>
        /// Gets or sets the css class name.
        /// </summary>
        [DataMember(Name = "className")]
        public string? ClassName { get; set; }

        /// <summary>
        /// Gets or sets the css class value.
        /// </summary>
        [DataMember(Name = "classValue")]
        public string? ClassValue { get; set; }
    }
}
