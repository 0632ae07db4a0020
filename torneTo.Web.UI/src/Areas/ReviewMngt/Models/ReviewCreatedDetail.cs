using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// Holds the details of the review created 
    /// </summary>
    [Serializable]
    [DataContract(Name = "ReviewCreatedDetail", Namespace = "")]
    public class ReviewCreatedDetail
    {
        /// <summary>
        /// Holds the review created serial number
        /// </summary>
        [DataMember(Name = "serialNumber")]
        public int SerialNumber { get; set; }

        /// <summary>
        /// Holds the the review id
        /// </summary>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// Holds the review title
        /// </summary>
        [DataMember(Name = "reviewTitle")]
        public string ReviewTitle { get; set; }

        /// <summary>
        /// Holds the review created author display name
        /// </summary>
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Holds the review created date
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        /// <summary>
        /// Holds the value indicating whether the review to be opened or not
        /// </summary>
        [DataMember(Name = "openReview")]
        public string OpenReview { get; set; }

        /// <summary>
        /// Holds the review url
        /// </summary>
        [DataMember(Name = "reviewUrl")]
        public string ReviewUrl { get; set; }
    }
}
