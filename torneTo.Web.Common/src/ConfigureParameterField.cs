/*
 * Represents one configurable field, identified by its reference name, with its candidate values
 * and a selection flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class ConfigureParameterField
    {
        [DataMember(Name = "configureFieldRefName")]
        public string? ConfigureFieldRefName
        {
            get; set;
        }
        /// <summary>
        /// Each value carries its own selection flag and name/value pairs, so selection is tracked
        /// at both the field and the value level.
        /// </summary>
        public List<ConfigureParameterFieldValues>? ConfigureParameterFieldValues
        {
            get; set;
        }
        [DataMember(Name = "isSelected")]
        public bool IsSelected
        {
            get;
            set;
        }
    }
}
