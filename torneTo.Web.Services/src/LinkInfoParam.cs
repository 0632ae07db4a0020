#region using directives.

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace torneTo.Web.Services
{
    /// <summary>
    /// Input for a link request: one link type applied to every id in LinkIds, plus an optional
    /// comment.
    /// </summary>
    [DataContract(Name = "LinkInfoParam", Namespace = "")]
    public class LinkInfoParam
    {
        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "LinkIds")]
        public List<int> LinkIds { get; set; }

        [DataMember(Name = "Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// flag determining whether we need to set work item info or not.
        /// set true when user wants to link same project top whole hierarachy.
        /// </summary>
        [DataMember(Name = "duplicateWiInfo")]
        public bool DuplicateWiInfo { get; set; }

    }
}
