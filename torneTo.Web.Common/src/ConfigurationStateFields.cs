using System;

namespace torneTo.Web.Common
{
  // ReSharper disable once InconsistentNaming
  [Flags]
  public enum ConfigurationStateFields : ulong
  {
    /// <summary>
    /// The values are powers of two, so states combine; for example, Vso | Oauth = 72.
    /// </summary>
    Standalone = 1,
    Embed = 2,
    Tfs = 4,
    Vso = 8,
    OM = 16,
    Rest = 32,
    Oauth = 64,
    AccessToken = 128,
    ShowLoginDialog = 256,

    // Other names callers use for these states: PersistanceLayer ->
    // ApplicationRepositoryPersistenceLayer; CollectionBaseline -> BaselineSettings;
    // ADMIN_PANEL_CONFIGURATION, AdminCollectionLevel, CollectionSpecific, ISSPECIFIC -> Collection;
    // IsServerConnected, IsSetupDone, PostConfiguration, SettingsExist -> Configured;
    // IsCollectionEmailSet, SmtpSection, SmtpSettings -> EmailCredentialsFromAdminPanel;
    // InTfsEmbedded, IsEmbedModeActivated, VisualStudio -> Embed; IsFloatingSeatLimitConfiguration ->
    // IsFloatingLicenseConfiguration; DisableCache -> NoCache; TFS2015Impl -> OM; GenericOAuth,
    // OAUTH_MODE, TFS_OAUTH -> Oauth; TfsOffline -> Offline; PlainRestConn,
    // UseWebApiForTestManagement, WebClient, WorkItemTrackingService -> Rest;
    // OnPremiseWithTFSCredential, TfsCredentialLogin -> ShowLoginDialog; UseCollectionNameAlone ->
    // SkipProjectCollection; APPLICATION_PARADIGM_CLIENT, PLATFORM_WEB, SystemMode, Web -> Standalone;
    // ENTERPRISE_TFS_MODE, InTfsExisting, IsOnPremiseAutoConnect, IsOnPremiseDeploy, OnPremColab,
    // OnPremise, On_Premise -> Tfs; InVSOMode, IsAzureAutoConnect, TFSOnline, USE_VSONLINE, VSO,
    // VSOEnabled, VisualStudioOnline, VsOnline, VsoMod, Vsts -> Vso; VSTSExtension,
    // VisualStudioExtension -> VstsExtension.

    // Further states the code tests; each is one bit, so any of them combine as well.
    AIEnabled = 1UL << 9,
    AllowCustomFeatures = 1UL << 10,
    AlwaysUseMappedReports = 1UL << 11,
    ApplicationRepositoryPersistenceLayer = 1UL << 12,
    BaselineSettings = 1UL << 13,
    CONTAINER_CONTROLLER_MODE = 1UL << 14,
    CONTAINS_DIAGRAM_REDIS_ADD_EXCEPTION = 1UL << 15,
    Cached = 1UL << 16,
    Collection = 1UL << 17,
    ConfigurationStateHyperLink = 1UL << 18,
    Configured = 1UL << 19,
    DESC_TO_ENG_CHNAGE_ENABLED = 1UL << 20,
    DatabaseMigrationToAzureSQL_AppOffline = 1UL << 21,
    DisableBackgroundJobs = 1UL << 22,
    DisableWebAPIForLinkedWI = 1UL << 23,
    EmailCredentialsFromAdminPanel = 1UL << 24,
    EmailFeedbackSection = 1UL << 25,
    EmbedImages = 1UL << 26,
    EnableFeaturePageForTestingOnly = 1UL << 27,
    EnableSharedRepository = 1UL << 28,
    ExcludeTestConfigurationAndRunContents = 1UL << 29,
    GitLooseSource = 1UL << 30,
    HasDCACommitCalled = 1UL << 31,
    HasGetProjectHierarchyCalled = 1UL << 32,
    IsFloatingLicenseConfiguration = 1UL << 33,
    IsForRIO = 1UL << 34,
    IsProjectConfigurationFailed = 1UL << 35,
    IsSourceControlCredentialSet = 1UL << 36,
    IsSynevanInstance = 1UL << 37,
    IsTagCreatedByTFS = 1UL << 38,
    IwbServerConfigured = 1UL << 39,
    ListedProjectInfo = 1UL << 40,
    LoadBalanced = 1UL << 41,
    NoCache = 1UL << 42,
    Offline = 1UL << 43,
    OpenApi = 1UL << 44,
    PerforceLooseSource = 1UL << 45,
    PreferShowcaseApi = 1UL << 46,
    ProductActivated = 1UL << 47,
    ProjectMoved2017u3 = 1UL << 48,
    ProjectUri = 1UL << 49,
    ReviewRequestCreationPostSave = 1UL << 50,
    SetServerProto = 1UL << 51,
    ShowImagesinExportsWithFontSizeReset = 1UL << 52,
    SkipExtraCallsReloadArtifacts = 1UL << 53,
    SkipProjectCollection = 1UL << 54,
    SkipUpdateIds = 1UL << 55,
    TestCaseCopyStepsRequired = 1UL << 56,
    TfsAD = 1UL << 57,
    ToolServerURLMissing = 1UL << 58,
    USE_CUSTOM_CREO_USERNAME = 1UL << 59,
    UseExecuteByIdsAPI = 1UL << 60,
    UseServerDataCollection = 1UL << 61,
    VSIntegrationNotConfigured = 1UL << 62,
    VstsExtension = 1UL << 63,
  }
}
