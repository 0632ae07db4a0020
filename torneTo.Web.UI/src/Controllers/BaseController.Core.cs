using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
  /// <summary>
  /// The core of every controller: the services address and paths, the signed-in user and his token, and the
  /// per-tab state (keyed by the UI_GUID of the browser tab) kept in the session and the torneToWebAccess cookie.
  /// </summary>
  public partial class BaseController : Controller
  {
    #region Services
    /// <summary>Name of the header, cookie and TempData entry that identify the browser tab.</summary>
    public const string UI_GUID = "UI_GUID";

    /// <summary>The services web app: every call is ServiceAddress + "/Services/&lt;Name&gt;Service.svc/...".</summary>
    protected static readonly string ServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
    protected static readonly string mServiceAddress = ServiceAddress;

    public const string SERVICE_COMMON_PATH = "/Services/CommonService.svc";
    public const string SERVICE_PROJECT_DATA_INFO_PATH = "/Services/ProjectService.svc";
    public const string SERVICE_RESOURCE_PATH = "/Services/ResourceService.svc";
    public const string SERVICE_REPORTING_PATH = "/Services/ReportingService.svc";
    public const string SERVICE_REFERENCE_DOCUMENT_PATH = "/Services/ReferenceDocumentService.svc";
    public const string SERVICE_TRACEABILITY = "/Services/TraceabilityService.svc";
    public const string SERVICE_SMARTDOCS = "/Services/SmartDocsService.svc";
    public const string SERVICE_VARIANT_MANAGEMENT = "/Services/VariantManagementService.svc";
    public const string SERVICE_ALICEBOT = "/Services/AliceBotService.svc";

    /// <summary>Diagnostics states, first failing component first.</summary>
    protected const string SERVICE_NOT_RUNNING = "Application service is not running.";
    protected const string REDIS_NOT_RUNNING = "Redis is not running.";
    protected const string MONGODB_NOT_RUNNING = "Mongo database is not available.";
    protected const string PROJECT_NOT_CONNECTED = "Project is not connected.";

    protected const string CONST_BASELINE_SMART_WORD_TEMPLATE_FOLDER = @"SmartWordTemplates\Baseline";
    protected const string CONST_REVIEWMANAGEMENT_SMART_WORD_TEMPLATE_FOLDER = @"SmartWordTemplates\ReviewManagement";
    protected const string CONST_REDIS_USER_PROFILE_IMG_KEY = "UserProfileImage:";

    private const string PROJECT_URI_COLLECTION = "ProjectUriCollection";
    private const string PROJECT_COLLECTION_NAME_COLLECTION = "ProjectCollectionNameCollection";
    private const string PROJECT_COLLECTION_ID_COLLECTION = "ProjectCollectionIdCollection";
    private const string PROJECT_ROOT_FOLDER_COLLECTION = "ProjectRootFolderCollection";
    private const string PROJECT_NAME_COLLECTION = "ProjectNameCollection";
    private const string TEST_CONFIGURATIONS_COLLECTION = "TestConfigurationsCollection";
    private const string TEAM_NAME_COLLECTION = "TeamNameCollection";
    private const string TEAM_GUID_COLLECTION = "TeamGUIDCollection";
    private const string TOKEN_COLLECTION = "TokenCollection";
    private const string TFS_SERVER_URL_COLLECTION = "TfsServerURLCollection";

    /// <summary>The address of one of the services that have no SERVICE_* path.</summary>
    public string GetServiceURL(Service service)
    {
      switch (service)
      {
        case Service.Authenticator: return ServiceAddress + "/Services/AuthenticationService.svc";
        case Service.Server: return ServiceAddress + "/Services/ServerService.svc";
        case Service.DiagramService: return ServiceAddress + "/Services/DiagramService.svc";
        default: return ServiceAddress + "/Services/ServiceMetadata.svc";
      }
    }

    /// <summary>Every view can tell whether the user is signed in (the layout and the sign-in screen read it).</summary>
    protected override void OnActionExecuting(ActionExecutingContext filterContext)
    {
      ViewBag.IsUserLoggedIn = Session != null && IsUserLoggedIn;
      base.OnActionExecuting(filterContext);
    }
    #endregion

    #region Cookies
    /// <summary>Stores a value under key in the torneToWebAccess cookie; a null value removes the key.</summary>
    public void SaveCookieValue(string key, string value)
    {
      HttpCookie cookie = Request.Cookies[Constants.COOKIES_NAME] ?? new HttpCookie(Constants.COOKIES_NAME);
      if (value == null)
        cookie.Values.Remove(key);
      else
        cookie.Values[key] = HttpUtility.UrlEncode(value);
      cookie.HttpOnly = true;
      cookie.Expires = DateTime.Now.AddDays(30);
      Response.Cookies.Set(cookie);
      Request.Cookies.Set(cookie);
    }

    /// <summary>The value stored under key in the torneToWebAccess cookie, or null.</summary>
    public string GetCookieValue(string key)
    {
      HttpCookie cookie = Request.Cookies[Constants.COOKIES_NAME];
      string value = cookie?.Values[key];
      return value == null ? null : HttpUtility.UrlDecode(value);
    }
    #endregion

    #region User
    public string UserName
    {
      get { return Session[Constants.SESSION_USER_NAME] as string; }
      set { Session[Constants.SESSION_USER_NAME] = value; }
    }

    public string UserDomain
    {
      get { return Session[Constants.SESSION_USER_DOMAIN] as string; }
      set { Session[Constants.SESSION_USER_DOMAIN] = value; }
    }

    public bool IsUserLoggedIn
    {
      get { return Session[Constants.SESSION_USER_LOGGED_IN] as bool? ?? false; }
      set { Session[Constants.SESSION_USER_LOGGED_IN] = value; }
    }

    public bool IsTrialActivated
    {
      get { return Session[Constants.SESSION_TRIAL_ACTIVATED] as bool? ?? false; }
      set { Session[Constants.SESSION_TRIAL_ACTIVATED] = value; }
    }

    /// <summary>The features the licence allows; empty until the licence has been read.</summary>
    public List<string> AllowedFeatures
    {
      get { return Session[Constants.SESSION_ALLOWED_FEATURES] as List<string> ?? new List<string>(); }
      set { Session[Constants.SESSION_ALLOWED_FEATURES] = value; }
    }

    public TfsUserInfo LoginUserInfo
    {
      get { return Session[Constants.SESSION_LOGIN_USER_INFO] as TfsUserInfo; }
      set { Session[Constants.SESSION_LOGIN_USER_INFO] = value; }
    }

    public TfsProjectInfo TfsProjectInfo
    {
      get { return Session[Constants.SESSION_TFS_PROJECT_INFO] as TfsProjectInfo; }
      set { Session[Constants.SESSION_TFS_PROJECT_INFO] = value; LoginUserInfo = value?.LoggedInUserInfo; }
    }

    /// <summary>The external command (server url, collection, project, command, argument) waiting for sign-in.</summary>
    public Tuple<string, string, string, string, string> IgExternalCommandInfo
    {
      get { return Session[Constants.SESSION_EXTERNAL_COMMAND] as Tuple<string, string, string, string, string>; }
      set { Session[Constants.SESSION_EXTERNAL_COMMAND] = value; }
    }

    public Dictionary<string, string> ColorCodeDictionary
    {
      get { return Session[Constants.SESSION_COLOR_CODE_DICTIONARY] as Dictionary<string, string>; }
      set { Session[Constants.SESSION_COLOR_CODE_DICTIONARY] = value; }
    }
    #endregion

    #region Per tab
    /// <summary>The services token of the tab; the token is what every service call carries as "tokenkey".</summary>
    public string TokenKey
    {
      get { return GetTokenValueByUiGuid(GetCurrentUiGuid(true)); }
      set { TokenCollection = SetTabValue(TokenCollection, value); }
    }

    /// <summary>The team server the tab is signed in to.</summary>
    public string TfsServerURL
    {
      get
      {
        string url;
        var urls = TfsServerURLCollection;
        return urls != null && urls.TryGetValue(GetCurrentUiGuid(true), out url) ? url : string.Empty;
      }
      set { TfsServerURLCollection = SetTabValue(TfsServerURLCollection, value); }
    }

    public Dictionary<string, string> TokenCollection
    {
      get { return Session[TOKEN_COLLECTION] as Dictionary<string, string> ?? new Dictionary<string, string>(); }
      set { Session[TOKEN_COLLECTION] = value; }
    }

    public Dictionary<string, string> TfsServerURLCollection
    {
      get { return Session[TFS_SERVER_URL_COLLECTION] as Dictionary<string, string>; }
      set { Session[TFS_SERVER_URL_COLLECTION] = value; }
    }

    public Dictionary<string, string> ProjectUriCollection
    {
      get { return Session[PROJECT_URI_COLLECTION] as Dictionary<string, string>; }
      set { Session[PROJECT_URI_COLLECTION] = value; }
    }

    /// <summary>Sets (or, for an empty value, removes) the current tab's entry and returns the dictionary.</summary>
    private Dictionary<string, string> SetTabValue(Dictionary<string, string> values, string value)
    {
      values = values ?? new Dictionary<string, string>();
      string uiGuid = GetCurrentUiGuid(true);
      if (string.IsNullOrEmpty(value))
        values.Remove(uiGuid);
      else
        values[uiGuid] = value;
      return values;
    }
    #endregion

    #region Session state of the user's server
    /// <summary>The last error the services reported to a base call.</summary>
    protected ExceptionDetails mLastExceptionDetails;

    /// <summary>Set once the tab's project is connected in this request.</summary>
    protected bool isProjectConnected;

    /// <summary>Header that names the module tab a request comes from.</summary>
    protected const string SELECTED_TAB = "SelectedTab";

    /// <summary>Redis keys (after the token key) of the background jobs' results.</summary>
    protected const string TFS_USERS_INFO_JOB = "_TfsUsersInfoJob";
    protected const string TFS_USERS_INFO_JOB_ID = "_TfsUsersInfoJobId";
    protected const string WORKITEM_STATES_INFO_JOB = "_WorkItemStatesInfoJob";
    protected const string WORKITEM_STATES_INFO_JOB_ID = "_WorkItemStatesInfoJobId";
    protected const string WORKITEM_TYPES_FIELDS_INFO_JOB = "_WorkItemTypesFieldsInfoJob";
    protected const string WORKITEM_TYPES_AND_FIELDS_INFO_JOB_ID = "_WorkItemTypesAndFieldsInfoJobId";
    protected const string WORKITEM_FIELDS_INFO_JOB = "_WorkItemFieldsInfoJob";
    protected const string WORKITEM_FIELDS_INFO_JOB_ID = "_WorkItemFieldsInfoJobId";
    protected const string ALL_BASELINES_JOB = "_AllBaselinesJob";
    protected const string ALL_BASELINES_JOB_ID = "_AllBaselinesJobId";
    protected const string ALL_MY_REVIEWS_JOB = "_AllMyReviewsJob";
    protected const string ALL_MY_REVIEWS_JOB_ID = "_AllMyReviewsJobId";
    protected const string ALL_ASSIGNED_TO_ME_REVIEWS_JOB = "_AllAssignedToMeReviewsJob";
    protected const string ALL_ASSIGNED_TO_ME_REVIEWS_JOB_ID = "_AllAssignedToMeReviewsJobId";
    protected const string ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB = "_AllFolderExplorerHierarchyTraceabilityJob";
    protected const string ALL_FOLDER_EXPLORER_HIERARCHY_TRACEABILITY_JOB_ID = "_AllFolderExplorerHierarchyTraceabilityJobId";
    protected const string ALL_FOLDER_EXPLORER_HIERARCHY_SIMULATION_JOB = "_AllFolderExplorerHierarchySimulationJob";
    protected const string ALL_FOLDER_EXPLORER_HIERARCHY_SIMULATION_JOB_ID = "_AllFolderExplorerHierarchySimulationJobId";
    protected const string LAST_EXCEPTION_IN_GET_TFS_USERS_INFO = "LastExceptionInGetTfsUsersInfo";
    protected const string NO_PERMISSION_ON_PROJECT = "No permission on the project.";
    protected const string NO_DEFAULT_REPO_FOUND = "No default repository found.";

    /// <summary>Names of the review settings' rule and due-date fields.</summary>
    protected const string RULES_CONFIGURATION_SHOW_RULES_SECTION = "ShowRulesSection";
    protected const string RULES_CONFIGURATION_SHOW_APPROVED_AS_PACKAGE = "ShowApprovedAsPackage";
    protected const string RULES_CONFIGURATION_CHECKED_APPROVED_AS_PACKAGE = "CheckedApprovedAsPackage";
    protected const string RULES_CONFIGURATION_SHOW_ASK_FOR_PWD = "ShowAskForPassword";
    protected const string RULES_CONFIGURATION_CHECKED_ASK_FOR_PWD = "CheckedAskForPassword";
    protected const string RULES_CONFIGURATION_SHOW_STATES = "ShowStates";
    protected const string RULES_CONFIGURATION_SHOW_AUTOCLOSE = "ShowAutoClose";
    protected const string RULES_CONFIGURATION_CHECKED_AUTOCLOSE = "CheckedAutoClose";
    protected const string CONFIG_SHOW_DUEDATE = "ShowDueDate";
    protected const string CONFIG_DEFAULT_DUEDATE_CHEKED = "DefaultDueDateChecked";
    protected const string CONFIG_DEFAULT_DUEDATE_VALUE = "DefaultDueDateValue";
    protected const string CONFIG_ALLOW_DEFAULT_DUEDATE_EXTEND = "AllowDefaultDueDateExtend";
    protected const string CONFIG_ALLOW_INITIATOR_EXTEND_DUEDATE = "AllowInitiatorExtendDueDate";
    protected const string CONFIG_ALLOW_INITIATOR_CLEAR_DUEDATE = "AllowInitiatorClearDueDate";
    protected const string CONFIG_ALLOW_ALL_AUTHENTICATION_FOR_APPROVAL = "AllowAllAuthenticationForApproval";
    protected const string CONST_MANDATORY_APPROVER_ROLE = "MandatoryApproverRole";

    /// <summary>Collections of the server and their projects, as listed at sign-in.</summary>
    public Dictionary<ProjectNode, ProjectNodeCollection> AllProjectCollections
    {
      get { return Session["AllProjectCollections"] as Dictionary<ProjectNode, ProjectNodeCollection>; }
      set { Session["AllProjectCollections"] = value; }
    }

    /// <summary>Teams per project id.</summary>
    public Dictionary<string, ProjectNodeCollection> AllProjectTeamsCollection
    {
      get { return Session["AllProjectTeamsCollection"] as Dictionary<string, ProjectNodeCollection>; }
      set { Session["AllProjectTeamsCollection"] = value; }
    }

    /// <summary>Teams per project uri.</summary>
    public Dictionary<string, TfsTeamCollection> TfsTeamsCollection
    {
      get { return Session["TfsTeamsCollection"] as Dictionary<string, TfsTeamCollection>; }
      set { Session["TfsTeamsCollection"] = value; }
    }

    /// <summary>Work item types and their fields per server, collection and project.</summary>
    public Dictionary<string, Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>> WorkItemTypesAndFieldsInfo
    {
      get { return Session["WorkItemTypesAndFieldsInfo"] as Dictionary<string, Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>>; }
      set { Session["WorkItemTypesAndFieldsInfo"] = value; }
    }

    /// <summary>Work item states per server and collection.</summary>
    public Dictionary<string, Dictionary<string, List<ServerElementStates>>> WorkItemStatesInfo
    {
      get { return Session["WorkItemStatesInfo"] as Dictionary<string, Dictionary<string, List<ServerElementStates>>>; }
      set { Session["WorkItemStatesInfo"] = value; }
    }

    /// <summary>The current project's work item types and their fields.</summary>
    public Dictionary<string, List<WorkItemFieldsInfo>> WorkItemTypesAndFieldsInfoCollection
    {
      get { return Session["WorkItemTypesAndFieldsInfoCollection"] as Dictionary<string, List<WorkItemFieldsInfo>>; }
      set { Session["WorkItemTypesAndFieldsInfoCollection"] = value; }
    }

    /// <summary>The current project's work item states.</summary>
    public List<ServerElementStates> WorkItemStatesInfoCollection
    {
      get { return Session["WorkItemStatesInfoCollection"] as List<ServerElementStates>; }
      set { Session["WorkItemStatesInfoCollection"] = value; }
    }

    public RecentProjectCollection RecentProjects
    {
      get { return Session[Constants.SESSION_RECENT_PROJECT_LIST] as RecentProjectCollection; }
      set { Session[Constants.SESSION_RECENT_PROJECT_LIST] = value; }
    }

    public bool IsDefaultTeam
    {
      get { return Session["IsDefaultTeam"] as bool? ?? true; }
      set { Session["IsDefaultTeam"] = value; }
    }

    public bool RememberMe
    {
      get { return Session[Constants.SESSION_REMEMBER_ME] as bool? ?? false; }
      set { Session[Constants.SESSION_REMEMBER_ME] = value; }
    }

    public string TfsServerInstanceId
    {
      get { return Session["TfsServerInstanceId"] as string; }
      set { Session["TfsServerInstanceId"] = value; }
    }

    /// <summary>The user's registration of his own (MR) approval credentials; looked up while the session lacks it.</summary>
    public MrUser MrUserInfo
    {
      get { return Session[Constants.SESSION_MR_USER_INFO] as MrUser ?? (MrUserInfo = GetRegisteredMrUser().Result); }
      set { Session[Constants.SESSION_MR_USER_INFO] = value; }
    }

    /// <summary>The user's own folder for exports under the content folder.</summary>
    public string UserExportPath
    {
      get { return PublicPath + @"\" + UserName; }
    }
    private const string SESSION_CACHED_IMAGES = "CachedImages";
    private const string SESSION_CACHED_IMAGES_TASKS = "CachedImagesTasks";

    /// <summary>Work item fields per server and collection, then per project (and team).</summary>
    public Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>> WorkItemFieldsInfo
    {
      get { return Session["WorkItemFieldsInfo"] as Dictionary<string, Dictionary<string, List<WorkItemFieldsInfo>>>; }
      set { Session["WorkItemFieldsInfo"] = value; }
    }

    /// <summary>The current project's work item fields; null until fetched.</summary>
    public List<WorkItemFieldsInfo> WorkItemFieldsInfoCollection
    {
      get { return Session["WorkItemFieldsInfoCollection"] as List<WorkItemFieldsInfo>; }
      set { Session["WorkItemFieldsInfoCollection"] = value; }
    }

    /// <summary>The OAuth token of the signed-in user, when he signed in through OAuth.</summary>
    public OAuthAccessTokenInfo OAuthAccessTokenInfo
    {
      get { return Session["OAuthAccessTokenInfo"] as OAuthAccessTokenInfo; }
      set { Session["OAuthAccessTokenInfo"] = value; }
    }

    /// <summary>The instance id of the team server, sent to the services as SetServerUriId.</summary>
    public string GetServerUriId()
    {
      return TfsServerInstanceId ?? string.Empty;
    }
    #endregion

    #region Files of the team server
    /// <summary>A file (an attachment or an image) of the team server, fetched through the services.</summary>
    protected async Task<DownloadedFile> DownloadFilesFromServer(string fileUrl, string tokenKey)
    {
      using (var client = new HttpClient())
      {
        client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
        client.DefaultRequestHeaders.Add("downloadFileUrl", fileUrl);
        HttpResponseMessage response = await client.GetAsync(ServiceAddress + "/Services/BaselineService.svc/tfsbaselines/downloadfiles");
        response.EnsureSuccessStatusCode();
        var data = new MemoryStream(await response.Content.ReadAsByteArrayAsync());
        string name = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
        return new DownloadedFile { FileData = data, FileName = string.IsNullOrEmpty(name) ? Path.GetFileName(new Uri(fileUrl).AbsolutePath) : name };
      }
    }

    /// <summary>
    /// Keeps the team server images of a generated smart report in the cache (key: token + " : " + url), so the
    /// report page's image requests (DownloadResource) need not go to the server again.
    /// </summary>
    protected void SaveSmartReportImagesInCache(string reportHtml)
    {
      string tokenKey = TokenKey;
      foreach (Match image in Regex.Matches(reportHtml ?? string.Empty, "<img[^>]+src=[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase))
      {
        string url = HttpUtility.HtmlDecode(image.Groups[1].Value);
        if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase) || RedisHelper.KeyExist(tokenKey + " : " + url))
          continue;
        try
        {
          DownloadedFile file = DownloadFilesFromServer(url, tokenKey).Result;
          RedisHelper.SaveInCache(tokenKey + " : " + url, JsonConvert.SerializeObject(file), TimeSpan.FromHours(24));
        }
        catch (Exception ex)
        {
          DebugLogger.LogError(ex);
        }
      }
    }
    #endregion

    #region Licence and project state
    /// <summary>App setting that tells the Copilot application runs on its own (no zero-click screen).</summary>
    protected const string COPILOT_IS_STANDALONE = "Copilot.IsStandalone";

    /// <summary>App setting with the Copilot application's address (ends with '/').</summary>
    protected const string COPILOT_APPLICATION_URL = "Copilot.ApplicationUrl";

    /// <summary>The licence's type as the pages show it, and its state (days left, expired or not activated).</summary>
    public Tuple<string, string> GetLicenseInformation(LicenseInfo licenseInfo)
    {
      if (licenseInfo == null)
        return Tuple.Create(string.Empty, string.Empty);
      string status = !licenseInfo.ProductActivated ? "Not activated"
        : licenseInfo.IsTrialExpired ? "Expired"
        : licenseInfo.DaysLeft > 0 ? licenseInfo.DaysLeft + " days left" : "Active";
      return Tuple.Create(licenseInfo.LicenseType.ToString(), status);
    }

    /// <summary>True while the OAuth token has not expired.</summary>
    protected bool IsTokenValid(OAuthAccessTokenInfo tokenInfo)
    {
      return tokenInfo != null && !string.IsNullOrEmpty(tokenInfo.OAuthTokenKey) && tokenInfo.OAuthTokenExpireDateTime > DateTime.UtcNow;
    }

    /// <summary>Whether the services hold the tab's project connected (Disconnected when they cannot say); once it is, the session lacking it takes their project info.</summary>
    protected async Task<ProjectStatus> GetTfsProjectConnectionStatus()
    {
      try
      {
        using (var client = new HttpClient())
        {
          client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
          HttpResponseMessage response = await client.GetAsync(GetServiceURL(Service.Authenticator) + "/GetTfsProjectConnectionStatus");
          response.EnsureSuccessStatusCode();
          ProjectStatus status = await response.Content.ReadAsAsync<ProjectStatus>();
          if (status == ProjectStatus.Connected && TfsProjectInfo == null)
            TfsProjectInfo = await (await client.PostAsync(GetServiceURL(Service.Authenticator) + "/GetTfsProjectInfo", new StringContent(string.Empty))).Content.ReadAsAsync<TfsProjectInfo>();
          return status;
        }
      }
      catch (Exception ex)
      {
        DebugLogger.LogError(ex);
        return ProjectStatus.Disconnected;
      }
    }
    #endregion

    #region Tabs by value
    /// <summary>True when a tab is connected to the team (or, with no team given, to the project).</summary>
    public bool CheckValueInTeamGuidCollection(string teamGuid, string projectName)
    {
      if (string.IsNullOrEmpty(teamGuid))
        return ProjectNameCollection != null && ProjectNameCollection.ContainsValue(projectName);
      return TeamGUIDCollection != null && TeamGUIDCollection.ContainsValue(teamGuid);
    }

    /// <summary>The UI guid of a tab connected to the project, or null.</summary>
    public string GetProjectNameUiGuidByValue(string projectName)
    {
      return ProjectNameCollection?.FirstOrDefault(kv => kv.Value == projectName).Key;
    }

    public bool CheckUiGuidInTeamGuidCollection(string uiGuid)
    {
      return uiGuid != null && TeamGUIDCollection != null && TeamGUIDCollection.ContainsKey(uiGuid);
    }

    public string GetTeamGuidValueByUiGuid(string uiGuid)
    {
      string teamGuid;
      return uiGuid != null && TeamGUIDCollection != null && TeamGUIDCollection.TryGetValue(uiGuid, out teamGuid) ? teamGuid : null;
    }

    /// <summary>The UI guid of a tab connected to the team, or null.</summary>
    public string GetTeamGuidUiGuidByValue(string teamGuid)
    {
      return TeamGUIDCollection?.FirstOrDefault(kv => kv.Value == teamGuid).Key;
    }
    #endregion

    #region Paths
    /// <summary>The folder of the application's content files.</summary>
    public string ApplicationContentPath
    {
      get { return CommonUtility.GetApplicationContentPath(); }
    }

    /// <summary>The content folder of the current server and collection; empty before sign-in.</summary>
    public virtual string PublicPath
    {
      get
      {
        if (string.IsNullOrEmpty(TfsServerURL))
          return string.Empty;
        return ApplicationContentPath + @"\" + CommonUtility.GetServerCompatibleFolderName(TfsServerURL, ProjectCollectionName, ApplicationContentPath, true);
      }
    }
    #endregion
  }
}
