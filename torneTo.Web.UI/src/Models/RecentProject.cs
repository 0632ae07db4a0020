/*
 * Data contracts for a recently connected project and for a list of them. Both serialize with an
 * empty XML namespace under the member names given in their attributes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using torneTo.Web.Common;


namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "RecentProject", Namespace = "")]
    public class RecentProject
    {
        [DataMember(Name = "ProjectID")]
        public int ProjectID { get; set; }

        [DataMember(Name = "CollectionName")]
        public string CollectionName { get; set; }

        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "ProjectUri")]
        public string ProjectUri { get; set; }

        /// <summary>
        /// Both the DateTime and its string form are stored. Nothing here derives one from the
        /// other, so whoever fills the object must keep them in step.
        /// </summary>
        [DataMember(Name = "ProjectConnectDateTime")]
        public DateTime ProjectConnectDateTime { get; set; }

        [DataMember(Name = "ProjectConnectDateTimeString")]
        public string ProjectConnectDateTimeString { get; set; }

        [DataMember(Name = "HoursAgo")]
        public string HoursAgo { get; set; }

        /// <summary>
        /// These two member names begin in lowercase, unlike the rest, and the serialized output
        /// uses them exactly as written.
        /// </summary>
        [DataMember(Name = "teamName")]
        public string TeamName { get; set; }

        [DataMember(Name = "teamGUID")]
        public string TeamGUID { get; set; }
    }

    /// <summary>
    /// CollectionDataContract makes the list serialize as a projectCollection element that holds
    /// RecentProject items.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "projectCollection", Namespace = "")]
    public class RecentProjectCollection : List<RecentProject>
    {

    }
}
