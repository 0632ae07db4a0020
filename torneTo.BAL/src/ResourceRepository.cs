/*
 * Wraps one persistence server: the constructor picks a source-control store for a file type, and
 * the methods serve two groups of callers. The public DMS methods ping the document management
 * service and read the collection name, id and server URI from the server settings. They match the
 * URI's last segment to the collection name, then send a bearer token, headers and a query built
 * by GetDMSQueryParameter. Their failures are logged and come back as an empty folder collection
 * or an error response instead of being thrown. GetScItemCollection lists the items of a type from
 * the chosen store, and UpdateScItem updates one item by path. Work item ids come from relative
 * server paths, through the SmartDocs or variant management repositories or from a numeric file
 * name prefix, and the folder and delete job helpers both feed into that one conversion.
 */
using HtmlAgilityPack;
using torneTo.BAL.Models;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        const string CONST_CUSTOM_CONTROLS_FILE_NAME = "\\CustomControls.xml";

        /// <summary>
        /// Store that GetScItemCollection and UpdateScItem go through. The constructor picks it
        /// from the persistence server by file type. It stays null with the parameterless
        /// constructor, with a null or empty type, and with any type the switch does not map.
        /// </summary>
        private ISourceControl mSourceControl;
        /// <summary>
        /// Supplies the server settings (collection name and id, server, project and team values),
        /// the logged-in user and the connected project id used by the DMS calls and the item
        /// lookups.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
        /// <summary>
        /// Set only when the constructor receives a non-null secondary server; otherwise it stays
        /// null.
        /// </summary>
        private IPersistenceServer mSecondaryPersistenceServer;
        /// <summary>
        /// Stored as passed to the constructor, null included.
        /// </summary>
        private IList<string> mTypeMapping;
        const string CONST_BASELINE_REL_INFO_LOGGING = "BaselineRelInfoLogging:";
        const string CONST_PNG_EXTENSION = ".Png";
        const string DOC_GENERATOR_GEMBOX_API_LICENSE_KEY = "YOUR-GEMBOX-LICENSE-KEY";
        const string CONST_WORD_DOCUMENT = ".docx";
        const string CONST_SMARTDOC_TEMPLATE_BASIC = "torneTo.Web.SmartDocs.Permissions.LeftPanel.NewFile.Basic";
        const string CONST_SMARTDOC_TEMPLATE_META = "torneTo.Web.SmartDocs.Permissions.LeftPanel.NewFile.Meta";
        /// <summary>
        /// Holds the first file type of the constructor's list, or the enum's zero value when no
        /// type string was given.
        /// </summary>
        private FileType mFileType;

        public event GetWorkItemType OnGetWorkItemType;
        
        /// <summary>
        /// Leaves every field null and mFileType at zero. The DMS methods catch and log the
        /// resulting failure, while GetScItemCollection and UpdateScItem let a
        /// NullReferenceException escape on such an instance.
        /// </summary>
        public ResourceRepository()
        {
        }

        /// <summary>
        /// Parses the file type string, stores it, and binds mSourceControl to the matching store
        /// on persistenceServer. The cast through "as" leaves the field null if that store does not
        /// implement ISourceControl. A null persistenceServer fails here only when a file type is
        /// given and mapped.
        /// </summary>
        public ResourceRepository(IPersistenceServer persistenceServer, string fileType = null, IList<string> typeMapping = null, IPersistenceServer secondaryPersistenceServer = null)
        {
            mPersistenceServer = persistenceServer;

            if (secondaryPersistenceServer != null)
            {
                mSecondaryPersistenceServer = secondaryPersistenceServer;
            }

            // A null or empty file type skips both the parsing and the switch, so mFileType stays
            // zero and mSourceControl stays null.
            if (!string.IsNullOrEmpty(fileType))
            {
                FileType enumFileType = 0;

                // For a comma list only the first entry counts: "Diagram,Text" gives Diagram and
                // binds the model store, and Text is ignored.
                if (fileType.Contains(','))
                {
                    string[] arrTypes = fileType.Split(',');
                    if (arrTypes.Length > 0)
                    {
                        // Enum.Parse is case-sensitive here and throws ArgumentException for an
                        // unknown name, which leaves the constructor so the instance is never
                        // built.
                        enumFileType = (FileType)Enum.Parse(typeof(FileType), arrTypes[0]);
                    }
                }
                else
                {
                    // Enum.Parse also accepts a numeric string; a number that matches no case in
                    // the switch leaves mSourceControl null.
                    enumFileType = (FileType)Enum.Parse(typeof(FileType), fileType);
                }

                // Stored before the switch, so it is set even when no store matches the type.
                mFileType = enumFileType;

                // A file type not listed below leaves mSourceControl null. Document, Text
                // and the simulation's files share the general Persistence store ("Requirements Definition").
                switch (enumFileType)
                {                    
                    case FileType.Diagram:
                        mSourceControl = persistenceServer.ModelPersistance as ISourceControl;
                        break;
                    case FileType.Document:
                    case FileType.Text:
                    case FileType.Simulation:
                    case FileType.Scenario:
                        mSourceControl = persistenceServer.Persistence as ISourceControl;
                        break;
                    case FileType.Usecase:
                        mSourceControl = persistenceServer.UsecasePersistence as ISourceControl;
                        break;
                    case FileType.Baselining:
                        mSourceControl = persistenceServer.BaselinePersistance as ISourceControl;
                        break;
                    case FileType.Traceability:
                        mSourceControl = persistenceServer.TraceabilityPersistance as ISourceControl;
                        break;
                    case FileType.QWizard:
                        mSourceControl = persistenceServer.QWizardPersistance as ISourceControl;
                        break;
                    case FileType.Reporting:
                        mSourceControl = persistenceServer.ReportingPersistance as ISourceControl;
                        break;
                    case FileType.SmartNote:
                        mSourceControl = persistenceServer.SmartNotePersistance as ISourceControl;
                        break;
                    case FileType.SmartDocs:
                        mSourceControl = persistenceServer.SmartDocsPersistance as ISourceControl;
                        break;
                    case FileType.AliceBot:
                        mSourceControl = persistenceServer.AliceBotPersistence as ISourceControl;
                        break;
                    case FileType.VersionManagement:
                        mSourceControl = persistenceServer.VersionManagementPersistence as ISourceControl;
                        break;
                    case FileType.VariantManagement:
                        mSourceControl = persistenceServer.RevVersionPackagePersistance as ISourceControl;
                        break;
                }
            }

            mTypeMapping = typeMapping;
        }

        /// <summary>
        /// Checks that the DMS service is up and running by sending a GET request
        /// </summary>
        /// <param name="OAuthAccessToken">The OAuthAccessToken to use.</param>
        /// <returns></returns>
        private async Task<bool> DMSServiceIsRunning(string OAuthAccessToken)
        {
            DebugLogger.LogStart(nameof(ResourceRepository), nameof(DMSServiceIsRunning));
            bool isRunning = false;
            string apiMethod = "ping";
            // The ping URL is the configured DMS service path plus "/DocumentManagement/ping". The
            // same base with another method name is used for getAll and uploadFiles.
            string serverPath = BalCommonUtility.GetDMSServicePath() + "/DocumentManagement/" + apiMethod;

            // Each call creates and disposes its own HttpClient. The bearer header goes on that
            // client's default headers, so it applies only to this one request.
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + OAuthAccessToken);

                // A connection failure throws out of GetAsync and is not caught here. It reaches
                // the try block of the calling DMS method, which logs it and returns its failure
                // result.
                HttpResponseMessage response = await httpClient.GetAsync(serverPath);
                // Any status outside 200 to 299, such as 401 for a rejected token, counts as not
                // running.
                if (response.IsSuccessStatusCode)
                {
                    isRunning = true;
                }
                else
                {
                    isRunning = false;
                }
            }

            DebugLogger.LogEnd(nameof(ResourceRepository), nameof(DMSServiceIsRunning));
            return isRunning;
        }

        /// <summary>
        /// Packs the logged-in user into the JSON string that UploadDMSFile sends as its user
        /// header.
        /// </summary>
        private string GetTfsUserInfo()
        {
            string userInfoJson = "";
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                TfsUserInfo userInfo = mPersistenceServer.TfsLoggedInUserInfo;
                // uniqueName is filled from DisplayName, so it carries the same value as
                // displayName.
                userInfoJson = JsonConvert.SerializeObject(new
                {
                    displayName = userInfo.DisplayName,
                    id = userInfo.Id,
                    email = userInfo.EmailAddress,
                    uniqueName = userInfo.DisplayName
                });
            }
            catch (Exception ex)
            {
                // Any failure, such as missing user info, is logged and yields an empty string.
                // UploadDMSFile then leaves out its serverUrl, user and collectionId headers.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return userInfoJson;
        }

        /// <summary>
        /// Returns "Git" for Git projects and "Tfvc" otherwise; GetDMSQueryParameter sends the
        /// value as the sc query parameter.
        /// </summary>
        private string getSourceControlType()
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            string sourceControlType = "Git";
            try
            {
                if (mPersistenceServer.ServerElements.IsGitProject)
                {
                    DebugLogger.LogDebug("The source control type is Git");
                }
                else
                {
                    DebugLogger.LogDebug("The source control type is VSTS");
                    sourceControlType = "Tfvc";
                }
            }
            catch (Exception ex)
            {
                // If reading the project kind throws, the default "Git" is returned.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return sourceControlType;
        }

        // Function to set the collection name as the last part of the URL
        private string SetCollectionNameInServerUrl(string serverUrl, string collectionName)
        {
            // Find the last part of the URL
            int lastIndex = serverUrl.LastIndexOf('/');
            // Only the letter case of the last segment can change: "a/b/Org" with collection "org"
            // returns "a/b/org". A URL ending in '/' has an empty last segment, so it fails the
            // comparison below unless the collection name is empty as well.
            if (lastIndex == -1)
            {
                // Both exceptions thrown here are caught by the DMS callers, which log them and
                // return their failure result without sending anything.
                throw new ArgumentException("Invalid server URL format.");
            }
            // Ensure the last part of the URL is correct
            if (!string.Equals(serverUrl.Substring(lastIndex + 1), collectionName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The organization name does not match the collection name.");
            }
            // Set the new collection name
            return serverUrl.Substring(0, lastIndex + 1) + collectionName;
        }

        /// <summary>
        /// Makes a request to the DMS API to get all DMS folders
        /// </summary>
        /// <returns>DMS folderCollection.</returns>
        public async Task<DMSFoldersCollection> GetDMSFolder(string OAuthAccessToken)
        {
            DebugLogger.LogStart(nameof(ResourceRepository), nameof(GetDMSFolder));
            // Stays this empty collection unless a successful response is read. Callers therefore
            // get an empty result when the service is down, a setting is missing or the request
            // fails.
            DMSFoldersCollection foldersCollection = new DMSFoldersCollection();
            try
            {
                // The ping runs first; if it fails, no settings are read and nothing else is sent.
                if (await DMSServiceIsRunning(OAuthAccessToken))
                {
                    string apiMethod = "getAll";
                    string DMSServicePath = BalCommonUtility.GetDMSServicePath();
                    // A null value for any of these three keys makes ToString throw, and the
                    // exception lands in the catch at the end of this method.
                    string extractedCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    string extractedCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                    string extractedUrl = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

                    // Set the collection name directly before sending the URL
                    extractedUrl = SetCollectionNameInServerUrl(extractedUrl, extractedCollectionName);
                    DebugLogger.LogInfo("serverUrl  is : " + extractedUrl);
                    // An empty server path yields the five-key query (userid, projectId, orgId,
                    // sc, teamId) without serverpath or isOverwrite. A null result means the
                    // parameters could not be read.
                    NameValueCollection queryParameters = GetDMSQueryParameter("");
                    if (queryParameters != null)
                    {
                        // Each key and value is escaped with Uri.EscapeDataString and joined with
                        // '&', so a team value "A B" is sent as "teamId=A%20B". A null value makes
                        // EscapeDataString throw, and the catch below logs it.
                        string queryString = string.Join("&", queryParameters.AllKeys.Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(queryParameters[key])));

                        if (DMSServicePath != null)
                        {
                            string optionalUserParameter = "optional_user_parameter";
                            string serverPath = DMSServicePath + "/DocumentManagement/" + apiMethod;
                            serverPath = serverPath + "?" + queryString;
                            if (extractedUrl != null)
                            {
                                using (HttpClient httpClient = new HttpClient())
                                {
                                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + OAuthAccessToken);
                                    if (!string.IsNullOrEmpty(optionalUserParameter))
                                    {
                                        // The target server URL and the collection id travel as
                                        // request headers, not in the query string.
                                        httpClient.DefaultRequestHeaders.Add("serverUrl", extractedUrl);
                                        httpClient.DefaultRequestHeaders.Add("collectionId", extractedCollectionId);
                                    }

                                    // Log output
                                    DebugLogger.LogInfo("####url : " + serverPath);
                                    // The request is a GET to getAll with the escaped query
                                    // appended after '?'.
                                    HttpResponseMessage response = await httpClient.GetAsync(serverPath);

                                    if (response.IsSuccessStatusCode)
                                    {
                                        // This read only feeds the log. A failure in it is logged
                                        // and does not stop the typed read below.
                                        try
                                        {
                                            // Log the raw JSON response
                                            string jsonResponse = await response.Content.ReadAsStringAsync();
                                            string formattedJson = Newtonsoft.Json.JsonConvert.SerializeObject(jsonResponse, Newtonsoft.Json.Formatting.Indented);
                                            DebugLogger.LogInfo("Serialized DMSFoldersCollection: " + formattedJson);
                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError(ex);
                                        }

                                        // ReadAsStringAsync above buffers the body, so ReadAsAsync
                                        // can still parse it into a DMSFoldersCollection here.
                                        foldersCollection = await response.Content.ReadAsAsync<DMSFoldersCollection>();

                                        // Convert the hierarchical folder structure to a flat structure
                                        foldersCollection = DMSFolderHelper.FlattenDMSFolderTree(foldersCollection);
                                    }
                                    else
                                    {
                                        // A non-success status keeps the empty collection.
                                        DebugLogger.LogInfo("response.IsSuccessStatusCode is false.");
                                    }
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("extractedUrl is null.");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("DMS Service path is null.");
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("queryParameters is null.");

                    }
                }
                else
                {
                    DebugLogger.LogInfo("DMS Service is not running.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the settings lookups, the URL check in
                // SetCollectionNameInServerUrl, the network or the parsing all end here and are
                // only logged.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(ResourceRepository), nameof(GetDMSFolder));
            return foldersCollection;
        }

        /// <summary>
        /// Makes a request to the DMS API to upload a file
        /// </summary>
        /// <param name="filePath">The file to upload.</param>
        /// <param name="repoFolderPath">Folder in the repository where the file will be moved to.</param>
        /// <param name="isOverwrite">Parameter to tell if the file in the repo folder will be overwritten.</param>
        /// <returns>DocumentManagementResponse.</returns>
        public async Task<DocumentManagementResponse> UploadDMSFile(string OAuthAccessToken, string filePath, string repoFolderPath, string ReportName, bool isOverwrite = false)
        {
            FoldersCollection foldersCollection = new FoldersCollection();
            DocumentManagementResponse DocResponse = new DocumentManagementResponse { isError = true };
            try
            {
                MultipartFormDataContent form = new MultipartFormDataContent();
                // Read file as byte[] and create ByteArrayContent to reupload the file in the retry mechanisim for DMS API.
                byte[] fileBytes = File.ReadAllBytes(filePath);
                ByteArrayContent ByteArrayfileContent = new ByteArrayContent(fileBytes);
                // A file that cannot be read, or any other exception, is logged. The caller then
                // receives a DocumentManagementResponse with only isError set.
                DocResponse = await UploadDMSFile(OAuthAccessToken, ByteArrayfileContent, repoFolderPath, ReportName, isOverwrite);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // After delegation this is whatever the content overload returned, including an error
            // that the server reported.
            return DocResponse;
        }

        /// <summary>
        /// Makes a request to the DMS API to upload a file
        /// </summary>
        /// <param name="fileContent">The file to upload.</param>
        /// <param name="repoFolderPath">Folder in the repository where the file will be moved to.</param>
        /// <param name="isOverwrite">Parameter to tell if the file in the repo folder will be overwritten.</param>
        /// <returns>DocumentManagementResponse.</returns>
        public async Task<DocumentManagementResponse> UploadDMSFile(string OAuthAccessToken, ByteArrayContent fileContent, string repoFolderPath, string ReportName, bool isOverwrite = false)
        {
            FoldersCollection foldersCollection = new FoldersCollection();
            // Only the server's answer clears isError: every path that sends nothing is a failure.
            DocumentManagementResponse DocResponse = new DocumentManagementResponse { isError = true };
            try
            {
                // When the ping fails, the response keeps isError set, with no message or code.
                if (await DMSServiceIsRunning(OAuthAccessToken))
                {
                    // An empty user string decides below whether any identity headers are sent.
                    string user = GetTfsUserInfo();
                    string sourceControlType = getSourceControlType();
                    string DMSServicePath = BalCommonUtility.GetDMSServicePath();
                    string extractedCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    string extractedCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                    string extractedUrl = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();

                    // Set the collection name directly before sending the URL
                    extractedUrl = SetCollectionNameInServerUrl(extractedUrl, extractedCollectionName);
                    DebugLogger.LogInfo("serverUrl  is : " + extractedUrl);

                    // new Uri throws UriFormatException for a relative or malformed server URL.
                    // The catch below logs it and the failure response is returned.
                    var uri = new Uri(extractedUrl);

                    if (DMSServicePath != null)
                    {
                        // Uri.Port supplies the scheme's default port when none is written, so an
                        // https URL without a port gives scheme, host and 443.
                        string host = string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
                        string apiMethod = "uploadFiles";
                        if (host != null)
                        {
                            string serverPath = DMSServicePath + "/DocumentManagement/" + apiMethod;

                            // A null repository folder stops here with the failure response. An
                            // empty one passes and gets the five-key query from
                            // GetDMSQueryParameter, without serverpath and isOverwrite.
                            if (repoFolderPath != null)
                            {
                                // A non-empty folder gives seven keys, and isOverwrite is sent as
                                // bool.ToString(), either "True" or "False".
                                NameValueCollection queryParameters = GetDMSQueryParameter(repoFolderPath, isOverwrite);

                                if (queryParameters != null)
                                {
                                    string queryString = string.Join("&", queryParameters.AllKeys.Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(queryParameters[key])));
                                    serverPath = serverPath + "?" + queryString;

                                    using (HttpClient httpClient = new HttpClient())
                                    {
                                        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + OAuthAccessToken);
                                        // Check if optional parameter is provided
                                        if (!string.IsNullOrEmpty(user))
                                        {
                                            // These three headers are sent only with a non-empty
                                            // user JSON; without it the request carries just the
                                            // bearer token.
                                            httpClient.DefaultRequestHeaders.Add("serverUrl", extractedUrl);
                                            httpClient.DefaultRequestHeaders.Add("user", user);
                                            httpClient.DefaultRequestHeaders.Add("collectionId", extractedCollectionId);
                                        }

                                        // Make POST request with multipart/form-data content
                                        MultipartFormDataContent form = new MultipartFormDataContent();
                                        // The part is named with an empty string and carries
                                        // ReportName as its file name, which is the name the DMS
                                        // receives. The header is set on the caller's own content
                                        // object.
                                        fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                                        {
                                            Name = "",
                                            FileName = ReportName
                                        };
                                        form.Add(fileContent);

                                        // Upload the file using HTTP POST
                                        HttpResponseMessage response = await httpClient.PostAsync(serverPath, form);

                                        if (response.IsSuccessStatusCode)
                                        {
                                            // The server's JSON replaces the local response
                                            // object. When it reports no error, message and code
                                            // are overwritten with "File saved successfully." and
                                            // "0000". When it reports an error, the server's own
                                            // message and code are kept.
                                            DocResponse = JsonConvert.DeserializeObject<DocumentManagementResponse>(await response.Content.ReadAsStringAsync());
                                            if(!DocResponse.isError)
                                            {
                                                DocResponse.message = "File saved successfully.";
                                                DocResponse.code = "0000";
                                            }
                                            DebugLogger.LogInfo("response.IsSuccessStatusCode is true");

                                        }
                                        else
                                        {
                                            // A non-success status gives code "0001" with isError
                                            // set, and the HTTP status itself is not passed back
                                            // to the caller.
                                            DocResponse.message = "File save failed!.";
                                            DocResponse.isError = true;
                                            DocResponse.code = "0001";
                                            DebugLogger.LogInfo("response.IsSuccessStatusCode is false");
                                        }
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogInfo("queryParameters is false");
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("report folder path is null");
                            }
                        }
                        else
                        {
                            DebugLogger.LogInfo("extracted Url is null");
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("DMS service path is null");
                    }
                }
                else
                {
                    DebugLogger.LogInfo("DMS service is not running");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the settings, the URL check, Uri parsing and the network are
                // logged, and the caller gets the error response built so far.
                DebugLogger.LogError(ex);
            }

            return DocResponse;
        }

        /// <summary>
        /// Builds the DMS query from the connected project, the collection name, the team id, the
        /// logged-in user and the source control type. The serverpath argument chooses the shape:
        /// empty gives five keys, while non-empty adds serverpath and isOverwrite.
        /// </summary>
        private NameValueCollection GetDMSQueryParameter(string serverpath, bool isOverwrite = false)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            // Query parameters
            NameValueCollection queryParameters = null;
            try
            {
                // The project id loses its braces here, so "{1a2b}" becomes "1a2b" before it is
                // sent as projectId.
                string tfsprojectGuid = mPersistenceServer.ConnectedProjectId(null);
                if (!string.IsNullOrEmpty(tfsprojectGuid))
                {
                    tfsprojectGuid = tfsprojectGuid.Replace("{", "").Replace("}", "");
                }

                string extractedCollectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string extractedCollectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                // The team value comes from the connectedteamguid setting; a null value makes
                // ToString throw and the method return null.
                string connectedTeamGuid = mPersistenceServer.ServerSettings.Settings["connectedteamguid"].ToString();
                // This is the same Id that GetTfsUserInfo puts into the user header JSON.
                string userGuid = mPersistenceServer.TfsLoggedInUserInfo.Id;
                string sourceControlType = getSourceControlType();
                if (tfsprojectGuid.Contains('{') && tfsprojectGuid.Contains('}'))
                {
                    tfsprojectGuid.Replace("{", "").Replace("}", "");
                }

                if (string.IsNullOrEmpty(serverpath))
                {
                    queryParameters = new NameValueCollection
                    {
                        { "userid", userGuid },
                        { "projectId", tfsprojectGuid },
                        { "orgId", extractedCollectionName },
                        { "sc", sourceControlType },
                        { "teamId", connectedTeamGuid }
                    };
                }
                else
                {
                    // serverpath is stored exactly as given; escaping happens later, when the
                    // caller joins the query string.
                    queryParameters = new NameValueCollection
                    {
                        { "userid", userGuid },
                        { "projectId", tfsprojectGuid },
                        { "orgId", extractedCollectionName },
                        { "sc", sourceControlType },
                        { "teamId", connectedTeamGuid },
                        { "serverpath", serverpath },
                        { "isOverwrite", isOverwrite.ToString() }
                    };
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a null project id reaching Contains or a null setting, is
                // logged at debug level and null is returned. Both DMS callers then log that and
                // send nothing.
                DebugLogger.LogDebug(ex);
            }

            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return queryParameters;
        }
    
    /// <summary>
    /// Lists the items of one file type from the chosen store and passes them to that type's
    /// save-as-template component, if there is one, before returning them. The flags go straight
    /// through to the store's GetScItemCollection.
    /// </summary>
    public ScItemCollection GetScItemCollection(string type, bool withCreatedInfo = false, bool withWorkItem = true, bool folderFileFromServer = false, bool isDeleted = false, bool withModifiedInfo = false)
        {
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetScItemMetaInfoCollection::Start");

            ScItemCollection scItemCollection = new ScItemCollection();

            // Precondition: the instance was built with a file type the constructor maps. A null
            // mSourceControl makes this line throw rather than return.
            if (!mSourceControl.IsSourceControl || string.IsNullOrEmpty(type))
            {
                // An inactive source control and an empty type string both return the empty
                // collection, and the same message is logged in either case.
                Utility.Log(LogLevel.Error, "Persistance Server is Null.");
                Utility.Log(LogLevel.Debug, "ResourceRepository.GetScItemMetaInfoCollection::End");
                return scItemCollection;
            }

            // Without an active root directory there is no folder name for the request model, so
            // an empty collection is returned.
            if (mSourceControl.ActiveRootDirectory == null)
            {
                Utility.Log(LogLevel.Error, "Active Root Directory is null");
                Utility.Log(LogLevel.Debug, "ResourceRepository.GetScItemMetaInfoCollection::End");
                return scItemCollection;
            }

            // Only collectionName is checked for presence and null. A null value for
            // SetProjectName, collectionId, SetServerUri or SetProjectUri makes ToString throw,
            // and nothing in this method catches it.
            string projectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
            string collectionName = mPersistenceServer.ServerSettings.Settings.ContainsKey("collectionName") && mPersistenceServer.ServerSettings.Settings["collectionName"] != null ? mPersistenceServer.ServerSettings.Settings["collectionName"].ToString() : null;
            string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            // The model tells the store where to look: the server and project URIs, the team
            // folder (empty when that setting is null), the Git repository name derived from
            // project, collection name and id, the type string and the active root folder name.
            ScItemDirectoryUpdationModel scItemDirectoryUpdationModel = new ScItemDirectoryUpdationModel()
            {
                TFSServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString(),
                TFSProjectUri = mPersistenceServer.ServerSettings.Settings["SetProjectUri"].ToString(),
                TeamName = (mPersistenceServer.ServerSettings.Settings["connectedteamfolder"] ?? string.Empty).ToString(),
                GitRepoName = CommonUtility.GetGitProjectBasedRepoName(projectName, collectionName, collectionId),
                FileType = type,
                ScFolderName = mSourceControl.ActiveRootDirectory.Name

            };
            ScItemCollection scItemMetaInfoCollection = mSourceControl.GetScItemCollection(scItemDirectoryUpdationModel, withCreatedInfo, withWorkItem, folderFileFromServer, isDeleted, withModifiedInfo);

            // The type is parsed only after the fetch, so an unknown type name throws
            // ArgumentException here after the store has already been queried.
            FileType templateType = (FileType)Enum.Parse(typeof(FileType), type);
            // The factory may return null for this type; then no template copies are added and the
            // list is returned as fetched.
            ISaveAsTemplateComponent saveAsTemplateComponent = BalFactory.GetSaveAsTemplateComponent(this.mPersistenceServer, templateType);
            if (saveAsTemplateComponent != null)
            {
                saveAsTemplateComponent.AddTemplateFileCopiesInBulkToMongo(scItemMetaInfoCollection);
            }

            DebugLogger.LogInfo("$$$ProjectName : " + projectName);
            DebugLogger.LogInfo("$$$CollectionName : " + collectionName);
            DebugLogger.LogInfo("$$$CollectionId : " + collectionId);
            DebugLogger.LogInfo("$$$TeamName : " + scItemDirectoryUpdationModel.TeamName);
            DebugLogger.LogInfo("$$$GitRepoName : " + scItemDirectoryUpdationModel.GitRepoName);
            DebugLogger.LogInfo("$$$FileType : " + scItemDirectoryUpdationModel.FileType);
            DebugLogger.LogInfo("$$$ScFolderName : " + scItemDirectoryUpdationModel.ScFolderName);
            DebugLogger.LogInfo("$$$ScItemCollection : " + scItemMetaInfoCollection.Count.ToString());
            Utility.Log(LogLevel.Debug, "ResourceRepository.GetScItemMetaInfoCollection::End");
            return scItemMetaInfoCollection;
        }

        /// <summary>
        /// Takes workitem where the rel server path is in the commit.
        /// Only needed responsibility is to get root WI
        /// </summary>
        /// <param name="relServerPath">relServerPath lists.</param>
        /// <param name="fileType">The file type to get the WI fields based on the revision type.</param>
        public List<int> GetWiIdsFromRelServerPath(List<string> relServerPath, FileType fileType)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            List<int> relWiids = new List<int>();
            // SmartDocs paths are mapped by a SmartDocsRepository built over the same persistence
            // server.
            if (fileType == FileType.SmartDocs)
            {
                SmartDocsRepository smartDocsRepository = new SmartDocsRepository(this.mPersistenceServer, FileType.SmartDocs.ToString(), null);
                relWiids = smartDocsRepository.GetWidsFromDocuments(relServerPath);
            }
            else if (fileType == FileType.VariantManagement)
            {
                // Only the first path is read, and an empty list returns no ids.
                if (relServerPath.Count > 0) // There should be single file
                {
                    VariantManagementRepository variantManagementRepository = new VariantManagementRepository(this.mPersistenceServer, null, RevWIFieldsDetailMode.ReadOnly, null);
                    int rootItemId = variantManagementRepository.GetVersionPackageRootItemId(relServerPath[0]); // Always single
                    // A root id of zero or below is treated as not found and adds nothing.
                    if (rootItemId > 0)
                    {
                        relWiids.Add(rootItemId);
                    }
                }
            }
            else
            {
                foreach (string relFilePath in relServerPath)
                {
                    // The underscore test covers only the file name, not its folders. A file
                    // name whose prefix is not numeric is skipped. Ids are not de-duplicated.
                    if (relFilePath.Substring(relFilePath.LastIndexOf('/') + 1).Split('_').Count() > 1)
                    {
                        // Worked case: "Req/Sub_1/123_Login_Spec.txt" gives the file name
                        // "123_Login_Spec.txt", the split at the first underscore gives "123", and
                        // 123 is added. "notes.txt" has no underscore and is skipped. A path
                        // without '/' is read whole, because LastIndexOf returns -1.
                        int i_idx = relFilePath.LastIndexOf('/');
                        string[] arr = relFilePath.Substring(i_idx + 1).Split(new char[] { '_' }, 2);
                        string fileName_wiid = arr[0];
                        int parsedWiid;
                        // A prefix too large for an int fails TryParse, so that file adds no id.
                        if (int.TryParse(fileName_wiid, out parsedWiid))
                        {
                            relWiids.Add(parsedWiid);
                        }
                    }
                }
            }
            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return relWiids;
        }

        /// <summary>
        /// Returns root work item properties for SmartDocs requests through SmartDocsRepository;
        /// every other file type gets an empty collection. The request's FileType string must parse
        /// as a FileType, or Enum.Parse throws.
        /// </summary>
        public DocumentPropertyModelCollection GetRootWIProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel, DocumentPropertyModelCollection udpCollection)
        {
            FileType fileType = (FileType)Enum.Parse(typeof(FileType), documentDefinedPropertiesRequestModel.FileType);
            DocumentPropertyModelCollection scWiItemCollection = new DocumentPropertyModelCollection();

            if (fileType == FileType.SmartDocs)
            {
                SmartDocsRepository smartDocsRepository = new SmartDocsRepository(this.mPersistenceServer, FileType.SmartDocs.ToString(), null);
                scWiItemCollection = smartDocsRepository.GetRootWIProperties(documentDefinedPropertiesRequestModel, udpCollection);
            }
            

            return scWiItemCollection;
        }

        /// <summary>
        /// Get List of Ids of file of a scrool element path
        /// </summary>
        /// <param name="fileServerPath">Scrool element path of an artifact.</param>
        /// <param name="fileType">Type of a file.</param>
        public List<int> GetAllFilesWiUnderFolder(string type, string fileServerPath, FileType fileType)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            // The string type selects which folder tree is listed, and the FileType enum then
            // selects how the listed paths become ids.
            List<string> relServerPath = GetAllRelServerPathFilesUnderFolder(type, fileServerPath);

            List<int> relWiids = GetWiIdsFromRelServerPath(relServerPath, fileType);

            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return relWiids;
        }

        /// <summary>
        /// Turns a delete job into the work item ids it affects: every file under the folder for a
        /// folder job, otherwise the id of the single file.
        /// </summary>
        public List<int> GetWidsFromFolderAndFiles(DeleteJobData deleteJobData)
        {
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            // deleteJobData.Type must parse as a FileType; an unknown name throws
            // ArgumentException before any lookup.
            FileType fileType = (FileType)Enum.Parse(typeof(FileType), deleteJobData.Type);

            List<int> wids = new List<int>();

            if (deleteJobData.IsFolder)
            {
                wids = GetAllFilesWiUnderFolder(deleteJobData.Type, deleteJobData.RelServerPath, fileType);
            }
            else
            {
                // A single file goes through the same path-to-id rule as a folder's files.
                // "Req/42_Login.txt" of type Text yields [42], and a file without a numeric prefix
                // yields an empty list.
                List<string> relServerPath = new List<string>() { deleteJobData.RelServerPath };
                wids = GetWiIdsFromRelServerPath(relServerPath, fileType);
            }

            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return wids;
        }

        /// <summary>
        /// Updates the description and tags of one item, given by its path relative to the store
        /// root, and returns the job result carried in the operation's Tag.
        /// </summary>
        public UpdateJobResult UpdateScItem(string description, string tags, string fileServerPath, bool withWorkItemId, bool isFolder = false)
        {
            OperationResult opResult = new OperationResult();
            DebugLogger.LogStart(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            UpdateJobResult updateJobResult = new UpdateJobResult();

            // The full path is a plain concatenation of the store's ServerPath and the relative
            // path, with no separator added. mSourceControl must be set, or this line throws.
            string fileFullPath = mSourceControl.ServerPath + fileServerPath;
            // UpdateCore receives both the full and the relative path, plus the negation of
            // isFolder.
            opResult = UpdateCore(description, tags, fileFullPath, !isFolder, withWorkItemId, fileServerPath);
            // Any status other than Success returns an empty UpdateJobResult instead of the
            // failure details.
            if (opResult.OperationStatus == OperationStatusTypes.Success) 
            {
                // Tag is cast directly, so on success it must hold an UpdateJobResult or null, or
                // InvalidCastException is thrown.
                updateJobResult = (UpdateJobResult)opResult.Tag;
            }
            DebugLogger.LogEnd(MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            return updateJobResult;
        }
    }
}
