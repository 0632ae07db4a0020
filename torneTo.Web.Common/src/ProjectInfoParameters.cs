using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the project information for new RestAPI.
    /// </summary>
    [DataContract(Name = "projectInfoParameters", Namespace = "")]
    [Serializable]
    public class ProjectInfoParameters
    {
        /// <summary>
        /// Gets or sets the project name.
        /// </summary>
        [DataMember(Name = "projectName")]
        public string? ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the ProjectGuid.
        /// </summary>
        [DataMember(Name = "projectGuid")]
        public string? ProjectGuid { get; set; }

        /// <summary>
        /// Gets or sets the File type.
        /// </summary>
        [DataMember(Name = "fileType")]
        public string? FileType { get; set; }

        /// <summary>
        /// Gets or sets the ProjectTeamName.
        /// </summary>
        [DataMember(Name = "projectTeamName")]
        public string? ProjectTeamName { get; set; }

        /// <summary>
        /// Gets or sets the ProjectTeamGuid.
        /// </summary>
        [DataMember(Name = "projectTeamGuid")]
        public string? ProjectTeamGuid { get; set; }

        /// <summary>
        /// Gets or sets the IsDifferentTeam.
        /// </summary>
        [DataMember(Name = "isDifferentTeam")]
        public bool IsDifferentTeam { get; set; }

        /// <summary>
        /// Gets or sets the IsSameProject.
        /// </summary>
        [DataMember(Name = "isSameProject")]
        public bool IsSameProject { get; set; }
    }
}
