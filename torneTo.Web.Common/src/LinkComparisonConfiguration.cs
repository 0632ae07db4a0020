using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the LinkComparisonConfiguration.
    /// </summary>
    [DataContract(Name = "LinkComparisonConfiguration", Namespace = "")]
    public class LinkComparisonConfiguration
    {
        /// <summary>
        /// Gets or sets the IsGlobalLinkComparison flag.
        /// </summary>
        [DataMember(Name = "isGlobalLinkComparison")]
        public bool IsGlobalLinkComparison { get; set; }

        /// <summary>
        /// Serialized under the camel-case name, which differs from the member name in casing only.
        /// </summary>
        [DataMember(Name = "isContextualToggleBtnVisible")]
        public bool IsContextualToggleBtnVisible { get; set; }
    }
}
