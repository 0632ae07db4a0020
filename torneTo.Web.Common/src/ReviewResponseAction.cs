using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// This class stores the details of the review response action
    /// </summary>
    [DataContract(Name = "reviewResponseAction ", Namespace = "")]
    public class ReviewResponseAction
    {
        /// <summary>
        /// ResponseItemId
        /// </summary>
        [DataMember(Name = "responseItemId")]
        public int ResponseItemId { get; set; }

        /// <summary>
        /// ReviewId
        /// </summary>
        [DataMember(Name = "reviewId")]
        public int ReviewId { get; set; }

        /// <summary>
        /// ReviewName
        /// </summary>
        [DataMember(Name = "reviewName")]
        public string ReviewName { get; set; }

        /// <summary>
        /// CustomState
        /// </summary>
        [DataMember(Name = "customState")]
        public string CustomState { get; set; }

        /// <summary>
        /// EmailContent
        /// </summary>
        [DataMember(Name = "emailContent")]
        public string EmailContent { get; set; }

        /// <summary>
        /// EmailSubject
        /// </summary>
        [DataMember(Name = "emailSubject")]
        public string EmailSubject { get; set; }

        /// <summary>
        /// ReviewStates
        /// </summary>
        [DataMember(Name = "reviewStates")]
        public ReviewStates ReviewStates { get; set; }

        /// <summary>
        /// ReviewResponserAction
        /// </summary>
        [DataMember(Name = "reviewResponserAction")]
        public ReviewResponserAction ReviewResponserAction { get; set; }

        /// <summary>
        /// WorkitemUrl
        /// </summary>
        [DataMember(Name = "workitemUrl")]
        public string WorkitemUrl { get; set; }

    }
}
