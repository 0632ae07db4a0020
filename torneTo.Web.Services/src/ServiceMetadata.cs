/*
 * Reports the service's identity and health: its assembly name and version, whether the Redis
 * helper reports Redis as running, and a combined diagnostics snapshot. The diagnostics path
 * inspects the persistence server's project connection and the caller's session server only when a
 * "tokenkey" header is present. It then checks MongoDB, Redis and logger status on every call. The
 * class keeps no state of its own and reads static helpers and the current HTTP request.
 */
using System;
using System.Reflection;
using torneTo.Web.Common;
using System.Configuration;
using System.Web;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    public class ServiceMetadata : IServiceMetadata
    {
        #region GetServiceInformation

        /// <summary>
        /// It gives information about Service
        /// </summary>
        /// <returns>ServiceInformation</returns>
        public ServiceInformation GetServiceInformation()
        {
            DebugLogger.LogStart("ServiceMetadata", "GetServiceInformation");

            ServiceInformation serviceInformation = new ServiceInformation();
            try
            {
                // Name and version come from the assembly that contains this class. The four
                // version parts are copied one by one into ServiceVersion.
                System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
                serviceInformation.Name = Assembly.GetExecutingAssembly().GetName().Name;
                serviceInformation.Version = new ServiceVersion { Major = version.Major, Build = version.Build, Minor = version.Minor, Revision = version.Revision };
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                serviceInformation.Version = new ServiceVersion { Major = 0, Build = 0, Minor = 0, Revision = 0 };
            }

            DebugLogger.LogEnd("ServiceMetadata", "GetServiceInformation");
            return serviceInformation;
        }

        #endregion

        #region IsRedisRunning

        /// <summary>
        /// It tells whether redis server is running or not.
        /// </summary>
        /// <returns>boolean</returns>
        public bool IsRedisRunning()
        {
            DebugLogger.LogStart("ServiceMetadata", "IsRedisRunning");

            // Returns the helper's IsRedisRunning value unchanged.
            var response = RedisHelper.IsRedisRunning;

            DebugLogger.LogEnd("ServiceMetadata", "IsRedisRunning");

            return response;
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// It gives diagnostics information.
        /// </summary>
        /// <returns>DiagnosticsInfo object.</returns>
        public DiagnosticsInfo Diagnostics()
        {
            DebugLogger.LogStart("ServiceMetadata", "Diagnostics");

            // Start time in ticks, subtracted at the end to log how long the diagnostics took.
            long ticks = DateTime.Now.Ticks;

            DiagnosticsInfo diagnosticsInfo = new DiagnosticsInfo();

            string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

            // Connection and server checks need a non-empty tokenkey header. Requests without one
            // still get the Mongo, Redis, logger and service-running fields.
            if (!string.IsNullOrEmpty(tokenKey))
            {
                BALCommon.LogRequestInfo();
                var persistance = BALCommon.GetPersistenceServer(null, null, null);
                if (persistance == null)
                    DebugLogger.LogInfo("Persistance Server is Null.");
                else
                {
                    // set repository to Default repository if project is connected to gitserver and persitance store is gitserver.
                    if (persistance.ProjectConnectionInfo != null && persistance.ProjectConnectionInfo.ProjectConnectionStatus == ProjectConnectionStatus.ConnectedToGit )
                    {
                        // For Git-connected projects, the reported repository name is set to the
                        // GIT.DefaultRepoName app setting, or to an empty string when that setting
                        // is absent.
                        persistance.ProjectConnectionInfo.RepositoryName = ConfigurationManager.AppSettings["GIT.DefaultRepoName"] ?? string.Empty;
                    }
                    diagnosticsInfo.ProjectConnectionInfo = persistance.ProjectConnectionInfo;

                }

                // The server that the session signed in to (made as the server operations make it), as its own check finds it.
                var session = Global.TokenManager.GetSession(tokenKey);
                // When the session has no server yet, one is created from the session's URL and
                // user and stored on the session. If creation does not succeed, Server stays null
                // and the accessibility check below reports false.
                if (session != null)
                {
                    if (session.Server == null)
                    {
                        OperationResult serverResult = BALCommon.CreateServer(session.ServerUrl, session.User, false);
                        if (serverResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            session.Server = serverResult.Tag as IServer;
                        }
                    }
                    // The null check short-circuits, so CheckTfsServerAccessible is never called
                    // on a missing server. An unknown session leaves this field unset.
                    diagnosticsInfo.IsTfsServerAccessible = session.Server != null && session.Server.CheckTfsServerAccessible();
                }
            }
            
            bool IsMongoDbServiceRunning = MongoUtility.CheckMongoDbServiceRuning();
            DebugLogger.LogInfo("Mong DataBase Service Runing: " + IsMongoDbServiceRunning);
            diagnosticsInfo.IsMongoDbServiceRunning = IsMongoDbServiceRunning;

            // Set unconditionally, since reaching this line means the service answered the
            // request.
            diagnosticsInfo.IsServiceRunning = true;

            diagnosticsInfo.IsRedisRunning = RedisHelper.IsRedisRunning;

            diagnosticsInfo.LoggerStatus = DebugLogger.LoggerStatus;

            // The elapsed ticks become a DateTime counted from year 1, and only its seconds field
            // (0–59) is logged. For example, 25,000,000 ticks is 2.5 s and logs "2secs".
            ticks = DateTime.Now.Ticks - ticks;
            long secs = ticks;
            DebugLogger.LogInfo("Time take to get DiagnosticsInfo " + new DateTime(secs).Second.ToString() + "secs.");

            DebugLogger.LogEnd("ServiceMetadata", "Diagnostics");

            return diagnosticsInfo;
        }
        #endregion
    }
}
