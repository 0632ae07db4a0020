namespace torneTo.Web.UI.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents Model for OAuthConnectionNode
    /// </summary>
    public class OAuthConnectionNode
    {
        /// <summary>
        /// Gets or sets UiGuid.
        /// </summary>
        [DataMember(Name = "UiGuid")]
        public string UiGuid { get; set; }

        /// <summary>
        /// Gets or sets ExternalCommand.
        /// </summary>
        [DataMember(Name = "ExternalCommand")]
        public bool ExternalCommand { get; set; }

        /// <summary>
        /// Gets or sets ProjectConnectedSuccessfully.
        /// </summary>
        [DataMember(Name = "ProjectConnectedSuccessfully")]
        public bool ProjectConnectedSuccessfully { get; set; }

        /// <summary>
        /// Gets or sets ExternalCommandId.
        /// </summary>
        [DataMember(Name = "ExternalCommandId")]
        public string ExternalCommandId { get; set; }

        /// <summary>
        /// Gets or sets RelativeServerPath.
        /// </summary>
        [DataMember(Name = "RelativeServerPath")]
        public string RelativeServerPath { get; set; }

        /// <summary>
        /// Gets or sets ModuleCommandType.
        /// </summary>
        [DataMember(Name = "ModuleCommandType")]
        public string ModuleCommandType { get; set; }

        /// <summary>
        /// Gets or sets CachedFileGuid.
        /// </summary>
        [DataMember(Name = "CachedFileGuid")]
        public string CachedFileGuid { get; set; }

        /// <summary>
        /// Gets or sets ServerUrl.
        /// </summary>
        [DataMember(Name = "ServerUrl")]
        public string ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets CollectionName.
        /// </summary>
        [DataMember(Name = "CollectionName")]
        public string CollectionName { get; set; }

        /// <summary>
        /// Gets or sets TfsCollectionId.
        /// </summary>
        [DataMember(Name = "TfsCollectionId")]
        public string TfsCollectionId { get; set; }

        /// <summary>
        /// Gets or sets ProjectName.
        /// </summary>
        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets ProjectId.
        /// </summary>
        [DataMember(Name = "ProjectId")]
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets or sets TeamName.
        /// </summary>
        [DataMember(Name = "TeamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// Gets or sets TeamGuid.
        /// </summary>
        [DataMember(Name = "TeamGuid")]
        public string TeamGuid { get; set; }

        /// <summary>
        /// Gets or sets IsDefaultTeam.
        /// </summary>
        [DataMember(Name = "IsDefaultTeam")]
        public bool IsDefaultTeam { get; set; }

        /// <summary>
        /// Gets or sets CompleteUrlForVSO.
        /// </summary>
        [DataMember(Name = "CompleteUrlForVSO")]
        public string CompleteUrlForVSO { get; set; }

        /// <summary>
        /// Gets or sets UserName.
        /// </summary>
        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets DomainName.
        /// </summary>
        [DataMember(Name = "DomainName")]
        public string DomainName { get; set; }

        /// <summary>
        /// Gets or sets IsTfsUserStakeholder.
        /// </summary>
        [DataMember(Name = "IsTfsUserStakeholder")]
        public bool IsTfsUserStakeholder { get; set; }

        /// <summary>
        /// Gets or sets Licensetype.
        /// </summary>
        [DataMember(Name = "Licensetype")]
        public string Licensetype { get; set; }

        /// <summary>
        /// Gets or sets TextForLicenseType.
        /// </summary>
        [DataMember(Name = "TextForLicenseType")]
        public string TextForLicenseType { get; set; }

        /// <summary>
        /// Gets or sets LicenseStatus.
        /// </summary>
        [DataMember(Name = "LicenseStatus")]
        public string LicenseStatus { get; set; }

        /// <summary>
        /// Gets or sets VersionId.
        /// </summary>
        [DataMember(Name = "VersionId")]
        public string VersionId { get; set; }
    }
}
