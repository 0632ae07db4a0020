using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the Diagnostics response.
    /// </summary>
    [DataContract(Name = "DiagnosticsData", Namespace = "")]
    [Serializable]
    public class DiagnosticsData
    {
        /// <summary>
        /// Gets or sets the status of diagnostics response.
        /// </summary>
        [DataMember(Name = "status")]
        public string? Status { get; set; }

        /// <summary>
        /// Gets or sets the custom data of diagnostics response.
        /// </summary>
        [DataMember(Name = "customData")]
        public string? CustomData
        {
            // The content is free-form text that this type does not interpret.
            get;
            set;
        }
    }
}
