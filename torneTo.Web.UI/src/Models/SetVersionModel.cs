using System;
using System.Runtime.Serialization;
using System.Web.Mvc;
using Kendo.Mvc.UI;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents the model for the revision details of a version.
    /// </summary>
    [Serializable]
    [DataContract(Name = "columnOptionsModel", Namespace = "")]
    public class SetVersionModel
    {
        /// <summary>
        ///  Gets or sets Revision
        /// </summary>
        [DataMember(Name = "revision")]
        public string Revision { get; set; }

        /// <summary>
        /// Gets or sets RevisionDate
        /// </summary>
        [DataMember(Name = "revision_date")]
        public string Revision_Date { get; set; }

        /// <summary>
        /// Gets or sets RevisionOriginalDate
        /// </summary>
        [DataMember(Name = "revision_originaldate")]
        public string Revision_OriginalDate { get; set; }

    }
    
}
