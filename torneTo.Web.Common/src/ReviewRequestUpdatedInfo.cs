/*
 * Pairs a string id with an updated flag, serialized as id and updated.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class ReviewRequestUpdatedInfo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "updated")]
        public bool Updated { get; set; }
    }
}
