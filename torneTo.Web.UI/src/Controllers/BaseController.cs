/*
 * Keeps controller state in the ASP.NET session so it survives across requests. Simple flags and
 * values sit under fixed session keys. Project, collection, team, tab and user-list values sit in
 * session dictionaries keyed by a UI identifier, so each open UI instance can hold its own
 * selection. Most getters pick that key from the UI_GUID request header, else TempData["Guid"],
 * else the UI_GUID cookie, and use only the first source present; setters key by
 * GetCurrentUiGuid(true). Each keyed dictionary is created and stored in session on first access,
 * and one method asks the authenticator service whether the TFS user is a stakeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using torneTo.Web.UI.Models;

using static System.String;
using System.Net.Http;
using System.ServiceModel.Security;
using System.Net.Http.Formatting;
using torneTo.Web.Common.Entities;
using System.Web.WebPages;

namespace torneTo.Web.UI.Controllers
{
  public partial class BaseController : Controller
  {
    /// <summary>
    /// Per-UI project URI. The getter's else-if chain uses only the first key source present: a
    /// non-empty UI_GUID header is used even when the dictionary has no entry for it, and TempData
    /// and the cookie are then not checked. When no entry is found, it falls back to
    /// TfsProjectInfo.ProjectUri, and returns null if that is also missing.
    /// </summary>
    public string ProjectUri
    {
      get
      {
        string uri = null;
        // Cookie value, or empty string when the cookie is absent; the empty string later means
        // "no cookie" and is never used as a lookup key.
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.ProjectUriCollection == null)
        {
          // Creates the dictionary and puts it in session on first use, so the lookups below never
          // see null.
          this.ProjectUriCollection = new Dictionary<string, string>();
        }
        // Example: header "A" with no entry plus cookie "B" with an entry leaves uri null here,
        // because the chain stops in the header branch; the TfsProjectInfo fallback below then
        // applies.
        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.ProjectUriCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            uri = this.ProjectUriCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.ProjectUriCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            uri = this.ProjectUriCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty && this.ProjectUriCollection.ContainsKey(uiGUID))
        {
          uri = this.ProjectUriCollection[uiGUID];
        }
        // Applies to every miss, including a key source that is present but has no entry in the
        // dictionary.
        if (uri == null && this.TfsProjectInfo != null)
        {
          uri = this.TfsProjectInfo.ProjectUri;
        }
        return uri;
      }
      set
      {
        // The setter keys by GetCurrentUiGuid(true), not by the getter's header/TempData/cookie
        // chain, so a stored value is read back only when both resolve to the same identifier.
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.ProjectUriCollection == null)
        {
          this.ProjectUriCollection = new Dictionary<string, string>();
        }
        // Null or empty removes this UI identifier's entry instead of storing an empty string,
        // which lets the getter fall back to TfsProjectInfo again.
        if (string.IsNullOrEmpty(value))
        {
          if (this.ProjectUriCollection.ContainsKey(uiGUID))
          {
            this.ProjectUriCollection.Remove(uiGUID);
          }
        }
        else if (this.ProjectUriCollection.ContainsKey(uiGUID))
        {
          this.ProjectUriCollection[uiGUID] = value;
        }
        else
        {
          // Add is reached only after ContainsKey returned false, since Dictionary.Add throws on a
          // duplicate key.
          this.ProjectUriCollection.Add(uiGUID, value);
        }
      }
    }
    /// <summary>
    /// One license type for the whole session, not per UI identifier; a missing entry reads as
    /// empty string, not null.
    /// </summary>
    public string CurrentLicenseType
    {
      get
      {
        object res = Session["LicenseType"];
        return res != null ? res.ToString() : string.Empty;
      }
      set
      {
        Session["LicenseType"] = value;
      }
    }
    /// <summary>
    /// The as cast returns null when the key is missing or holds an object of another type.
    /// </summary>
    public LicenseInfo LicenseInformation
    {
      get
      {
        return Session["LicenseInformation"] as LicenseInfo;
      }
      set
      {
        Session["LicenseInformation"] = value;
      }
    }
    public StandaloneLicense CopilotStandaloneLicenseInformation
    {
      get
      {
        return Session["CopilotStandaloneLicenseInformation"] as StandaloneLicense;
      }
      set
      {
        // Only the setter checks for a missing session; the getter indexes Session directly.
        if (Session != null)
        {
          Session["CopilotStandaloneLicenseInformation"] = value;
        }
      }
    }

    /// <summary>
    /// Flag stored as the text "YES" or "NO"; a missing entry or any other stored text reads as
    /// false.
    /// </summary>
    public bool IsStakeHolder
    {
      get
      {
        object res = Session["StakeHolder"];
        return res != null && res.ToString() == "YES";
      }
      set
      {
        Session["StakeHolder"] = value ? "YES" : "NO";
      }
    }

    /// <summary>
    /// Uses its own session key, separate from IsStakeHolder, with the same "YES"/"NO" encoding and
    /// false for a missing entry.
    /// </summary>
    public bool IsTfsUserStakeHolder
    {
      get
      {
        object res = Session["TfsUserStakeholder"];
        if (res == null)
        {
          return false;
        }
        return res.ToString() == "YES";
      }
      set
      {
        Session["TfsUserStakeholder"] = value ? "YES" : "NO";
      }
    }

    /// <summary>
    /// Asks the authenticator service whether the current token belongs to a TFS stakeholder.
    /// Returns false without any call when VstsHandler reports the server URL is not
    /// VSTS-connected, and also on a non-OK status, a null response or any exception; exceptions
    /// are logged, not rethrown.
    /// </summary>
    private bool CheckForTfsUserStakeholderService()
    {
      DebugLogger.LogDebug("BaseController.CheckForTfsUserStakeholderService() :: START");
      var result = false;
      try
      {
        if (VstsHandler.IsVstsConnected(this.TfsServerURL))
        {
          // The endpoint is the Authenticator service base URL from GetServiceURL with
          // "/CheckForTfsUserStakeholder" appended.
          var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(this.GetServiceURL(Service.Authenticator) + "/CheckForTfsUserStakeholder"));
          httpWebRequest.ContentType = "application/json";
          httpWebRequest.Method = "POST";
          // 600000 ms, which is ten minutes, before the request times out.
          httpWebRequest.Timeout = 600000;
          // POST with an empty body; the only input the service gets is the tokenkey header set
          // below.
          httpWebRequest.ContentLength = 0;
          httpWebRequest.Headers.Add("tokenkey", this.TokenKey);

          // GetResponse throws WebException for protocol error statuses, and the catch below turns
          // that into a false result.
          using (var response = httpWebRequest.GetResponse() as HttpWebResponse)
          {
            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
              using (var streamResponse = response.GetResponseStream())
              {
                  // Reads the whole body and deserializes it to bool with
                  // CommonUtility.Deserialize; a body that fails to deserialize ends in the catch
                  // and yields false.
                  result = CommonUtility.Deserialize<bool>(new StreamReader(streamResponse).ReadToEnd());
              }
            }
          }
        }
      }
      catch (Exception exp)
      {
        DebugLogger.LogError(exp);
      }
      DebugLogger.LogDebug("BaseController.CheckForTfsUserStakeholderService() :: END");
      return result;
    }

    #region Project Collection
    /// <summary>
    /// Session dictionary of collection names keyed by UI identifier; null when the entry is
    /// missing or of another type.
    /// </summary>
    private Dictionary<string, string> ProjectCollectionNameCollection
    {
      get
      {
        var projectCollectionName = Session[PROJECT_COLLECTION_NAME_COLLECTION] as Dictionary<string, string>;
        return projectCollectionName != null ? projectCollectionName : null;
      }
      set
      {
        Session[PROJECT_COLLECTION_NAME_COLLECTION] = value;
      }
    }

    /// <summary>
    /// Per-UI collection name with the same key order as ProjectUri but no TfsProjectInfo fallback.
    /// Only when there is no UI_GUID header, no TempData Guid and no cookie does it read the
    /// tfsCollection request header. It returns empty string, not null, when nothing matches.
    /// </summary>
    public string ProjectCollectionName
    {
      get
      {
        var uiGUID = Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty;
        var projectCollectionName = string.Empty;
        if (this.ProjectCollectionNameCollection == null)
        {
          this.ProjectCollectionNameCollection = new Dictionary<string, string>();
        }

        // projectCollectionName is still empty at each of these checks, so the branch taken
        // depends only on which key source is present.
        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]) && string.IsNullOrEmpty(projectCollectionName))
        {
          if (this.ProjectCollectionNameCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            projectCollectionName = this.ProjectCollectionNameCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null && string.IsNullOrEmpty(projectCollectionName))
        {
          if (this.ProjectCollectionNameCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            projectCollectionName = this.ProjectCollectionNameCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty && string.IsNullOrEmpty(projectCollectionName))
        {
          if (this.ProjectCollectionNameCollection.ContainsKey(uiGUID))
          {
            projectCollectionName = this.ProjectCollectionNameCollection[uiGUID];
          }
        }
        else if (string.IsNullOrEmpty(projectCollectionName))
        {
          // Example: with no UI key sources and a request header tfsCollection: Col1, the result
          // is "Col1". If any UI key source is present but has no entry, this header is not read.
          var collectionHeaderValue = this.Request.Headers.GetValues("tfsCollection");
          if (collectionHeaderValue != null && collectionHeaderValue.Length > 0)
          {
            projectCollectionName = collectionHeaderValue[0];
          }
        }
        return projectCollectionName;
      }
      set
      {
        // Same clear-or-upsert rule as ProjectUri: null or empty removes the entry, anything else
        // adds or overwrites it under GetCurrentUiGuid(true).
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.ProjectCollectionNameCollection == null)
        {
          this.ProjectCollectionNameCollection = new Dictionary<string, string>();
        }

        if (string.IsNullOrEmpty(value))
        {
          if (this.ProjectCollectionNameCollection.ContainsKey(uiGUID))
          {
            this.ProjectCollectionNameCollection.Remove(uiGUID);
          }
        }
        else if (this.ProjectCollectionNameCollection.ContainsKey(uiGUID))
        {
          this.ProjectCollectionNameCollection[uiGUID] = value;
        }
        else
        {
          this.ProjectCollectionNameCollection.Add(uiGUID, value);
        }
      }
    }

    /// <summary>
    /// Session dictionary of collection ids keyed by UI identifier; null when the entry is missing
    /// or of another type.
    /// </summary>
    private Dictionary<string, string> ProjectCollectionIdCollection
    {
      get
      {
        var projectCollectionIdCollection = Session[PROJECT_COLLECTION_ID_COLLECTION] as Dictionary<string, string>;
        return projectCollectionIdCollection != null ? projectCollectionIdCollection : null;
      }
      set
      {
        Session[PROJECT_COLLECTION_ID_COLLECTION] = value;
      }
    }

    /// <summary>
    /// Mirrors ProjectCollectionName, but the last-resort header is tfsCollectionId; returns empty
    /// string when nothing matches.
    /// </summary>
    public string ProjectCollectionId
    {
      get
      {
        var uiGUID = Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty;
        var projectCollectionId = string.Empty;
        if (this.ProjectCollectionIdCollection == null)
        {
          this.ProjectCollectionIdCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.ProjectCollectionIdCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            projectCollectionId = this.ProjectCollectionIdCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null && string.IsNullOrEmpty(projectCollectionId))
        {
          if (this.ProjectCollectionIdCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            projectCollectionId = this.ProjectCollectionIdCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty && string.IsNullOrEmpty(projectCollectionId))
        {
          if (this.ProjectCollectionIdCollection.ContainsKey(uiGUID))
          {
            projectCollectionId = this.ProjectCollectionIdCollection[uiGUID];
          }
        }
        else if (string.IsNullOrEmpty(projectCollectionId))
        {
          // GetValues returns null when the header is absent, hence the null and length checks
          // before taking the first value.
          var collectionHeaderValue = this.Request.Headers.GetValues("tfsCollectionId");
          if (collectionHeaderValue != null && collectionHeaderValue.Length > 0)
          {
            projectCollectionId = collectionHeaderValue[0];
          }
        }
        return projectCollectionId;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.ProjectCollectionIdCollection == null)
        {
          this.ProjectCollectionIdCollection = new Dictionary<string, string>();
        }

        if (string.IsNullOrEmpty(value))
        {
          if (this.ProjectCollectionIdCollection.ContainsKey(uiGUID))
          {
            this.ProjectCollectionIdCollection.Remove(uiGUID);
          }
        }
        else if (this.ProjectCollectionIdCollection.ContainsKey(uiGUID))
        {
          this.ProjectCollectionIdCollection[uiGUID] = value;
        }
        else
        {
          this.ProjectCollectionIdCollection.Add(uiGUID, value);
        }
      }
    }
    #endregion

    #region Project Root Folder
    /// <summary>
    /// Session dictionary of project root folders keyed by UI identifier; null when the entry is
    /// missing or of another type.
    /// </summary>
    private Dictionary<string, string> ProjectRootFolderCollection
    {
      get
      {
        var projectRootFolderCollection = Session[PROJECT_ROOT_FOLDER_COLLECTION] as Dictionary<string, string>;
        return projectRootFolderCollection != null ? projectRootFolderCollection : null;
      }
      set
      {
        Session[PROJECT_ROOT_FOLDER_COLLECTION] = value;
      }
    }

    /// <summary>
    /// Per-UI root folder with the header/TempData/cookie key order; returns null on any miss and
    /// has no further fallback.
    /// </summary>
    public string ProjectRootFolder
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.ProjectRootFolderCollection == null)
        {
          this.ProjectRootFolderCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.ProjectRootFolderCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.ProjectRootFolderCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.ProjectRootFolderCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.ProjectRootFolderCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.ProjectRootFolderCollection.ContainsKey(uiGUID))
          {
            return this.ProjectRootFolderCollection[uiGUID];
          }
        }
        return null;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.ProjectRootFolderCollection == null)
        {
          this.ProjectRootFolderCollection = new Dictionary<string, string>();
        }

        if (string.IsNullOrEmpty(value))
        {
          if (this.ProjectRootFolderCollection.ContainsKey(uiGUID))
          {
            this.ProjectRootFolderCollection.Remove(uiGUID);
          }
        }
        else if (this.ProjectRootFolderCollection.ContainsKey(uiGUID))
        {
          this.ProjectRootFolderCollection[uiGUID] = value;
        }
        else
        {
          this.ProjectRootFolderCollection.Add(uiGUID, value);
        }
      }
    }
    #endregion

    /// <summary>
    /// One value for the whole session, not kept per UI identifier; empty string when unset.
    /// </summary>
    public string BaselineRootFolder
    {
      get
      {
        object res = Session["BaselineRootFolder"];
        return res != null ? res.ToString() : string.Empty;
      }
      set
      {
        Session["BaselineRootFolder"] = value;
      }
    }

    #region Project Name

    /// <summary>
    /// Session dictionary of project names keyed by UI identifier; null when the entry is missing
    /// or of another type.
    /// </summary>
    private Dictionary<string, string> ProjectNameCollection
    {
      get
      {
        var projectNameCollection = Session[PROJECT_NAME_COLLECTION] as Dictionary<string, string>;
        return projectNameCollection != null ? projectNameCollection : null;
      }
      set
      {
        Session[PROJECT_NAME_COLLECTION] = value;
      }
    }

    /// <summary>
    /// Same lookup order as ProjectRootFolder; null on a miss, so callers must handle null rather
    /// than empty.
    /// </summary>
    public string ProjectName
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.ProjectNameCollection == null)
        {
          this.ProjectNameCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.ProjectNameCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.ProjectNameCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.ProjectNameCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.ProjectNameCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.ProjectNameCollection.ContainsKey(uiGUID))
          {
            return this.ProjectNameCollection[uiGUID];
          }
        }
        return null;
      }
      // Null or empty removes this UI identifier's entry; any other value is added or overwritten.
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.ProjectNameCollection == null)
        {
          this.ProjectNameCollection = new Dictionary<string, string>();
        }

        if (string.IsNullOrEmpty(value))
        {
          if (this.ProjectNameCollection.ContainsKey(uiGUID))
          {
            this.ProjectNameCollection.Remove(uiGUID);
          }
        }
        else if (this.ProjectNameCollection.ContainsKey(uiGUID))
        {
          this.ProjectNameCollection[uiGUID] = value;
        }
        else
        {
          this.ProjectNameCollection.Add(uiGUID, value);
        }
      }
    }

    #endregion

    #region TestConfiguration
    /// <summary>
    /// Session dictionary mapping a UI identifier to its list of test configurations; null when the
    /// entry is missing or of another type.
    /// </summary>
    private Dictionary<string, List<TestConfigurationInfo>> TestConfigurationsCollection
    {
      get
      {
        var testConfigurationsCollection = Session[TEST_CONFIGURATIONS_COLLECTION] as Dictionary<string, List<TestConfigurationInfo>>;
        return testConfigurationsCollection != null ? testConfigurationsCollection : null;
      }
      set
      {
        Session[TEST_CONFIGURATIONS_COLLECTION] = value;
      }
    }

    /// <summary>
    /// Returns null on a miss, never a fresh empty list, so callers must check for null before
    /// using Count or iterating.
    /// </summary>
    public List<TestConfigurationInfo> TestConfigurations
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.TestConfigurationsCollection == null)
        {
          this.TestConfigurationsCollection = new Dictionary<string, List<TestConfigurationInfo>>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.TestConfigurationsCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.TestConfigurationsCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.TestConfigurationsCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.TestConfigurationsCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.TestConfigurationsCollection.ContainsKey(uiGUID))
          {
            return this.TestConfigurationsCollection[uiGUID];
          }
        }
        return null;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.TestConfigurationsCollection == null)
        {
          this.TestConfigurationsCollection = new Dictionary<string, List<TestConfigurationInfo>>();
        }

        // An empty list is treated like null and removes the entry, so after assigning an empty
        // list the getter returns null.
        if (value == null || value.Count == 0)
        {
          if (this.TestConfigurationsCollection.ContainsKey(uiGUID))
          {
            this.TestConfigurationsCollection.Remove(uiGUID);
          }
        }
        else if (this.TestConfigurationsCollection.ContainsKey(uiGUID))
        {
          this.TestConfigurationsCollection[uiGUID] = value;
        }
        else
        {
          this.TestConfigurationsCollection.Add(uiGUID, value);
        }
      }
    }
    #endregion
    #region Team Name

    /// <summary>
    /// Session dictionary of team names keyed by UI identifier; null when the entry is missing or
    /// of another type.
    /// </summary>
    private Dictionary<string, string> TeamNameCollection
    {
      get
      {
        var teamNameCollection = Session[TEAM_NAME_COLLECTION] as Dictionary<string, string>;
        return teamNameCollection != null ? teamNameCollection : null;
      }
      set
      {
        Session[TEAM_NAME_COLLECTION] = value;
      }
    }

    /// <summary>
    /// Same lookup order as ProjectName; returns null on a miss.
    /// </summary>
    public string TeamName
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.TeamNameCollection == null)
        {
          this.TeamNameCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.TeamNameCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.TeamNameCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.TeamNameCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.TeamNameCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.TeamNameCollection.ContainsKey(uiGUID))
          {
            return this.TeamNameCollection[uiGUID];
          }
        }
        return null;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.TeamNameCollection == null)
        {
          this.TeamNameCollection = new Dictionary<string, string>();
        }

        // There is no clear branch here: null or empty is stored as the value, so the key stays
        // present and the getter returns that null or empty value.
        if (this.TeamNameCollection.ContainsKey(uiGUID))
        {
          this.TeamNameCollection[uiGUID] = value;
        }
        else
        {
          this.TeamNameCollection.Add(uiGUID, value);
        }
      }
    }

    #endregion

    #region Team GUID

    /// <summary>
    /// Session dictionary of team GUID strings keyed by UI identifier; null when the entry is
    /// missing or of another type.
    /// </summary>
    private Dictionary<string, string> TeamGUIDCollection
    {
      get
      {
        var teamGUIDCollection = Session[TEAM_GUID_COLLECTION] as Dictionary<string, string>;
        return teamGUIDCollection != null ? teamGUIDCollection : null;
      }
      set
      {
        Session[TEAM_GUID_COLLECTION] = value;
      }
    }

    public string TeamGUID
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.TeamGUIDCollection == null)
        {
          this.TeamGUIDCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.TeamGUIDCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            // ?? turns a stored null, which the setter accepts, into empty string; with the final
            // return below, this getter always returns a non-null string.
            return this.TeamGUIDCollection[this.Request.Headers[UI_GUID]] ?? string.Empty;
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.TeamGUIDCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.TeamGUIDCollection[this.TempData["Guid"].ToString()] ?? string.Empty;
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.TeamGUIDCollection.ContainsKey(uiGUID))
          {
            return this.TeamGUIDCollection[uiGUID] ?? string.Empty;
          }
        }
        return string.Empty;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.TeamGUIDCollection == null)
        {
          this.TeamGUIDCollection = new Dictionary<string, string>();
        }

        // As with TeamName, null is stored rather than removing the entry.
        if (this.TeamGUIDCollection.ContainsKey(uiGUID))
        {
          this.TeamGUIDCollection[uiGUID] = value;
        }
        else
        {
          this.TeamGUIDCollection.Add(uiGUID, value);
        }
      }
    }

    #endregion

    #region Time Zone Offset
    /// <summary>
    /// Session-wide offset. Convert.ToSingle converts whatever convertible value is stored,
    /// including a numeric string, and a missing entry yields 0.
    /// </summary>
    public float UserTimeZoneOffset
    {
      get
      {
        object res = Session["TimeZoneOffset"];
        return res != null ? Convert.ToSingle(res) : 0;
      }
      set
      {
        Session["TimeZoneOffset"] = value;
      }
    }
    #endregion

    #region for saving tokenkey for specific server
    /// <summary>
    /// When the key is missing, a new empty dictionary is returned without being saved in session,
    /// so entries added to it are kept only if the dictionary is assigned back through the setter.
    /// A stored value of another type yields null.
    /// </summary>
    public Dictionary<string, TargetServerInfo> UserTokensWithTfsServer
    {
      get
      {
        object res = Session["UserTokensForServer"];
        return (res != null) ? res as Dictionary<string, TargetServerInfo> : new Dictionary<string, TargetServerInfo>();
      }
      set
      {
        Session["UserTokensForServer"] = value;
      }
    }
    #endregion

    #region Selected Tab
    /// <summary>
    /// Session dictionary of selected tabs keyed by UI identifier, stored under the "SelectedTab"
    /// key.
    /// </summary>
    private Dictionary<string, string> SelectedTabCollection
    {
      get
      {
        var selectedTabCollection = Session["SelectedTab"] as Dictionary<string, string>;
        return selectedTabCollection != null ? selectedTabCollection : null;
      }
      set
      {
        Session["SelectedTab"] = value;
      }
    }

    /// <summary>
    /// Uses the same key order as ProjectUri, but returns empty string rather than null on a miss.
    /// </summary>
    public string SelectedTab
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.SelectedTabCollection == null)
        {
          this.SelectedTabCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.SelectedTabCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.SelectedTabCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.SelectedTabCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.SelectedTabCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.SelectedTabCollection.ContainsKey(uiGUID))
          {
            return this.SelectedTabCollection[uiGUID];
          }
        }
        return string.Empty;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.SelectedTabCollection == null)
        {
          this.SelectedTabCollection = new Dictionary<string, string>();
        }

        // Null or empty removes the entry, so the getter then returns empty string for this UI
        // identifier.
        if (string.IsNullOrEmpty(value))
        {
          if (this.SelectedTabCollection.ContainsKey(uiGUID))
          {
            this.SelectedTabCollection.Remove(uiGUID);
          }
        }
        else if (this.SelectedTabCollection.ContainsKey(uiGUID))
        {
          this.SelectedTabCollection[uiGUID] = value;
        }
        else
        {
          this.SelectedTabCollection.Add(uiGUID, value);
        }
      }
    }
    #endregion

    #region Selected Admin Panel Tab
    /// <summary>
    /// Session dictionary of selected admin panel tabs keyed by UI identifier.
    /// </summary>
    private Dictionary<string, string> SelectedAdminPanelTabCollection
    {
      get
      {
        var selectedAdminPanelTabCollection = Session["SelectedAdminPanelTab"] as Dictionary<string, string>;
        return selectedAdminPanelTabCollection != null ? selectedAdminPanelTabCollection : null;
      }
      set
      {
        Session["SelectedAdminPanelTab"] = value;
      }
    }

    /// <summary>
    /// Same rules as SelectedTab: header/TempData/cookie key order, empty string on a miss, and
    /// null or empty removes the entry.
    /// </summary>
    public string SelectedAdminPanelTab
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.SelectedAdminPanelTabCollection == null)
        {
          this.SelectedAdminPanelTabCollection = new Dictionary<string, string>();
        }

        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.SelectedAdminPanelTabCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.SelectedAdminPanelTabCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.SelectedAdminPanelTabCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.SelectedAdminPanelTabCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.SelectedAdminPanelTabCollection.ContainsKey(uiGUID))
          {
            return this.SelectedAdminPanelTabCollection[uiGUID];
          }
        }
        return string.Empty;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.SelectedAdminPanelTabCollection == null)
        {
          this.SelectedAdminPanelTabCollection = new Dictionary<string, string>();
        }

        if (string.IsNullOrEmpty(value))
        {
          if (this.SelectedAdminPanelTabCollection.ContainsKey(uiGUID))
          {
            this.SelectedAdminPanelTabCollection.Remove(uiGUID);
          }
        }
        else if (this.SelectedAdminPanelTabCollection.ContainsKey(uiGUID))
        {
          this.SelectedAdminPanelTabCollection[uiGUID] = value;
        }
        else
        {
          this.SelectedAdminPanelTabCollection.Add(uiGUID, value);
        }
      }
    }
    #endregion

    #region Review ID
    /// <summary>
    /// Single session-wide review id, not kept per UI identifier; empty string when unset.
    /// </summary>
    public string ReviewId
    {
      get
      {
        object res = Session["SelectedReviewId"];
        return res != null ? res.ToString() : string.Empty;
      }
      set
      {
        Session["SelectedReviewId"] = value;
      }
    }
    #endregion

    #region CompleteUrlForVSO (With Dictionary)
    /// <summary>
    /// Unlike the other keyed dictionaries, its keys combine a tab name with the UI identifier.
    /// </summary>
    private Dictionary<string, string> CompleteUrlForVSOCollection
    {
      get
      {
        return Session["CompleteUrlForVSO"] as Dictionary<string, string>;
      }
      set
      {
        Session["CompleteUrlForVSO"] = value;
      }
    }

    /// <summary>
    /// Kept per UI identifier and per tab: the first SELECTED_TAB header value is prefixed to the
    /// identifier. For example, tab "Runs" and identifier "g1" give the key "Runsg1"; without the
    /// header the identifier alone is the key. Both getter and setter use GetCurrentUiGuid(true)
    /// instead of the header/TempData/cookie chain.
    /// </summary>
    public string CompleteUrlForVSO
    {
      get
      {
        var selectedTab = this.Request.Headers.GetValues(SELECTED_TAB);
        var uiGUID = this.GetCurrentUiGuid(true);
        var uiGUIDSelectedTab = selectedTab != null ? selectedTab[0] + uiGUID : uiGUID;
        if (this.CompleteUrlForVSOCollection == null)
        {
          this.CompleteUrlForVSOCollection = new Dictionary<string, string>();
        }

        // A null or empty key, which happens only with no tab header and an empty identifier,
        // returns empty string before any lookup.
        if (string.IsNullOrEmpty(uiGUIDSelectedTab))
        {
          return string.Empty;
        }
        else if (this.CompleteUrlForVSOCollection.ContainsKey(uiGUIDSelectedTab))
        {
          return this.CompleteUrlForVSOCollection[uiGUIDSelectedTab];
        }
        else
        {
          return string.Empty;
        }
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        // The key is built the same way as in the getter, so within one request both sides address
        // the same entry.
        var selectedTab = this.Request.Headers.GetValues(SELECTED_TAB);
        var uiGUIDSelectedTab = selectedTab != null ? selectedTab[0] + uiGUID : uiGUID;
        if (this.CompleteUrlForVSOCollection == null)
        {
          this.CompleteUrlForVSOCollection = new Dictionary<string, string>();
        }

        // Null or empty removes the entry for this tab-and-identifier key; otherwise the value is
        // added or overwritten.
        if (string.IsNullOrEmpty(value))
        {
          if (this.CompleteUrlForVSOCollection.ContainsKey(uiGUIDSelectedTab))
          {
            this.CompleteUrlForVSOCollection.Remove(uiGUIDSelectedTab);
          }
        }
        else if (this.CompleteUrlForVSOCollection.ContainsKey(uiGUIDSelectedTab))
        {
          this.CompleteUrlForVSOCollection[uiGUIDSelectedTab] = value;
        }
        else
        {
          this.CompleteUrlForVSOCollection.Add(uiGUIDSelectedTab, value);
        }
      }
    }
    #endregion
    /// <summary>
    /// Session-wide and not kept per UI identifier; null until assigned, with no lazy creation, so
    /// callers must check for null.
    /// </summary>
    public Dictionary<string, string> CachedImagesTasks
    {
      get
      {
        return Session[SESSION_CACHED_IMAGES_TASKS] as Dictionary<string, string>;
      }
      set
      {
        Session[SESSION_CACHED_IMAGES_TASKS] = value;
      }
    }

    /// <summary>
    /// Session-wide cache of downloaded files; null until assigned and not created lazily, so
    /// callers must create and assign it before adding entries.
    /// </summary>
    public Dictionary<string, DownloadedFile> CachedImages
    {
      get
      {
        return Session[SESSION_CACHED_IMAGES] as Dictionary<string, DownloadedFile>;
      }
      set
      {
        Session[SESSION_CACHED_IMAGES] = value;
      }
    }

    /// <summary>
    /// Virtual, so a derived controller can override it.
    /// </summary>
    public virtual ProjectWorkItemTypeCollection DefaultWorkItemType
    {
      get
      {
        return null;
      }
      set
      {
        Session["DefaultWorkItemType"] = value;
      }
    }      
    /// <summary>
    /// Flag stored as "YES" or "NO"; a missing entry or any other stored text reads as false.
    /// </summary>
    public bool IsSessionExpired
    {
      get
      {
        object res = Session["IsSessionExpired"];
        return res != null && res.ToString() == "YES";
      }
      set
      {
        Session["IsSessionExpired"] = value ? "YES" : "NO";
      }
    }     

    #region User Info
    /// <summary>
    /// Session dictionary mapping a UI identifier to its list of user entries; null when the entry
    /// is missing or of another type.
    /// </summary>
    private Dictionary<string, List<StakeHolderInfo>> UsersInfoCollection
    {
      get
      {
        return Session["UsersInfo"] as Dictionary<string, List<StakeHolderInfo>>;
      }
      set
      {
        Session["UsersInfo"] = value;
      }
    }

    /// <summary>
    /// Same header/TempData/cookie key order as the other per-UI lists; returns null on a miss.
    /// </summary>
    public List<StakeHolderInfo> UsersInfo
    {
      get
      {
        string uiGUID = (Request.Cookies.AllKeys.Contains(BaseController.UI_GUID) ? Request.Cookies[BaseController.UI_GUID].Value : string.Empty);
        if (this.UsersInfoCollection == null)
        {
          this.UsersInfoCollection = new Dictionary<string, List<StakeHolderInfo>>();
        }
        if (!string.IsNullOrEmpty(this.Request.Headers[UI_GUID]))
        {
          if (this.UsersInfoCollection.ContainsKey(this.Request.Headers[UI_GUID]))
          {
            return this.UsersInfoCollection[this.Request.Headers[UI_GUID]];
          }
        }
        else if (this.TempData["Guid"] != null)
        {
          if (this.UsersInfoCollection.ContainsKey(this.TempData["Guid"].ToString()))
          {
            return this.UsersInfoCollection[this.TempData["Guid"].ToString()];
          }
        }
        else if (uiGUID != string.Empty)
        {
          if (this.UsersInfoCollection.ContainsKey(uiGUID))
          {
            return this.UsersInfoCollection[uiGUID];
          }
        }
        return null;
      }
      set
      {
        string uiGUID = this.GetCurrentUiGuid(true);
        if (this.UsersInfoCollection == null)
        {
          this.UsersInfoCollection = new Dictionary<string, List<StakeHolderInfo>>();
        }
        // Only null clears the entry; unlike TestConfigurations, an empty list is stored and read
        // back as an empty list.
        if (value == null)
        {
          if (this.UsersInfoCollection.ContainsKey(uiGUID))
          {
            this.UsersInfoCollection.Remove(uiGUID);
          }
        }
        else if (this.UsersInfoCollection.ContainsKey(uiGUID))
        {
          this.UsersInfoCollection[uiGUID] = value;
        }
        else
        {
          this.UsersInfoCollection.Add(uiGUID, value);
        }
      }
    }
    #endregion
  }
}
