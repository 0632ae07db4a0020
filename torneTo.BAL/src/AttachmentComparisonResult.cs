using System.Runtime.Serialization;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    /// <summary>
    /// Contain attachment comparison result
    /// </summary>
    [DataContract(Namespace = "")]
    public class AttachmentComparisonResult
    {
        #region "Public Properties"

        /// <summary>
        /// The name of attachment
        /// </summary>
        [DataMember]
        public string AttachmentName { get; set; }

        /// <summary>
        /// The uri of atachment
        /// </summary>
        [DataMember]
        public string AttachmentUri { get; set; }

        /// <summary>
        /// The last updated date of the attachment
        /// </summary>
        [DataMember]
        public string AttachmentDate { get; set; }

        /// <summary>
        /// The size of the attachment
        /// </summary>
        [DataMember]
        public string AttachmentSize { get; set; }

        /// <summary>
        /// The comments of attachment
        /// </summary>
        [DataMember]
        public string AttachmentComments { get; set; }

        /// <summary>
        /// The comparison result of the attachment.
        /// </summary>
        [DataMember]
        public AttachmentComparisonResultEnum AttachmentComparisonStatus { get; set; }

        #endregion
    }
}
