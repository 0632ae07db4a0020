using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.SmartDocs
{
    /// <summary>
    /// Defines the <see cref="ChangeTemplateInfo" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ChangeTemplateInfo",Namespace = "")]
    public class ChangeTemplateInfo
    {
        /// <summary>
        /// Gets or sets the RelServerPaths.
        /// </summary>
        [DataMember(Name = "relServerPaths")]
        public List<string> RelServerPaths { get; set; }

        /// <summary>
        /// Gets or sets the FileData.
        /// </summary>
        [DataMember(Name = "fileData")]
        public string FileData { get; set; }
    }
}
