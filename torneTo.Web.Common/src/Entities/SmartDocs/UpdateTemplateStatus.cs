using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.SmartDocs
{
    /// <summary>
    /// Defines the <see cref="UpdateTemplateStatus" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "UpdateTemplateStatus", Namespace = "")]
    public class UpdateTemplateStatus
    {
        /// <summary>
        /// Gets or sets the StatusCode.
        /// </summary>
        [DataMember(Name = "StatusCode")]
        public WAStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the TemplateName.
        /// </summary>
        [DataMember(Name = "templateName")]
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the SmartDocFileName.
        /// </summary>
        [DataMember(Name = "smartDocFileName")]
        public string SmartDocFileName { get; set; }

        /// <summary>
        /// Gets or sets the Message.
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
