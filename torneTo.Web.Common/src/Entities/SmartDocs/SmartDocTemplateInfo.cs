using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.SmartDocs
{
    /// <summary>
    /// Defines the <see cref="SmartDoctemplateInfo" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SmartDoctemplateInfo", Namespace = "")]
    public class SmartDoctemplateInfo
    {
        /// <summary>
        /// Gets or sets the FileName.
        /// </summary>
        [DataMember(Name = "smartDocFileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the TemplateGuid.
        /// </summary>
        [DataMember(Name = "templateGuid")]
        public string TemplateGuid { get; set; }

        /// <summary>
        /// Gets or sets the TemplateName.
        /// </summary>
        [DataMember(Name = "templateName")]
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the ImageUrl.
        /// </summary>
        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the RelServerPath.
        /// </summary>
        [DataMember(Name = "relServerPath")]
        public string RelServerPath { get; set; }

        /// <summary>
        /// Gets or sets the FileContentGuid.
        /// </summary>
        [DataMember(Name = "fileContentGuid")]
        public string FileContentGuid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsExistInPhysicalFolder.
        /// </summary>
        [DataMember(Name = "isExistInPhysicalFolder")]
        public bool IsExistInPhysicalFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsDocumentTemplate.
        /// </summary>
        [DataMember(Name = "isDocumentTemplate")]
        public bool IsDocumentTemplate { get; set; }

        /// <summary>
        /// Gets or sets the TemplateImageUrl.
        /// </summary>
        [DataMember(Name = "templateImagUrl")]
        public string TemplateImageUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsRecycle.
        /// </summary>
        [DataMember(Name = "isRecycle")]
        public bool IsRecycle { get; set; }
    }
}
