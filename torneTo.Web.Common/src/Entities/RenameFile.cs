using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities
{
    /// <summary>
    /// Defines the <see cref="RenameFile" />
    /// </summary>
    public class RenameFile
    {
        /// <summary>
        /// Gets or sets the OldFileName
        /// </summary>
        [DataMember(Name = "OldFileName")]
        public string OldFileName { get; set; }

        /// <summary>
        /// Gets or sets the NewFileName
        /// </summary>
        [DataMember(Name = "NewFileName")]
        public string NewFileName { get; set; }
    }
}
