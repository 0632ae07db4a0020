/*
 * One page of response items for one review, plus the current page number and totals over all
 * pages. Every count is set by the caller, and nothing checks them against ResponseItems or
 * against each other.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "ReviewResponseItemFilteredCollection", Namespace = "")]
    public class ReviewResponseItemFilteredCollection
    {
        [DataMember(Name = "ReviewId")]
        public int ReviewId { get; set; }

        [DataMember(Name = "ResponseItems")]
        public List<ReviewResponseItem> ResponseItems { get; set; }

        [DataMember(Name = "CurrentPageNumber")]
        public int CurrentPageNumber { get; set; }

        [DataMember(Name = "TotalPageCount")]
        public int TotalPageCount { get; set; }

        [DataMember(Name = "TotalResponseCount")]
        public int TotalResponseCount { get; set; }
    }
}
