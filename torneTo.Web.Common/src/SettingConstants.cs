/*
 * String keys for stored settings. The first five equal ModuleType member names, so a ModuleType's
 * ToString() gives its constant. They are consts, so callers compile the values in.
 */
namespace torneTo.Web.Common
{
  public static class SettingConstants
  {
    public const string CONST_BASE_LINE_SETTINGS = "BaselineSettings";

    public const string CONST_REVIEW_MANAGEMENT_SETTINGS = "ReviewManagementSettings";

    public const string CONST_GENERAL_SETTINGS = "GeneralSettings";

    public const string CONST_SMART_DOCS_SETTINGS = "SmartDocsSettings";

    public const string CONST_VERSION_PACKAGE_SETTINGS = "VersionPackageSettings";

    public const string CONST_PROJECT_BASED_GIT_REPOS_CONFIG_FIELD = "ProjectBasedGitRepoName";

    /// <summary>
    /// The text equals the name of the ModuleType enum.
    /// </summary>
    public const string CONST_MODULE_TYPE = "ModuleType";

    public const string CONST_COLLECTION_ID = "CollectionId";

    public const string CONST_COLLECTION_NAME = "CollectionName";
  }
}
