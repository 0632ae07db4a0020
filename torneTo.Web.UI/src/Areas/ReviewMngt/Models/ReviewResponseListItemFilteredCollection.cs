using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the review response information
    /// </summary>
    [DataContract(Name = "ReviewResponseListItemFilteredCollection", Namespace = "")]
    public class ReviewResponseListItemFilteredCollection
    {
        /// <summary>
        /// Holds the Review id.
        /// </summary>
        [DataMember(Name = "ReviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// Holds the Review Response Items
        /// </summary>
        [DataMember(Name = "ResponseItems")]
        public List<ReviewResponseListItem> ResponseItems { get; set; }

        /// <summary>
        /// Holds the current page number
        /// </summary>
        [DataMember(Name = "CurrentPageNumber")]
        public int CurrentPageNumber { get; set; }

        /// <summary>
        /// Holds the total number of pages
        /// </summary>
        [DataMember(Name = "TotalPageCount")]
        public int TotalPageCount { get; set; }

        /// <summary>
        /// Holds the total number of review responses
        /// </summary>
        [DataMember(Name = "TotalResponseCount")]
        public int TotalResponseCount { get; set; }
    }
}
