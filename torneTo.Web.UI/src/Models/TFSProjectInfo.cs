/*
 * Data contract for what the UI holds about a connected project. It covers server, collection and
 * project addresses, the process template, link and work item types, the signed-in user and
 * several flags. It carries no logic, and every member serializes under its listed name with an
 * empty namespace.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "TfsProjectInfo", Namespace = "")]
    public class TfsProjectInfo
    {
        [DataMember(Name = "ServerUri")]
        public string ServerUri { get; set; }

        /// <summary>
        /// PortalUri is typed as Uri while the other addresses are plain strings, so the serializer
        /// writes it in Uri form.
        /// </summary>
        [DataMember(Name = "PortalUri")]
        public Uri PortalUri { get; set; }

        [DataMember(Name = "CollectionUri")]
        public string CollectionUri { get; set; }

        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "ProjectUri")]
        public string ProjectUri { get; set; }

        [DataMember(Name = "ProjectSourceFolder")]
        public string ProjectSourceFolder { get; set; }

        [DataMember(Name = "CollectionGuid")]
        public string CollectionGuid { get; set; }
        
        [DataMember(Name = "ProcessTemplate")]
        public string ProcessTemplate { get; set; }

        [DataMember(Name = "LinkTypes")]
        public List<LinkTypeInfo> LinkTypes { get; set; }

        /// <summary>
        /// Declared as ICollection&lt;string&gt;, so any collection implementation can be assigned.
        /// Both work item collections start null until set.
        /// </summary>
        [DataMember(Name = "WorkItemTypes")]
        public ICollection<string> WorkItemTypes { get; set; }

        [DataMember(Name = "HiddenWorkItemTypes")]
        public ICollection<string> HiddenWorkItemTypes { get; set; }

        [DataMember(Name = "LoggedInUserInfo")]
        public TfsUserInfo LoggedInUserInfo { get; set; }

        [DataMember(Name = "SecondaryProjectGuid")]
        public string SecondaryProjectGuid { get; set; }

        [DataMember(Name = "FeedbackAvailable")]
        public bool FeedbackAvailable { get; set; }

        [DataMember(Name = "ConnectedTeamIsDefault")]
        public bool ConnectedTeamIsDefault { get; set; }

        /// <summary>
        /// The accessor order set then get has no effect; this is an ordinary auto-property.
        /// </summary>
        [DataMember(Name = "TokenKey")]
        public string TokenKey { set; get; }

        /// <summary>
        /// Maps each string key to a list of strings. The dictionary starts null, so readers must
        /// check it before use.
        /// </summary>
        [DataMember(Name = "HtmlFieldsWithTypes")]
        public Dictionary<string, List<string>> HtmlFieldsWithTypes { get; set; }
    }
}
