using System;
using System.Collections.Generic;
using System.Configuration;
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
      set { Session[Constants.SESSION_TFS_PROJECT_INFO] = value; }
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
