using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the report configuration files.
    /// </summary>
    [DataContract(Name = "ReportConfigurationItem", Namespace = "")]
    [Serializable]
    public class ReportConfigurationItem
    {
        /// <summary>
        /// Gets or sets the customized xml files.
        /// </summary>
        [DataMember(Name = "XmlFiles")]
        public List<string>? XmlFiles { get; set; }

        /// <summary>
        /// Gets or sets the customized css files.
        /// </summary>
        [DataMember(Name = "CssFiles")]
        public List<string>? CssFiles { get; set; }

        /// <summary>
        /// Gets or sets the other xml files.
        /// </summary>
        [DataMember(Name = "OtherXmlFiles")]
        public List<string>? OtherXmlFiles { get; set; }

        /// <summary>
        /// Gets or sets the other css files.
        /// </summary>
        [DataMember(Name = "OtherCssFiles")]
        public List<string>? OtherCssFiles { get; set; }
    }
}
