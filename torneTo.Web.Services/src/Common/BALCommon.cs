namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Configuration;
    using System.Net.Configuration;
    using System.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using torneTo.Web.Persistence.Implementation.TFS;
    using torneTo.Web.Services.OAuth;

    /// <summary>
    /// What the services share: settings, request logging, the session's credentials and the servers made from them.
    /// </summary>
    public static class BALCommon
    {
        /// <summary>The application folder of the project settings ("applicationfolder").</summary>
        public const string CONST_WEBACCESS_FOLDER = "torneTo";

        /// <summary>The log4net configuration file (virtual path): the LogConfigurationFile setting, else ~/log4net.config.</summary>
        public static string LogConfigurationFile
        {
            get { return ConfigurationManager.AppSettings["LogConfigurationFile"] ?? "~/log4net.config"; }
        }

        public static string WorkspaceFolder
        {
            get { return CommonUtility.WorkspaceFolder; }
        }

        /// <summary>The SMTP settings of system.net/mailSettings.</summary>
        public static SmtpSection SMTPServerSettings
        {
            get { return (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp"); }
        }

        /// <summary>Logs the method and address of the current request.</summary>
        public static void LogRequestInfo()
        {
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                DebugLogger.LogDebug(string.Format("Request: {0} {1}", context.Request.HttpMethod, context.Request.Url));
            }
        }

        /// <summary>The source-control root folder of a project: the UI sends the project name, the root is $/name.</summary>
        public static string GetRootFolder(string projectName)
        {
            return string.IsNullOrEmpty(projectName) || projectName.StartsWith("$/") ? projectName : "$/" + projectName;
        }

        /// <summary>The credential items of a session user; the OAuth token only when the user signed in with one.</summary>
        public static Dictionary<string, object> GetCredentials(User user)
        {
            Dictionary<string, object> credentials = new Dictionary<string, object>
            {
                { TFSConstants.PARAM_CREDENTIAL_USERNAME, user.Login },
                { TFSConstants.PARAM_CREDENTIAL_PASSWORD, user.Password },
                { TFSConstants.PARAM_CREDENTIAL_DOMAIN, user.Domain ?? string.Empty }
            };
            if (!string.IsNullOrEmpty(user.OAuthAccessToken))
            {
                credentials.Add(TFSConstants.PARAM_CREDENTIAL_OAUTH_ACCESS_TOKEN, user.OAuthAccessToken);
            }
            return credentials;
        }

        /// <summary>Creates the server (collection level) for the user and validates the credentials; Tag holds the IServer.</summary>
        public static OperationResult CreateServer(string serverUrl, User user, bool useWithOutCredentialsForTeams)
        {
            IDictionary<string, object> settings = new Dictionary<string, object> { { "SetServerUri", serverUrl } };
            return ServerFactory.CreateServer(ServerTypes.TeamFoundationServer, settings, GetCredentials(user), useWithOutCredentialsForTeams);
        }

        /// <summary>Creates the persistence server of a project connection; Tag holds the IPersistenceServer.</summary>
        public static OperationResult CreatePersistanceServer(IDictionary<string, object> projectSettings, Dictionary<string, object> credentials, string accessTokenKey, bool useCredentialsForChangeServer = false)
        {
            return PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, projectSettings, credentials, WorkspaceFolder, accessTokenKey, Global.EnableLoadBalancer, useCredentialsForChangeServer);
        }

        private static WorkItemMappingReader mWorkItemMappingReader;

        /// <summary>The work item types each file type is stored as (~/App_Data/WorkItemMapping.xml; empty when the file is missing).</summary>
        internal static WorkItemMappingReader WorkItemMappingReader
        {
            get { return mWorkItemMappingReader ?? (mWorkItemMappingReader = new WorkItemMappingReader(HttpContext.Current == null ? "WorkItemMapping.xml" : HttpContext.Current.Server.MapPath("~/App_Data/WorkItemMapping.xml"))); }
        }

        /// <summary>The work item type of diagrams.</summary>
        public static string WorkItemType
        {
            get { return CommonUtility.GetWorkItemTypeByFileType(FileType.Scenario.ToString()); }
        }

        /// <summary>The prefix of a diagram work item's name.</summary>
        public static string GetDiagramPrefix()
        {
            return "[Model]";
        }

        /// <summary>The work item type a file type is stored as: the first mapped type the project has, else defaultType.</summary>
        public static string GetWorkItemForType(string fileType, IPersistenceServer persistenceServer, string tokenKey = null, string defaultType = "")
        {
            IList<string> mapped = WorkItemMappingReader.Mapping.Get(fileType) ?? new List<string>();
            ICollection<string> projectTypes = persistenceServer == null ? new List<string>() : persistenceServer.GetWorkitemTypes(tokenKey);
            return mapped.FirstOrDefault(type => projectTypes.Any(projectType => string.Equals(projectType, type, StringComparison.OrdinalIgnoreCase))) ?? defaultType;
        }

        /// <summary>The names of the work item fields of the caller's project.</summary>
        public static IList<string> AllWorkItemProperties()
        {
            IPersistenceServer server = GetPersistenceServer();
            return server == null ? new List<string>() : server.GetWorkitemFields(HttpContext.Current.Request.Headers["tokenkey"]).Select(field => field.Name).ToList();
        }

        /// <summary>The file of that name in the source control's root folder, or null.</summary>
        public static ISourceControlFile IsFileExists(ISourceControl sourceControl, string fileName)
        {
            return sourceControl.ActiveRootDirectory.Find(fileName).OfType<ISourceControlFile>().FirstOrDefault();
        }

        /// <summary>The project settings of the caller's connection, from the request headers as Connect arranges them.</summary>
        public static IDictionary<string, object> GetProjectSettings()
        {
            HttpRequest request = HttpContext.Current.Request;
            return new Dictionary<string, object>
            {
                { "SetServerUri", HttpUtility.UrlDecode(request.Headers["SetServerUri"]) },
                { "SetServerUriId", HttpUtility.UrlDecode(request.Headers["SetServerUriId"] ?? string.Empty) },
                { "SetProjectUri", request.Headers["SetProjectUri"] },
                { "ScRootFolder", HttpUtility.UrlDecode(GetRootFolder(request.Headers["ScRootFolder"])) },
                { "SetProjectName", HttpUtility.UrlDecode(request.Headers["ScRootFolder"]) },
                { "applicationfolder", CONST_WEBACCESS_FOLDER },
                { "connectedteamfolder", HttpUtility.UrlDecode(request.Headers["connectedteamfolder"]) },
                { "connectedteamguid", request.Headers["connectedteamguid"] },
                { "collectionName", HttpUtility.UrlDecode(request.Headers["SetCollectionName"]) },
                { "collectionId", HttpUtility.UrlDecode(request.Headers["collectionId"] ?? string.Empty) }
            };
        }

        /// <summary>
        /// The persistence server of the caller's session (token: tokenKey, else providerIdentifier, else the tokenkey header);
        /// with a secondary project guid (workspaceType, else the secondaryProjectGuid header) that project's connection.
        /// </summary>
        public static IPersistenceServer GetPersistenceServer(string workspaceType = null, string providerIdentifier = null, string tokenKey = null)
        {
            HttpContext context = HttpContext.Current;
            string token = tokenKey ?? providerIdentifier ?? (context == null ? null : context.Request.Headers["tokenkey"]);
            string secondaryProjectGuid = workspaceType ?? (context == null ? null : context.Request.Headers["secondaryProjectGuid"]);
            OAuthConsumerTokenManager tokenManager = Global.TokenManager;
            if (tokenManager == null || string.IsNullOrEmpty(token))
            {
                return null;
            }
            if (string.IsNullOrEmpty(secondaryProjectGuid))
            {
                return tokenManager.GetPersistanceServer(token);
            }
            WorkSpaceSession session = tokenManager.GetSession(token);
            IPersistenceServer server = null;
            if (session != null && session.SecondaryConnectionInfo != null)
            {
                session.SecondaryConnectionInfo.TryGetValue(secondaryProjectGuid, out server);
            }
            return server;
        }

        /// <summary>
        /// The persistence server of the caller's session (the tokenKey given, else the tokenkey header); a missing
        /// tokenkey, or one that names no connected session, is answered with the status ServerService answers it with.
        /// </summary>
        public static IPersistenceServer GetSessionPersistenceServer(string tokenKey = null)
        {
            string token = tokenKey ?? (HttpContext.Current == null ? null : HttpContext.Current.Request.Headers["tokenkey"]);
            if (string.IsNullOrEmpty(token))
            {
                throw new CustomWebServiceException(WAStatusCode.BadRequest_MissingRequiredParameters, string.Format("Required Parameter(s) {0} is/are NULL", "tokenkey"));
            }
            IPersistenceServer server = GetPersistenceServer(null, null, token);
            if (server == null)
            {
                throw new CustomWebServiceException(WAStatusCode.Fail_Unauthroized, string.Format("Access TokenKey:{0} is  not authroized", token));
            }
            return server;
        }
    }
}
