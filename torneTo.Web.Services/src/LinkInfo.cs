/*
 * Data contract for one work item link, serialized with an empty namespace: the related item's id,
 * the link type name, the linked item's details and a status code for that link.
 */
#region using directives.

using System.Runtime.Serialization;

#endregion

namespace torneTo.Web.Services
{
    using torneTo.BAL;
    using torneTo.Web.Common;

    [DataContract(Name = "LinkInfo", Namespace = "")]
    public class LinkInfo
    {
        [DataMember(Name = "RelatedWorkItemId")]
        public int RelatedWorkItemId { get; set; }

        [DataMember(Name = "LinkType")]
        public string LinkType { get; set; }

        [DataMember(Name = "LinkedWorkItemInfo")]
        public WorkItemInfo LinkedWorkItemInfo { get; set; }

        [DataMember(Name = "StatusCode")]
        public WAStatusCode StatusCode { get; set; }

    }
}
