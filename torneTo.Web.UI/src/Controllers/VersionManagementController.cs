/*
 * Lists, opens, creates, deletes and compares stored versions of a file by calling a remote
 * resource service over HTTP. Each public action first looks up an optional module hook through
 * UIUtility.GetModuleVersionController. The hook's Before method either lets the action go on or
 * supplies its own result through Tag; otherwise a private helper makes a blocking request that
 * carries the tokenkey header. The action then runs the hook's After method and wraps the outcome
 * as JSON. The helpers return null when a call fails and keep the service's error body in
 * mLastExceptionOccured, which the actions read to build their error response. Each action also
 * records an Application Insights event that names the operation and the module.
 */
using System;
using torneTo.Web.Common;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Linq;
using System.Configuration;
using System.Net.Http;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Helpers;
using Microsoft.ApplicationInsights.DataContracts;
using System.Text.RegularExpressions;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// Controller holds functionality for Version Management Operations
    /// </summary>
    public class VersionManagementController : BaseController
    {
        #region Public Members
        /// <summary>
        /// stores the target service address
        /// </summary>
        public static readonly string ServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"].ToString();
        #endregion

        #region Private Data Members

        /// <summary>
        /// stores the exception details
        /// </summary>
        private ExceptionDetails mLastExceptionOccured = null;

        /// <summary>
        /// stores the success message for deleting version
        /// </summary>
        public const string CONST_VERSION_MANAGEMENT_DELETE_VERSION_SUCCESS = "Version deleted successfully";

        /// <summary>
        /// stores the success message for creating version
        /// </summary>
        public const string CONST_VERSION_MANAGEMENT_CREATE_VERSION_SUCCESS = "Version created successfully";
        #endregion

        #region Private Methods
        /// <summary>
        /// function will be used to get the version Collection
        /// </summary>
        /// <param name="fileType">file type</param>
        /// <returns>version collection</returns>
        private FileVersionCollection GetVersions(string filePath, FileType fileType, bool addCurrentVersion)
        {
            DebugLogger.LogStart(this.GetType().Name, "GetVersions");

            // Stays null unless a successful response has a non-empty body that deserializes;
            // callers treat null as failure and then look at mLastExceptionOccured.
            FileVersionCollection versionCollection = null;
            // The path is encoded because it is concatenated into the query string. For example,
            // "Docs/My File.docx" becomes "Docs%2fMy+File.docx", so slashes, spaces or ampersands
            // cannot split or end the filepath parameter.
            filePath = System.Web.HttpUtility.UrlEncode(filePath);

            try
            {
                // The offset, the pattern and the time-stamp flag are read once before the
                // request, so every entry in the loop below is formatted with the same settings.
                float timeOffSet = GetTimeZoneOffsetByUtcSetting(null, null);
                bool isShowTimeStamp = GetTimeStampShowSetting();
                string dateTimePattern = GetDateTimePattern(null);

                // A new client is created for each call, and the using block disposes it even when
                // an exception leaves the try block.
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(ServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // Every helper in this controller sends the same tokenkey header, taken from
                    // the base controller's TokenKey.
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // Ten minutes (0 hours, 10 minutes, 0 seconds). A timeout surfaces through
                    // .Result as an AggregateException that wraps a TaskCanceledException, and the
                    // first catch block handles it.
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    
                    // The URL is absolute and starts with ServiceAddress, so BaseAddress plays no
                    // part in resolving it. The FileType value is appended through its ToString,
                    // that is, as the enum member's name.
                    string url = ServiceAddress + "/Services/ResourceService.svc/resources/versionmanagement/getcollection?filepath=" + filePath + "&filetype=" + fileType;
                    // .Result blocks the request thread until the response arrives; a transport
                    // failure is rethrown as an AggregateException and logged below.
                    System.Net.Http.HttpResponseMessage response = httpClient.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        String content = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(content))
                        {
                            // If deserialization yields null, the formatting loop and the
                            // placeholder insert are skipped, and the method returns null.
                            versionCollection = CommonUtility.Deserialize<FileVersionCollection>(content);
                            if (versionCollection != null)
                            {
                                foreach (VersionMeta version in versionCollection)
                                {
                                    // The raw service value is copied to CreatedDateTime before
                                    // CreatedDate is overwritten with display text, so both forms
                                    // reach the client; doing this after the overwrite would lose
                                    // the raw value.
                                    version.CreatedDateTime = version.CreatedDate;
                                    DateTime dt;
                                    // Parsing with InvariantCulture reads the service's date text
                                    // the same way whatever culture the web server runs under.
                                    if (DateTime.TryParse(version.CreatedDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                                    {
                                        // A parsed date is turned into display text with the
                                        // pattern, the offset and the time-stamp flag read before
                                        // the request.
                                        version.CreatedDate = CommonUtility.GetFormattedDateTimePattern(dt, dateTimePattern, timeOffSet, false, isShowTimeStamp);
                                    }
                                    else
                                    {
                                        // Text that does not parse as a date is passed to
                                        // GetTimePeriodToolTip as a raw string instead of being
                                        // kept unchanged.
                                        version.CreatedDate = GetTimePeriodToolTip(version.CreatedDate, true);
                                    }
                                }
                                if (addCurrentVersion)
                                {
                                    // The placeholder is inserted at index 0 after the loop, so
                                    // its dash strings never reach the date parser and it always
                                    // appears first. Its empty VersionId sets it apart from stored
                                    // versions.
                                    versionCollection.Insert(0, new VersionMeta { VersionId = "", Name = "Current Version", Comments = "----------", CreatedBy = "----------", CreatedDate = "----------" });
                                }
                            }
                        }
                    }
                    else
                    {
                        // On a non-success status, the body is read as ExceptionDetails and kept
                        // for the calling action. If the body cannot be read that way, the read
                        // throws, the field is not assigned, and a catch block logs the exception.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            // With no readable details, EnsureSuccessStatusCode throws
                            // HttpRequestException. The general catch block below swallows it, so
                            // the method still returns null.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Failures surfaced through .Result arrive wrapped in AggregateException. Logging
                // the inner exception records the actual cause, and the wrapper itself is logged
                // only when it has no inner exception.
                DebugLogger.LogError((ex.InnerException ?? ex));
            }
            catch (Exception e1)
            {
                // Any other exception is logged and swallowed; callers learn of it only through
                // the null return value.
                DebugLogger.LogError(e1);
            }

            DebugLogger.LogEnd(this.GetType().Name, "GetVersionCollection");

            return versionCollection;
        }

        /// <summary>
        /// function will be used to get the version Content for given version
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="versionId">version id</param>
        /// <param name="asOfDate">timestamp</param>
        /// <param name="fileType">file type</param>
        /// <returns>version content</returns>
        private VersionManagementResult OpenVersions(string filePath, string versionId, string asOfDate, FileType fileType)
        {
            // Fetches a single version's content. Unlike the list call, it passes the time-zone
            // offset to the service in the tzoffset parameter and formats nothing itself.
            DebugLogger.LogStart(this.GetType().Name, "OpenVersions");

            VersionManagementResult versionManagementResult = null;
            // Encoded for the same reason as in GetVersions; only filePath goes through UrlEncode
            // before concatenation.
            filePath = System.Web.HttpUtility.UrlEncode(filePath);

            try
            {
                float timeOffSet = GetTimeZoneOffsetByUtcSetting(null, null);

                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(ServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    
                    string url = ServiceAddress + "/Services/ResourceService.svc/resources/versionmanagement/open?filepath=" + filePath + "&versionid=" + versionId + "&asofdate=" + asOfDate + "&filetype=" + fileType + "&tzoffset=" + timeOffSet;
                    System.Net.Http.HttpResponseMessage response = httpClient.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read directly into VersionManagementResult through the
                        // content's media-type formatters; there is no empty-body check, unlike
                        // the list and create calls.
                        versionManagementResult = response.Content.ReadAsAsync<VersionManagementResult>().Result;
                    }
                    else
                    {
                        // The error handling here follows the same scheme as GetVersions: the
                        // details are stored for the action, and when none are readable the status
                        // check throws and is logged.
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError((ex.InnerException ?? ex));
            }
            catch (Exception e1)
            {
                DebugLogger.LogError(e1);
            }

            DebugLogger.LogEnd(this.GetType().Name, "OpenVersions");

            return versionManagementResult;
        }

        /// <summary>
        /// function will be used to Create the version
        /// </summary>
        /// <param name="createVersionData">version info</param>
        /// <param name="fileType">file type</param>
        /// <returns>version collection</returns>
        private VersionManagementResult CreateVersions(string createVersionData, FileType fileType)
        {
            // Creation is a POST whose body carries the version data; only the file type travels
            // in the query string.
            DebugLogger.LogStart(this.GetType().Name, "GetVersions");

            VersionManagementResult versionManagementResult = null;
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(ServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    
                    // The data passes through CommonUtility.Serialize as a string value and is
                    // encoded as UTF-8. StringContent starts with a text/plain content type, which
                    // the next line replaces with application/json.
                    System.Net.Http.HttpContent httpContent = new System.Net.Http.StringContent(CommonUtility.Serialize<string>(createVersionData), System.Text.Encoding.UTF8);
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    string url = ServiceAddress + "/Services/ResourceService.svc/resources/versionmanagement/create?filetype=" + fileType;
                    System.Net.Http.HttpResponseMessage response = httpClient.PostAsync(url, httpContent).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is read as text first, so an empty success body leaves the
                        // result null instead of being handed to the deserializer.
                        String content = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(content))
                        {
                            // The action checks OperationStatus on the result, so a successful
                            // HTTP call can still be treated as a failed creation.
                            versionManagementResult = CommonUtility.Deserialize<VersionManagementResult>(content);
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError((ex.InnerException ?? ex));
            }
            catch (Exception e1)
            {
                DebugLogger.LogError(e1);
            }

            DebugLogger.LogEnd(this.GetType().Name, "GetVersionCollection");

            return versionManagementResult;
        }

        /// <summary>
        /// function will be used to delete the version collection
        /// </summary>
        /// <param name="fileType">file type</param>
        /// <returns>version collection</returns>
        private VersionManagementResult DeleteVersions(string filePath, string versionId, FileType fileType)
        {
            // Deletion is sent as a GET request whose file path, version id and file type are all
            // in the query string.
            DebugLogger.LogStart(this.GetType().Name, "GetVersions");

            VersionManagementResult versionManagementResult = null;
            filePath = System.Web.HttpUtility.UrlEncode(filePath);

            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(ServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    
                    string url = ServiceAddress + "/Services/ResourceService.svc/resources/versionmanagement/delete?filepath=" + filePath + "&versionid=" + versionId + "&filetype=" + fileType;
                    System.Net.Http.HttpResponseMessage response = httpClient.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The deserialized result carries OperationStatus and VersionCollection,
                        // which DeleteVersion returns to the client.
                        versionManagementResult = response.Content.ReadAsAsync<VersionManagementResult>().Result;
                    }
                    else
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError((ex.InnerException ?? ex));
            }
            catch (Exception e1)
            {
                DebugLogger.LogError(e1);
            }

            DebugLogger.LogEnd(this.GetType().Name, "GetVersionCollection");

            return versionManagementResult;
        }

        /// <summary>
        /// function will be used to compare the versions of the document
        /// </summary>
        /// <param name="fileType">file type</param>
        /// <returns>version collection</returns>
        private VersionManagementResult CompareVersions(string versionComaparisionData, FileType fileType)
        {
            DebugLogger.LogStart(this.GetType().Name, "GetVersions");

            // This is called before the try block, so an exception thrown while getting the server
            // id is not caught or logged here; it reaches the caller.
            string serverUriId = GetServerUriId();
            VersionManagementResult versionManagementResult = null;
            try
            {
                OAuthAccessTokenInfo oAuthAccessTokenInfo = OAuthAccessTokenInfo;
                string oauthtoken = string.Empty;
                float timeOffSet = GetTimeZoneOffsetByUtcSetting(null, null);
                // The OAuth token stays an empty string when there is no token info or its key is
                // empty; the oauthtoken header is still sent, with an empty value.
                if (oAuthAccessTokenInfo != null && !string.IsNullOrEmpty(oAuthAccessTokenInfo.OAuthTokenKey))
                {
                    oauthtoken = oAuthAccessTokenInfo.OAuthTokenKey;
                }

                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.BaseAddress = new Uri(ServiceAddress);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    // Comparison sends extra context headers: the server URL, the server id, the
                    // collection, the project, the token and the team. Each value is URL-encoded
                    // so that spaces or non-ASCII characters can be carried in a header.
                    httpClient.DefaultRequestHeaders.Add("SetServerUri", System.Web.HttpUtility.UrlEncode(VstsHandler.GetServerCompatibleUrl(TfsServerURL, ProjectCollectionName)));
                    httpClient.DefaultRequestHeaders.Add("SetServerUriId", System.Web.HttpUtility.UrlEncode(serverUriId));
                    httpClient.DefaultRequestHeaders.Add("collectionId", System.Web.HttpUtility.UrlEncode(ProjectCollectionId));
                    httpClient.DefaultRequestHeaders.Add("collectionName", System.Web.HttpUtility.UrlEncode(ProjectCollectionName));
                    httpClient.DefaultRequestHeaders.Add("SetProjectName", System.Web.HttpUtility.UrlEncode(ProjectName));
                    httpClient.DefaultRequestHeaders.Add("oauthtoken", System.Web.HttpUtility.UrlEncode(oauthtoken));
                    // The connectedteamfolder header and the connectedteamguid header below are
                    // both filled from TeamGUID.
                    httpClient.DefaultRequestHeaders.Add("connectedteamfolder", System.Web.HttpUtility.UrlEncode(TeamGUID));
                    httpClient.DefaultRequestHeaders.Add("connectedteamguid", System.Web.HttpUtility.UrlEncode(TeamGUID));
                    httpClient.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                    
                    // The comparison request is posted as a serialized string with the same
                    // content-type handling as creation.
                    System.Net.Http.HttpContent httpContent = new System.Net.Http.StringContent(CommonUtility.Serialize<string>(versionComaparisionData), System.Text.Encoding.UTF8);
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // This query uses "fileType" with a capital T, unlike the other endpoints, and
                    // it passes the time-zone offset as tzoffset.
                    string url = ServiceAddress + "/Services/ResourceService.svc/resources/versionmanagement/compare?fileType=" + fileType + "&tzoffset=" + timeOffSet;
                    System.Net.Http.HttpResponseMessage response = httpClient.PostAsync(url, httpContent).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        versionManagementResult = response.Content.ReadAsAsync<VersionManagementResult>().Result;
                    }
                    else
                    {
                        mLastExceptionOccured = response.Content.ReadAsAsync<ExceptionDetails>().Result;
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError((ex.InnerException ?? ex));
            }
            catch (Exception e1)
            {
                DebugLogger.LogError(e1);
            }

            DebugLogger.LogEnd(this.GetType().Name, "GetVersionCollection");

            return versionManagementResult;
        }
        #endregion

        #region UI Interface Methods
        /// <summary>
        /// this method retrieves the version collection for the given file.
        /// </summary>
        /// <param name="filePath">file that needs to retrieved</param>
        /// <param name="fileType">file type</param>
        /// <param name="addCurrentVersion">true to add the current version. false, otherwise </param>
        /// <returns>collection of versions</returns>
        public JsonResult GetVersionCollection(string filePath, FileType fileType, bool addCurrentVersion, string componentName)
        {
            DebugLogger.LogStart(this.GetType().Name, "GetVersionCollection");
            // The status starts as Continue, so when no module hook exists the action always goes
            // to the service.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            string errorMessage = string.Empty;
            JsonResult result = null;
            // The component name selects a module-specific hook; a null result means the Before
            // and After steps are both skipped.
            IVersionable versionable = UIUtility.GetModuleVersionController(componentName, ControllerContext);
            MvcApplication.AppInsights.TrackEvent("Get Versions " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName} });
            if (versionable != null)
            {
                // If the hook returns CancelledByUser, the service call is skipped and the hook's
                // Tag is used as the collection.
                operationResult = versionable.BeforeGetVersionCollection();
            }
            FileVersionCollection versionCollection = new FileVersionCollection();
            if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
            {
                // Tag must be a FileVersionCollection or null; any other type throws
                // InvalidCastException, which this action does not catch.
                versionCollection = (FileVersionCollection)operationResult.Tag;
            }
            else
            {
                // This helper returns null on failure and leaves the error details in
                // mLastExceptionOccured, which the else-if branch below reads.
                versionCollection = this.GetVersions(filePath, fileType, addCurrentVersion);
            }

            if (versionCollection != null)
            {
                if (versionable != null)
                {
                    // The After hook runs only when a collection exists, including one that the
                    // Before hook supplied.
                    operationResult = versionable.AfterGetVersionCollection();
                }
                result = Json(new { result = true, versionCollection = versionCollection }, JsonRequestBehavior.AllowGet);
                // The limit is raised from the serializer's default of 2,097,152 characters so
                // that long version lists are not refused during serialization.
                result.MaxJsonLength = int.MaxValue;
            }
            else if (mLastExceptionOccured != null)
            {
                // The stored service error becomes the message text returned with result false.
                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                result = Json(new { result = false, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(this.GetType().Name, "GetVersionCollection");
            return result;
        }

        /// <summary>
        /// This method will open the version details.
        /// </summary>
        /// <param name="filePath">file that needs to retrieved</param>
        /// <param name="versionId">version id of the version that needs to open</param>
        /// <param name="asOfDate">timestamp of the version that needs to open</param>
        /// <param name="fileType">file type</param>
        /// <returns>version details</returns>
        public JsonResult OpenVersion(string filePath, string versionId, string asOfDate, FileType fileType, string componentName)
        {
            DebugLogger.LogStart(this.GetType().Name, "OpenVersion");
            string errorMessage = string.Empty;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);

            IVersionable versionable = UIUtility.GetModuleVersionController(componentName, ControllerContext);
            MvcApplication.AppInsights.TrackEvent("Open Version " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName } });
            if (versionable != null)
            {
                // The Before hook can cancel the service call and supply a VersionManagementResult
                // through Tag.
                operationResult = versionable.BeforeOpenVersion();
            }

            VersionManagementResult versionManagementResult = null;
            JsonResult versionContent = null;
            if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
            {
                versionManagementResult = (VersionManagementResult)operationResult.Tag;
            }
            else
            {
                versionManagementResult = this.OpenVersions(filePath, versionId, asOfDate, fileType);
            }

            if (versionManagementResult != null)
            {
                if (versionable != null)
                {
                    // The After hook receives the version content and decides the response; on
                    // CancelledByUser its Tag must be a JsonResult.
                    operationResult = versionable.AfterOpenVersion(versionManagementResult.VersionContent);
                }

                if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
                {
                    // The hook's Tag is returned as the response as it is.
                    versionContent = (JsonResult)operationResult.Tag;
                }
                else
                {
                    versionContent = Json(new { result = false, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
                }
            }
            else if (mLastExceptionOccured != null)
            {
                // This branch is reached only when the service call failed and stored error
                // details.
                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                versionContent = Json(new { result = false, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(this.GetType().Name, "OpenVersion");
            return versionContent;
        }

        /// <summary>
        /// Escapes backslashes and double quotes so that a value can be placed back inside a JSON
        /// string literal. For example, a"b\ becomes a\"b\\. A null input returns null because of
        /// the ?. operator.
        /// </summary>
        private string EscapeJsonString(string value)
        {
            // Backslashes are replaced first. If quotes were escaped first, the backslash added
            // before each quote would then be doubled, and a" would become a\\" instead of a\".
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// this method creates the version for the article which will be stored in the repository.
        /// </summary>
        /// <param name="createVersionData">json string which contains version information</param>
        /// <param name="fileType">file type</param>
        /// <returns>collection of versions</returns>
        public JsonResult CreateVersion(string createVersionData, string componentName, FileType fileType)
        {
            DebugLogger.LogStart(this.GetType().Name, "CreateVersion");
            string errorMessage = string.Empty;
            JsonResult result = null;
            // The display settings are read before the hook, so the first returned version can be
            // formatted the same way GetVersions formats the list.
            string dateTimePattern = GetDateTimePattern(null);
            float timeOffSet = GetTimeZoneOffsetByUtcSetting(null, null);
            bool isShowTimeStamp = GetTimeStampShowSetting();
            VersionManagementResult versionManagementResult;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            IVersionable versionable = UIUtility.GetModuleVersionController(componentName, ControllerContext);
            MvcApplication.AppInsights.TrackEvent("Create Version " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName } });
            if (versionable != null)
            {
                // If the Before hook cancels, its Tag is used as the result and the version data
                // is neither sanitized nor sent.
                operationResult = versionable.BeforeCreateVersion();
            }
            if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
            {
                versionManagementResult = (VersionManagementResult)operationResult.Tag;
            }
            else
            {
                // Sanitize versionName & versionComment
                string versionName = null;
                // The two values stay null when the pattern below does not match.
                string versionComment = null;

                // The pattern matches only when "versionName" comes before "versionComment" in the
                // text. Each captured value runs up to the next double quote, and Singleline lets
                // the gap between the two keys span line breaks.
                Match match = Regex.Match(createVersionData ,  @"""versionName""\s*:\s*""([^""]*)"".*?""versionComment""\s*:\s*""([^""]*)""", RegexOptions.Singleline);

                // Without a match, the data is sent to the service unchanged.
                if (match.Success)
                {
                    // Both captured values pass through SecurityHelper.SanitizeInput before they
                    // are written back.
                    versionName = SecurityHelper.SanitizeInput(match.Groups[1].Value);
                    versionComment = SecurityHelper.SanitizeInput(match.Groups[2].Value);

                    // Every "versionName" value in the data is replaced with the trimmed,
                    // sanitized and escaped first match; the two groups keep the key, the colon
                    // and the surrounding quotes.
                    createVersionData = Regex.Replace(createVersionData, @"(""versionName""\s*:\s*"")[^""]*("")", m => m.Groups[1].Value + EscapeJsonString(versionName.Trim()) + m.Groups[2].Value);
                    // The comment values are replaced the same way, with the trimmed, sanitized
                    // and escaped first comment.
                    createVersionData = Regex.Replace(createVersionData, @"(""versionComment""\s*:\s*"")[^""]*("")", m => m.Groups[1].Value + EscapeJsonString(versionComment.Trim()) + m.Groups[2].Value);
                }

                versionManagementResult = this.CreateVersions(createVersionData, fileType);
            }

            // Success requires both a non-null result and a true OperationStatus; anything else
            // goes to the error branch.
            if (versionManagementResult != null && versionManagementResult.OperationStatus)
            {
                if (versionable != null)
                {
                    // The first version is reformatted only when a hook exists, so without a hook
                    // the service's date text is returned unchanged.
                    operationResult = versionable.AfterCreateVersion();
                    if (versionManagementResult.VersionCollection != null && versionManagementResult.VersionCollection.Count > 0)
                    {
                        // Only the first entry's date is reformatted; the other entries keep the
                        // text the service sent.
                        var v = versionManagementResult.VersionCollection.FirstOrDefault();
                        if (v !=null)
                        {
                            DateTime dt;
                            // The date is parsed with InvariantCulture, as in GetVersions, and
                            // text that does not parse goes to GetTimePeriodToolTip.
                            if (DateTime.TryParse(v.CreatedDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                            {
                                v.CreatedDate = CommonUtility.GetFormattedDateTimePattern(dt, dateTimePattern, timeOffSet, false, isShowTimeStamp);
                            }
                            else
                            {
                                v.CreatedDate = GetTimePeriodToolTip(v.CreatedDate, true);
                            }
                        }
                        
                    }
                }
                // The response carries the result flag, the updated collection and the fixed
                // creation message.
                result = Json((new { result = true, versionCollection = versionManagementResult.VersionCollection, message = CONST_VERSION_MANAGEMENT_CREATE_VERSION_SUCCESS }), JsonRequestBehavior.AllowGet);
                result.MaxJsonLength = int.MaxValue;
            }
            else if (mLastExceptionOccured != null)
            {
                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                result = Json(new { result = false, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(this.GetType().Name, "CreateVersion");
            return result;
        }

        /// <summary>
        /// this method deletes the version from the repository.
        /// </summary>
        /// <param name="filePath">file path of the article</param>
        /// <param name="versionId">versionID of the article</param>
        /// <param name="fileType">file type</param>
        /// <returns>collection of versions</returns>
        public JsonResult DeleteVersion(string filePath, string versionId, string componentName, FileType fileType)
        {
            DebugLogger.LogStart(this.GetType().Name, "DeleteVersion");
            VersionManagementResult versionManagementResult;
            string errorMessage = string.Empty;
            JsonResult result = null;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            IVersionable versionable = UIUtility.GetModuleVersionController(componentName, ControllerContext);
            MvcApplication.AppInsights.TrackEvent("Delete Version " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName } });
            if (versionable != null)
            {
                // The Before hook can cancel the deletion and supply a VersionManagementResult
                // through Tag.
                operationResult = versionable.BeforeDeleteVersion();
            }
            if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
            {
                versionManagementResult = (VersionManagementResult)operationResult.Tag;
            }
            else
            {
                // The helper returns null on failure and stores any service error details for the
                // branch below.
                versionManagementResult = this.DeleteVersions(filePath, versionId, fileType);
            }

            // Success requires a non-null result and a true OperationStatus.
            if (versionManagementResult != null && versionManagementResult.OperationStatus)
            {
                if (versionable != null)
                {
                    operationResult = versionable.AfterDeleteVersion();
                }
                // The deleted versionId is echoed back alongside the collection and the fixed
                // delete message.
                result = Json((new { result = true, versionCollection = versionManagementResult.VersionCollection, versionId = versionId, message = CONST_VERSION_MANAGEMENT_DELETE_VERSION_SUCCESS }), JsonRequestBehavior.AllowGet);
                result.MaxJsonLength = int.MaxValue;
            }
            else if (mLastExceptionOccured != null)
            {
                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                result = Json(new { result = false, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(this.GetType().Name, "DeleteVersion");

            return result;
        }

        /// <summary>
        /// This method will give the comparison between the versions
        /// </summary>
        /// <param name="versionComaparisionData">json data of versions to be compared</param>
        /// <param name="fileType">file type</param>
        /// <returns>comparison contents between two versions of the document</returns>
        public JsonResult CompareVersion(string versionComaparisionData, FileType fileType, string componentName)
        {
            DebugLogger.LogStart(this.GetType().Name, "CompareVersion");
            string errorMessage = string.Empty;
            JsonResult result = null;
            VersionManagementResult versionManagementResult;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            IVersionable versionable = UIUtility.GetModuleVersionController(componentName, ControllerContext);
            MvcApplication.AppInsights.TrackEvent("Compare Versions " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName } });
            if (versionable != null)
            {
                // The Before hook can cancel the comparison and supply a result through Tag.
                operationResult = versionable.BeforeVersionComparision();
            }
            if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
            {
                versionManagementResult = (VersionManagementResult)operationResult.Tag;
            }
            else
            {
                // CompareVersions sends the team and project context headers, which the other
                // calls do not.
                versionManagementResult = this.CompareVersions(versionComaparisionData, fileType);

            }

            if (versionManagementResult != null)
            {
                if (versionable != null)
                {
                    // The After hook receives the comparison content, and on CancelledByUser its
                    // Tag becomes the response.
                    operationResult = versionable.AfterVersionComparision(versionManagementResult.VersionContent);    
                }
                if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
                {
                    // Tag must be a JsonResult, or the cast throws.
                    result = (JsonResult)operationResult.Tag;
                }
                else
                {
                    result = Json((new { result = false, errorMessage = errorMessage }), JsonRequestBehavior.AllowGet);
                }
            }
            else if (mLastExceptionOccured != null)
            {
                // Only this action returns the service's status as a WAStatusCode, next to the
                // message, so the client can tell kinds of comparison failure apart.
                WAStatusCode stasuscode = (WAStatusCode)(mLastExceptionOccured).Status;
                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                result = Json(new { result = false, statuscode = stasuscode, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(this.GetType().Name, "CompareVersion");
            return result;
        }
        /// <summary>
        /// this method retrieves the version collection for the given file.
        /// </summary>
        /// <param name="dataSourceRequest">kendo datasource request object</param>
        /// <param name="filePath">file that needs to retrieved</param>
        /// <param name="fileType">file type</param>
        /// <param name="addCurrentVersion">true to add the current version. false, otherwise </param>
        /// <returns>collection of versions</returns>
        public ActionResult GetVersion([Kendo.Mvc.UI.DataSourceRequest]Kendo.Mvc.UI.DataSourceRequest dataSourceRequest, string filePath, FileType fileType, bool addCurrentVersion, string componentName)
        {
            // This is a Kendo grid variant of GetVersionCollection that applies the grid's paging,
            // sorting and filtering to the collection.
            DebugLogger.LogStart(this.GetType().Name, "GetVersionCollection");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Continue);
            string errorMessage = string.Empty;
            JsonResult result = null;
            IVersionable versionable = UIUtility.GetModuleVersionController(componentName, ControllerContext);
            MvcApplication.AppInsights.TrackEvent("Get Versions " + fileType.ToString(), new Dictionary<string, string> { { "Module", componentName } });
            if (versionable != null)
            {
                operationResult = versionable.BeforeGetVersionCollection();
            }
            // When filePath is empty and no hook cancels, this empty collection is kept, no
            // service call is made, and the Count check below fails.
            FileVersionCollection versionCollection = new FileVersionCollection();
            if (operationResult.OperationStatus == OperationStatusTypes.CancelledByUser)
            {
                versionCollection = (FileVersionCollection)operationResult.Tag;
            }
            else if(!string.IsNullOrEmpty(filePath))
            {
                // The same helper as GetVersionCollection is used, including the optional "Current
                // Version" placeholder at index 0.
                versionCollection = this.GetVersions(filePath, fileType, addCurrentVersion);
            }

            // An empty collection is treated like a missing one, so an empty list with no stored
            // error produces no JSON response.
            if (versionCollection != null && versionCollection.Count>0)
            {
                if (versionable != null)
                {
                    operationResult = versionable.AfterGetVersionCollection();
                }
                // ToDataSourceResult applies the request's paging, sorting, filtering and
                // grouping, and returns the page with the total count.
                DataSourceResult versions = versionCollection.ToDataSourceResult(dataSourceRequest);
                // JsonRequestBehavior.AllowGet is not passed here, so MVC serves this grid data
                // only on requests other than GET.
                result = Json(versions);
                result.MaxJsonLength = int.MaxValue;
            }
            else if (mLastExceptionOccured != null)
            {
                // A failure returns the same shape as the other actions: a false result flag with
                // the reported error message.
                errorMessage = ExceptionHelper.ReportException(mLastExceptionOccured);
                result = Json(new { result = false, errorMessage = errorMessage }, JsonRequestBehavior.AllowGet);
            }

            DebugLogger.LogEnd(this.GetType().Name, "GetVersionCollection");
            return result;
        }
        #endregion
    }

}
