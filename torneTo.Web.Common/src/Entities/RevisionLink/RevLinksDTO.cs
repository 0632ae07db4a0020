using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// Defines the <see cref="RevLinksDTO" />
    /// </summary>
    [DataContract(Name = "revLinksDTO", Namespace = "")]
    [Serializable]
    public class RevLinksDTO
    {
        /// <summary>
        /// Gets or sets the LinkedWorkItems
        /// </summary>
        [DataMember(Name = "linkedWorkItems")]
        public List<Tuple<RevWorkItemInfo, string>> LinkedWorkItems { get; set; }
    }
}
