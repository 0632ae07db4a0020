/*
 * A data contract for one attachment, sent under the camel-case names given in each DataMember and
 * also marked Serializable.
 */
namespace torneTo.Web.Common.Entities
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>An attachment of a work item or test step, with its content when downloaded.</summary>
    [DataContract(Name = "attachmentInfo", Namespace = "")]
    [Serializable]
    public class AttachmentInfo
    {
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }
        [DataMember(Name = "uri")]
        public Uri Uri { get; set; }
        [DataMember(Name = "fileId")]
        public string FileId { get; set; }
        [DataMember(Name = "fileType")]
        public string FileType { get; set; }
        [DataMember(Name = "comments")]
        public string Comments { get; set; }
        /// <summary>
        /// Size is text, so it travels as already-formatted text.
        /// </summary>
        [DataMember(Name = "size")]
        public string Size { get; set; }
        [DataMember(Name = "attachedDateTime")]
        public string AttachedDateTime { get; set; }
        /// <summary>
        /// An int, so it reads 0 when never set.
        /// </summary>
        [DataMember(Name = "workitemId")]
        public int WorkitemId { get; set; }
        /// <summary>
        /// Serialized with the rest, so a filled FileContent enlarges every message carrying this
        /// object.
        /// </summary>
        [DataMember(Name = "fileContent")]
        public byte[] FileContent { get; set; }
        [DataMember(Name = "base64String")]
        public string Base64String { get; set; }
        [DataMember(Name = "comparisonStatusString")]
        public string ComparisonStatusString { get; set; }
        [DataMember(Name = "tag")]
        public string Tag { get; set; }
    }
}
