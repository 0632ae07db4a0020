/*
 * Starts and runs the web service process. It sets thread-pool minimums, serializers, feature
 * flags and logging, and then runs setup for "Service" or "API" mode. Under the Azure role it
 * mounts a shared Z: drive, and it starts interval timers that prune idle per-user caches, release
 * idle license seats and drop idle persistence sessions. The timers run on thread-pool threads and
 * share the static dictionaries below with the request-handling code. Logging must be initialized
 * first: InitLog runs in Application_Start and again at the start of every request, and its flag
 * makes only the first call do any work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Configuration;
using System.Timers;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GemBox.Document;
using torneTo.Web.Common;
using torneTo.Web.Services.OAuth;
using Newtonsoft.Json;
using torneTo.Web.Persistence.Implementation;

using torneTo.Web.Services.Common;
using RedDog.Storage.Files;
using System.Globalization;
using torneTo.Web.Persistence;
using Newtonsoft.Json.Linq;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.WindowsAzure.ServiceRuntime;
using System.Web.Configuration;

namespace torneTo.Web.Services
{
    /// <summary>
    /// The application object. All state that requests and timer callbacks share is held in static
    /// members, so it lives as long as the app domain and not as long as one HttpApplication
    /// instance.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Filled in by ReleaseFloatingSeatOnStartup as the license trace folder plus the
        /// License.ConnectedUserList file name. It stays empty until Service mode runs that step.
        /// </summary>
        public static string LicenseUsersListPath = string.Empty;
        /// <summary>
        /// Keyed by user token key. Item1 is a count of instances, Item2 is a last-access time
        /// compared against DateTime.UtcNow, and Item3 is the list of session strings handed to
        /// LicenseUtility.CheckOutUsers when the seat is released.
        /// </summary>
        public static Dictionary<string, Tuple<int, DateTime, List<string>, string>> LicenseUserInstancesList = new Dictionary<string, Tuple<int, DateTime, List<string>, string>>();
        /// <summary>
        /// Maps an access token key to the DateTime.Now tick count of its last access. The
        /// EmbeddedLastAccessTimer reads it, and an entry of 0 counts as zero elapsed time.
        /// </summary>
        public static IDictionary<string, long> mAccessTokenLastAccessCollection = new Dictionary<string, long>();
        /// <summary>
        /// Per-user baseline caches keyed by token key. The hourly timer drops them once their
        /// LastAccessTimeDuration reaches RemoveCacheTimeOut.
        /// </summary>
        public static Dictionary<string, BaselinesCache> AllBaselines = new Dictionary<string, BaselinesCache>();
        /// <summary>
        /// Per-user work item info caches. The hourly timer prunes them by the same rule as
        /// AllBaselines.
        /// </summary>
        public static Dictionary<string, WorkItemInfosCache> WorkItemsPerUser = new Dictionary<string, WorkItemInfosCache>();
        /// <summary>
        /// Set once in Application_Start from the EnableLoadBalancer app setting. It decides
        /// whether TokenManager lives in Redis or in the static field.
        /// </summary>
        private static bool mEnableLoadBalancer = false;
        private static bool mEnableRedisStorage = false;
        /// <summary>
        /// Backing store for TokenManager, used only when the load balancer is off.
        /// </summary>
        private static OAuthConsumerTokenManager tokenManager;
        /// <summary>
        /// Guards InitLog so that logger setup and settings-file initialization run once per app
        /// domain.
        /// </summary>
        private static bool mLogInitialize;
        /// <summary>
        /// TokenManager property is capable of checking the availability of loadbalancer to 
        /// use RedisCache or tokenManager object.
        /// </summary>
        public static OAuthConsumerTokenManager TokenManager
        {
            // With the load balancer on, every read deserializes a new object from the Redis
            // entry. Changes made to the returned instance stay local unless they are written
            // back. The read returns null when the key is missing or has expired.
            get
            {
                if(EnableLoadBalancer)
                {
                    if(RedisHelper.KeyExist("OAuthConsumerTokenManager"))
                    {
                        // Reads the JSON stored under the fixed key "OAuthConsumerTokenManager"
                        // and deserializes it.
                        return JsonConvert.DeserializeObject<OAuthConsumerTokenManager>(RedisHelper.LoadFromCache("OAuthConsumerTokenManager"));
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return tokenManager;
                }                
            }

            // With the load balancer on, the value is written only if no Redis entry exists yet.
            // Later assignments are ignored until the 24-hour expiry removes the key.
            set
            {
                if(EnableLoadBalancer)
                {
                    if(!RedisHelper.KeyExist("OAuthConsumerTokenManager"))
                    {
                        // The serialized manager is stored with a 24-hour lifetime. After that the
                        // getter returns null until something assigns the property again.
                        RedisHelper.SaveInCache("OAuthConsumerTokenManager", JsonConvert.SerializeObject(value), TimeSpan.FromHours(24));
                    }                    
                }
                else
                {
                    tokenManager = value;
                }
            }
        }

        /// <summary>
        /// May be null. The hourly timer checks for null and takes
        /// TfsDataRetrievalManager.CacheLock before walking or changing it.
        /// </summary>
        public static Dictionary<string, WorkItemRepositoryCache> WorkItemRepositoryDictionary { get; set; }

        /// <summary>
        /// Set only after every timer in InitializeTimers has started. If any of them fails to
        /// start, a later call tries again.
        /// </summary>
        private static bool mTimerStarted;
        private const int CONST_TIMER_INTERVAL = 3600000; // 1 hour
        private const int CONST_TIMER_INTERVAL_LICENSE = 300000; // 5 Mintue.
        /// <summary>
        /// 1,200,000 ms is 20 minutes, the interval at which idle persistence sessions are checked.
        /// </summary>
        private const int CONST_TIMER_INTERVAL_EMBEDDED_LAST_ACCESS = 1200000;

        /// <summary>
        /// Order matters here. Thread-pool sizing and the Mongo serializer come first, the load
        /// balancer and Redis flags must be set before anything reads TokenManager, and logging
        /// must be ready before mode setup and the timers log anything.
        /// </summary>
        protected void Application_Start()
        {
            // As many pool threads at once as the synchronous waits of a few users need (MinWorkerThreads): the pool
            // grows slowly past its minimum, and StackExchange.Redis calls time out meanwhile.
            int minWorkerThreads;
            // If MinWorkerThreads is missing or not an integer, the pool keeps its defaults. The
            // same number is used for both worker and IO completion threads.
            if (int.TryParse(WebConfigurationManager.AppSettings["MinWorkerThreads"], out minWorkerThreads))
                System.Threading.ThreadPool.SetMinThreads(minWorkerThreads, minWorkerThreads);

            // The [BsonId] Guid classes need the Guid serializer registered before any Mongo access.
            Integration.Mongo.Utility.MongoUtility.RegisterGuidSerializer();

            // A missing or unparsable EnableLoadBalancer setting leaves the flag false.
            if(CheckEnableLoadBalancer())
            {
                mEnableLoadBalancer = true;
            }

            if (CheckEnableRedisStorage())
            {
                mEnableRedisStorage = true;
            }
            
            InitLog();

            // The mode string is compared ignoring case. "service" and "SERVICE" both select
            // Service mode, and any value other than Service or API skips both setup paths.
            if (String.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSSERVICE_MODE, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                this.InitializeMR4DevOpsService();
            }
            else if (String.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSAPI_MODE, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                this.InitializeMR4DevOpsAPI();
            }

            // The Z: drive is only needed when the persistence layer is configured, and only under
            // an Azure role.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ApplicationRepositoryPersistenceLayer))
            {
                
                DebugLogger.LogDebug("## Check if Azure Mode: " + RoleEnvironment.IsAvailable.ToString());

                if (RoleEnvironment.IsAvailable)
                {
                    try
                    {
                        DebugLogger.LogDebug("Checking if shared Z drive is mounted.");
                        // Lists every mounted share to the debug log before checking for Z:.
                        FilesMappedDrive.GetMountedShares(null).ToList().ForEach(drive =>
                        {
                            DebugLogger.LogDebug("Mapped drive: " + drive.DriveLetter);
                        });
                        // The drive letter is lowercased before the comparison, so a share
                        // reported as "Z:" counts as already mounted and is not mounted again.
                        if (FilesMappedDrive.GetMountedShares(null).ToList().Find(drive => { return drive.DriveLetter.ToLower() == "z:"; }) == null)
                        {
                            DebugLogger.LogDebug("Creating Z drive");
                            FilesMappedDrive.Mount("z:", @"\\fileshare01.example\approot", "fileshare01", "<storage-account-key>", true);
                            DebugLogger.LogDebug("Z drive created successfully");
                        }

                    }
                    catch (Exception ex)
                    {
                        // A mount failure is logged and startup goes on, so the service can come
                        // up without Z:.
                        DebugLogger.LogError(string.Format("Error: {0}, Stack Trace:{1}", ex.Message, ex.StackTrace));
                    }
                }
            }

            // The local is not used afterwards, so the read of NotifyHelper.Helper is the only
            // effect of this line.
            NotifyHelper notify = NotifyHelper.Helper;

            // Timers start after mode setup, so the license timer can see the node-lock flags set
            // by InitializeMR4DevOpsService.
            this.InitializeTimers();

            string enableAppInsights = WebConfigurationManager.AppSettings["EnableAppInsights"];
            // A missing or empty EnableAppInsights setting disables telemetry. Otherwise
            // bool.TryParse decides: "True" or "true" enables it, and any other text sets enabled
            // to false.
            bool enabled = !string.IsNullOrEmpty(enableAppInsights);
            if (enabled)
            {
                bool.TryParse(enableAppInsights, out enabled);
            }

            // This applies to the active telemetry configuration, so the ServiceStarted event
            // below is only sent when telemetry is enabled.
            TelemetryConfiguration.Active.DisableTelemetry = !enabled;

            TelemetryClient ai = new TelemetryClient();
            ai.TrackEvent("ServiceStarted");
        }

        /// <summary>
        /// Hands the DebugLogger instance to the factory, common-utility and BAL layers, then
        /// creates the default connection, role, user, workspace and system settings files. The
        /// flag is set before the file steps run, so an exception in them is logged once and not
        /// retried on later requests.
        /// </summary>
        private void InitLog()
        {
            if (!mLogInitialize)
            {
                // Must run before the loggers are handed out, because it points DebugLogger at its
                // configuration file.
                this.InitializeLogger();

                FactoryBase.SetLoggerInstance(DebugLogger.GetLogger);

                FactoryBase.SetLoggerInstance(DebugLogger.GetLogger);

                CommonUtility.SetLoggerInstance(DebugLogger.GetLogger);

                BAL.Utility.SetLogger(DebugLogger.GetLogger);

                mLogInitialize = true;

                try
                {
                    // Each step below is skipped if an earlier one throws, because they share one
                    // try block.
                    this.InitializeLicenseTraceLog();

                    // Initialize ConnectionConfiguration.XML if the file not found.
                    CommonUtility.InitializeConnectionConfiguration();

                    //Initialize UserDefaultRole.xml
                    CommonUtility.InitializeUsersDefaultRoleFile();

                    CommonUtility.InitializeUserSettings();

                    CommonUtility.InitializeWorkspaceDefaults();
                    // System settings are initialized only when no persistence layer is
                    // configured.
                    if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.ApplicationRepositoryPersistenceLayer))
                    {
                        CommonUtility.InitializeSystemSettings();
                    }
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception);
                }
            }
        }

        /// <summary>
        /// Creates up to three timers: the hourly cache cleanup always, the 5-minute license timer
        /// only in Service mode, and the 20-minute session cleanup only when the persistence layer
        /// is configured. The timer objects stay referenced through their Elapsed handlers.
        /// </summary>
        private void InitializeTimers()
        {
            DebugLogger.LogStart("Global", "InitializeTimers");

            try
            {
                // The flag stops a second call from adding another set of timers.
                if (!mTimerStarted)
                {
                    System.Timers.Timer timer = new System.Timers.Timer(CONST_TIMER_INTERVAL);
                    timer.Elapsed += timer_Elapsed;
                    timer.Start();

                    if (String.Compare(CommonUtility.MR4DevOpsApplicationMode, CONST_STRING_MR4DEVOPSSERVICE_MODE, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        System.Timers.Timer licensetimer = new System.Timers.Timer(CONST_TIMER_INTERVAL_LICENSE);
                        licensetimer.Elapsed += licensetimer_Elapsed;
                        licensetimer.Start();
                    }
                    
                    if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ApplicationRepositoryPersistenceLayer))
                    {
                        //Added timer for removing the person server instance. which will not be accessed once user closed visual studio or machine restart.
                        System.Timers.Timer EmbeddedLastAccessTimer = new System.Timers.Timer(CONST_TIMER_INTERVAL_EMBEDDED_LAST_ACCESS);
                        EmbeddedLastAccessTimer.Elapsed += EmbeddedLastAccessTimer_Elapsed;
                        EmbeddedLastAccessTimer.Start();
                    }
                    mTimerStarted = true;
                }
            }

            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            // The success message is written only when all timers started. After an exception the
            // flag is still false.
            if (mTimerStarted)
            {
                DebugLogger.LogInfo("Timers initialized successfully.");
            }

            DebugLogger.LogEnd("Global", "InitializeTimers");
        }

        /// <summary>
        /// Adds a trace listener writing to a file in License.TraceFileFolderPath, with environment
        /// variables such as %TEMP% expanded. For example, with License.TraceFile set to trace.log
        /// the file name is a random name followed by "-trace.log", so each start normally writes a
        /// new file.
        /// </summary>
        private void InitializeLicenseTraceLog()
        {
            try
            {
                string traceFileFolderPath = System.Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings.Get("License.TraceFileFolderPath"));
                string traceFileName = string.Format("{0}-{1}", Path.GetRandomFileName(),ConfigurationManager.AppSettings.Get("License.TraceFile"));

                // An empty or missing License.TraceFile turns trace logging off. The check comes
                // after the name is built, but nothing has been opened yet.
                if (String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("License.TraceFile")))
                {                    
                    return;
                }

                string sFilePath = traceFileFolderPath + @"\" + traceFileName;

                // Appends when the path already exists and creates the file otherwise. The stream
                // stays open for the life of the listener.
                FileStream fileStream = File.Exists(sFilePath) ? new FileStream(sFilePath, FileMode.Append) : new FileStream(sFilePath, FileMode.OpenOrCreate);
                TextWriterTraceListener traceListener = new TextWriterTraceListener(fileStream);
                traceListener.TraceOutputOptions |= TraceOptions.DateTime;
                traceListener.TraceOutputOptions |= TraceOptions.ProcessId;

                Trace.Listeners.Add(traceListener);
                // Every Trace write is flushed at once, so the file is current even if the process
                // stops.
                Trace.AutoFlush = true;
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }
        }

        /// <summary>
        /// Maps the log configuration file name to a physical path under the site root and starts
        /// DebugLogger with it. It then logs the version, system info and the workspace folder.
        /// </summary>
        internal void InitializeLogger()
        {
            try
            {
                // Initialize logger.
                Type logger = typeof(ErrorHandler);

                string sConfigFileName = BALCommon.LogConfigurationFile;

                string sLogFilePath = this.Server.MapPath(sConfigFileName);

                DebugLogger.InitLogger(sLogFilePath);
                
                DebugLogger.LogInfo("ApplicationService Started:: Test");
                DebugLogger.LogInfo("Application Version:: " + Assembly.GetAssembly(typeof(Global)).GetName().Version.ToString());

                CommonUtility.LogSystemInfo();

                DebugLogger.LogInfo(BALCommon.WorkspaceFolder);
            }
            catch (Exception exception)
            {
                // On failure nothing is thrown. The error is kept in DebugLogger.LoggerStatus so
                // other code can report that log4net did not start.
                DebugLogger.LoggerStatus.IsLog4NetInitilized = false;
                DebugLogger.LoggerStatus.Log4NetExceptionMsg = exception.Message;
            }

        }

        /// <summary>
        /// Repeats the Z: drive check from Application_Start for each new session, under the same
        /// persistence-layer and Azure-role condition.
        /// </summary>
        protected void Session_Start(object sender, EventArgs e)
        {
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ApplicationRepositoryPersistenceLayer) && RoleEnvironment.IsAvailable)
            {
                // The check runs on a pool thread, so session start does not wait for the share
                // listing or the mount. Errors are logged inside the task.
                Task task = new Task(()=> {
                    try
                    {
                        DebugLogger.LogDebug("Checking if shared Z drive is mounted.");
                        FilesMappedDrive.GetMountedShares(null).ToList().ForEach(drive =>
                        {
                            DebugLogger.LogDebug("Mapped drive: " + drive.DriveLetter);
                        });
                        if (FilesMappedDrive.GetMountedShares(null).ToList().Find(drive => { return drive.DriveLetter.ToLower() == "z:"; }) == null)
                        {
                            DebugLogger.LogDebug("Creating Z drive");
                            FilesMappedDrive.Mount("z:", @"\\fileshare01.example\approot", "fileshare01", "<storage-account-key>", true);
                            DebugLogger.LogDebug("Z drive created successfully");
                        }

                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(string.Format("Error: {0}, Stack Trace:{1}", ex.Message, ex.StackTrace));
                    }
                });

                task.Start();
            }
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            // Calls InitLog on every request so logging is set up even if Application_Start failed
            // early. After the first call this is just a flag check.
            this.InitLog();
            // Mono's webHttp reads an empty JSON body as a JSON document and fails outside any operation, which ends the
            // whole process; the UI's connection requests (POST /Connect) are such. An empty body is taken as an empty raw body.
            if (Request.ContentLength == 0) Request.ContentType = "application/octet-stream";
        }

        /// <summary>
        /// Every hour, removes per-user cache entries whose idle time has reached
        /// RemoveCacheTimeOut minutes. For example, with "30", an entry idle for 45 minutes is
        /// dropped and one idle for 10 minutes is kept. A missing or non-numeric setting skips
        /// pruning.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DebugLogger.LogDebug("Global.timer_Elapsed::Start");

            DebugLogger.LogDebug("Timer Elapsed Event is Fired at: " + System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
            try
            {
                string removeCacheTimeOutString = ConfigurationManager.AppSettings["RemoveCacheTimeOut"];
                double removeCacheTimeOut;
                bool result = double.TryParse(removeCacheTimeOutString, out removeCacheTimeOut);
                if (result)
                {
                    TimeSpan cacheTimeOut = TimeSpan.FromMinutes(removeCacheTimeOut);

                    // Pruning happens only when no persistence layer is configured.
                    if (!CommonUtility.HasConfigurationState(ConfigurationStateFields.ApplicationRepositoryPersistenceLayer))
                    {
                        var usersBaselineTokenKeyList = new List<string>();
                        foreach (var entry in AllBaselines)
                        {
                            // TimeSpan.Compare returns -1 only when the idle time is shorter than
                            // the timeout, so "> -1" means idle for the timeout or longer.
                            if (TimeSpan.Compare(entry.Value.LastAccessTimeDuration, cacheTimeOut) > -1)
                            {
                                usersBaselineTokenKeyList.Add(entry.Key);
                            }
                        }
                        // Keys are removed in a second loop because changing a Dictionary while a
                        // foreach walks it throws InvalidOperationException.
                        foreach (var tokenKey in usersBaselineTokenKeyList)
                        {
                            AllBaselines.Remove(tokenKey);

                            DebugLogger.LogDebug("Baselines cache of user with token key: " + tokenKey + " is removed.");
                        }

                        // The key list is reused for each cache and emptied first, so keys from
                        // one cache are not removed from the next.
                        usersBaselineTokenKeyList = new List<string>();
                        foreach (var entry in WorkItemsPerUser)
                        {
                            if (TimeSpan.Compare(entry.Value.LastAccessTimeDuration, cacheTimeOut) > -1)
                            {
                                usersBaselineTokenKeyList.Add(entry.Key);
                            }
                        }
                        foreach (var tokenKey in usersBaselineTokenKeyList)
                        {
                            WorkItemsPerUser.Remove(tokenKey);

                            DebugLogger.LogDebug("Work items info cache for new baseline of user with token key: " + tokenKey + " is removed.");
                        }

                        usersBaselineTokenKeyList = new List<string>();
                        // Code that takes the same CacheLock cannot read or change the repository
                        // cache while it is being pruned.
                        lock (TfsDataRetrievalManager.CacheLock)
                        {
                            if (WorkItemRepositoryDictionary != null)
                            {
                                foreach (var entry in WorkItemRepositoryDictionary)
                                {
                                    if (TimeSpan.Compare(entry.Value.LastAccessTimeDuration, cacheTimeOut) > -1)
                                    {
                                        usersBaselineTokenKeyList.Add(entry.Key);
                                    }
                                }
                                foreach (var tokenKey in usersBaselineTokenKeyList)
                                {
                                    WorkItemRepositoryDictionary.Remove(tokenKey);

                                    DebugLogger.LogDebug("Work item repository cache of user with token key: " + tokenKey + " is removed.");
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception exception)
            {
                DebugLogger.LogError("Exception Occured in Timer Elapsed Event.");
                DebugLogger.LogError(exception);
            }
            finally
            {
                // Starts the timer again after each tick, or builds a new hourly timer if the
                // sender is not a Timer, so cleanup keeps running after an exception.
                System.Timers.Timer timer = sender as System.Timers.Timer;
                if (timer == null)
                {
                    timer = new System.Timers.Timer(CONST_TIMER_INTERVAL);
                    timer.Elapsed += timer_Elapsed;
                    timer.Start();
                }
                else
                {
                    timer.Start();
                }
            }

            DebugLogger.LogDebug("Global.timer_Elapsed::End");
        }

        /// <summary>
        /// Runs every 5 minutes in Service mode. It frees license seats whose last access is 40
        /// minutes or more in the past, then asks LicenseService to prune the node-lock floating
        /// list when that mode is on.
        /// </summary>
        private void licensetimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DebugLogger.LogDebug("Global.licensetimer_Elapsed::Start");

            DebugLogger.LogDebug("Timer Elapsed Event is Fired at: " + System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
            try
            {
                // The seat timeout is fixed at 40 minutes. The parse always succeeds, so the code
                // under "if (result)" always runs.
                string removeLicenseTimeOutString = "40";
                double removeLicenseTimeOut;
                bool result = double.TryParse(removeLicenseTimeOutString, out removeLicenseTimeOut);
                bool isSeatRelease = false;
                List<string> usersTokenKeyList = new List<string>();
                
                if (result)
                {
                    if (LicenseUserInstancesList.Count > 0)
                    {
                        TimeSpan licenseTimeOut = TimeSpan.FromMinutes(removeLicenseTimeOut);
                        foreach (var entry in LicenseUserInstancesList)
                        {
                            
                            int countInstances = entry.Value.Item1;
                            DateTime lastredAccessTime = entry.Value.Item2;
                            // Entries with a count of 0 are never released, whatever their age.
                            if(countInstances > 0)
                            {
                                // Last access is measured against UTC. For example, an entry with
                                // 2 instances last accessed 45 minutes ago is past the 40-minute
                                // limit and gets released.
                                TimeSpan elapsedTime = DateTime.UtcNow - lastredAccessTime;

                                DebugLogger.LogDebug("Global.licensetimer_Elapsed:: User:" + entry + " Last access time duration:" + elapsedTime);
                                if (TimeSpan.Compare(elapsedTime, licenseTimeOut) > -1)
                                {
                                    usersTokenKeyList.Add(entry.Key);
                                    isSeatRelease = true;
                                    DebugLogger.LogDebug("Global.licensetimer_Elapsed:: User:" + entry + " Seat release process has been started : Last access time duration:" + elapsedTime);
                                }

                            }

                        }
                        // Seats are released only after the enumeration ends. Each expired key is
                        // removed from the list and its session strings are gathered for a single
                        // CheckOutUsers call.
                        if (isSeatRelease)
                        {
                            Dictionary<string, List<string>> usersTokenKeyAndAccessTokenList = new Dictionary<string, List<string>>();

                            foreach (var tokenKey in usersTokenKeyList)
                            {
                                var userInstanceDetails = LicenseUserInstancesList[tokenKey];
                                List<String> accSessionList = userInstanceDetails.Item3;
                                LicenseUserInstancesList.Remove(tokenKey);

                                usersTokenKeyAndAccessTokenList.Add(tokenKey, accSessionList);
                            }

                            var isUserCheckIn = LicenseUtility.CheckOutUsers(usersTokenKeyAndAccessTokenList);

                            // Only success is logged. A false result leaves the entries removed
                            // from LicenseUserInstancesList anyway.
                            if (isUserCheckIn)
                            {
                                DebugLogger.LogDebug("Global.licensetimer_Elapsed:: Users has been sucessfully checked-in.");
                            }
                        }
                    }

                    // Only the public NodeLockFloating setter changes this flag. When it is set,
                    // License.NLFTO is passed to the service unchanged, as a string.
                    if (mNodeLockFloating)
                    {
                        removeLicenseTimeOutString = ConfigurationManager.AppSettings["License.NLFTO"];
                        DebugLogger.LogInfo(string.Format("NodeLock-Floating found: {0} timeOut is {1} ", mNodeLockFloating.ToString(), removeLicenseTimeOutString.ToString()));
                        LicenseService licenseService = new LicenseService();
                        OperationResult result1 = licenseService.RemoveUsersFromNLFloatingList(removeLicenseTimeOutString);
                        if(result1.OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogInfo("licensetimer_Elapsed: Seats of nodelock floating has been release.");
                        }
                        

                    }

                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError("Exception Occured in Timer Elapsed Event.");
                DebugLogger.LogError(exception);
            }
            finally
            {
                // Same restart rule as the hourly timer, using the 5-minute interval when a new
                // timer has to be built.
                System.Timers.Timer timer = sender as System.Timers.Timer;
                if (timer == null)
                {
                    timer = new System.Timers.Timer(CONST_TIMER_INTERVAL_LICENSE);
                    timer.Elapsed += licensetimer_Elapsed;
                    timer.Start();
                }
                else
                {
                    timer.Start();
                }
            }

            DebugLogger.LogDebug("Global.licensetimer_Elapsed::End");
        }

        /// <summary>
        /// Every 20 minutes, finds access tokens idle for at least RemovePersistanceServerTimeOut
        /// minutes. For each one it clears the persistence server and session through TokenManager,
        /// then drops those tokens from mAccessTokenLastAccessCollection.
        /// </summary>
        private void EmbeddedLastAccessTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DebugLogger.LogDebug("EmbeddedLastAccessTimer_Elapsed::Start");

            DebugLogger.LogDebug("Timer Elapsed Event is Fired at: " + System.DateTime.Now.ToString(CultureInfo.InvariantCulture));

            try
            {
                string removeCacheTimeOutString = ConfigurationManager.AppSettings["RemovePersistanceServerTimeOut"];
                double removeCacheTimeOut;
                bool result = double.TryParse(removeCacheTimeOutString, out removeCacheTimeOut);
                if (result)
                {
                    TimeSpan cacheTimeOut = TimeSpan.FromMinutes(removeCacheTimeOut);
                    var lastAccessedList = mAccessTokenLastAccessCollection;
                    List<string> accessTokenKeyList = new List<string>();
                    // Walks the dictionary by index with ElementAt, and nothing is removed until
                    // the loop ends.
                    for (int i = 0; i < lastAccessedList.Count; i++)
                    {

                        var item = lastAccessedList.ElementAt(i);

                        TimeSpan elapsedTimeFromLastAccess = GetLastAccessTimeDuration(item.Value);
                        // For example, with a timeout of 30, a token last touched 35 minutes ago
                        // is cleared. A token stored with 0 ticks counts as zero elapsed time and
                        // stays.
                        if (TimeSpan.Compare(elapsedTimeFromLastAccess, cacheTimeOut) > -1)
                        {
                            var tokenManager = TokenManager;
                            // When TokenManager is null, as under the load balancer with no Redis
                            // entry, the token is not recorded for removal and is checked again on
                            // the next tick.
                            if (tokenManager != null)
                            {
                                // The false argument goes to ClearPersistanceServer as given. The
                                // session is removed after the persistence server is cleared.
                                tokenManager.ClearPersistanceServer(item.Key, false);
                                tokenManager.RemoveSession(item.Key);
                                accessTokenKeyList.Add(item.Key);
                            }                           

                        }
                    }

                    for (int i=0;i<accessTokenKeyList.Count;i++)
                    {
                        // The ContainsKey check lets a key that something else has already removed
                        // be skipped without error.
                        if (mAccessTokenLastAccessCollection.ContainsKey(accessTokenKeyList[i]))
                        {
                            mAccessTokenLastAccessCollection.Remove(accessTokenKeyList[i]);
                        }
                    }

                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError("Exception Occured in Timer EmbeddedLastAccessTimer_Elapsed Event.");
                DebugLogger.LogError(exception);
            }
            finally
            {
                // Same restart rule, with the 20-minute interval.
                System.Timers.Timer timer = sender as System.Timers.Timer;
                if (timer == null)
                {
                    timer = new System.Timers.Timer(CONST_TIMER_INTERVAL_EMBEDDED_LAST_ACCESS);
                    timer.Elapsed += EmbeddedLastAccessTimer_Elapsed;
                    timer.Start();
                }
                else
                {
                    timer.Start();
                }
            }

            DebugLogger.LogDebug("EmbeddedLastAccessTimer_Elapsed::End");
        }

        /// <summary>
        /// Converts a stored DateTime.Now tick count into elapsed time. For example, ticks from 10
        /// minutes ago give a 10-minute TimeSpan.
        /// </summary>
        private TimeSpan GetLastAccessTimeDuration(long lastAccessedTicks)
        {
            TimeSpan elapsedTimeFromLastAccess;
            // A stored 0 means no access time was recorded. It maps to a zero TimeSpan and not to
            // the time since year 1.
            if (lastAccessedTicks==0)
            {
                elapsedTimeFromLastAccess = new TimeSpan(lastAccessedTicks);
            }
            else
            {
                long ticksDiff = DateTime.Now.Ticks - lastAccessedTicks;
                elapsedTimeFromLastAccess = new TimeSpan(ticksDiff);
            }             
            return elapsedTimeFromLastAccess;
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Detaches the event handlers and file watchers registered at startup, then logs shutdown.
        /// </summary>
        protected void Application_End(object sender, EventArgs e)
        {
            CommonUtility.UnRegisterEvents();
            torneTo.BAL.Repositories.LicenseRepository.UnRegisteredFileWatcherEvents();
            DebugLogger.LogError("ApplicationService Ended");
        }

        private const string CONST_STRING_MR4DEVOPSSERVICE_MODE = "Service";
        private const string CONST_STRING_MR4DEVOPSAPI_MODE = "API";
        /// <summary>
        /// False unless something assigns NodeLockFloating. The license timer reads it.
        /// </summary>
        private static bool mNodeLockFloating = false;
        /// <summary>
        /// Set to true only by InitializeMR4DevOpsService when the node-lock file watcher starts.
        /// </summary>
        private static bool mNodeLockLicense = false;

        public static bool EnableLoadBalancer
        {
            get { return mEnableLoadBalancer; }
        }

        public static bool EnableRedisStorage
        {
            get { return mEnableRedisStorage; }
        }

        public static bool NodeLockFloating
        {
            get { return mNodeLockFloating; }
            set { mNodeLockFloating = value; }
        }

        public static bool NodeLockLicense
        {
            get { return mNodeLockLicense; }
        }

        /// <summary>
        /// A missing setting, or text other than "true" in any letter case, gives false.
        /// </summary>
        public static bool CheckEnableLoadBalancer()
        {
            bool enableLoadBalancer = false;
            if (WebConfigurationManager.AppSettings["EnableLoadBalancer"] != null)
            {
                bool.TryParse(WebConfigurationManager.AppSettings["EnableLoadBalancer"], out enableLoadBalancer);
            }
            return enableLoadBalancer;
        }

        /// <summary>
        /// Reads License.EnableRedisStorage with the same parsing rule as the load balancer check.
        /// </summary>
        public static bool CheckEnableRedisStorage()
        {
            bool enableRedisStorage = false;
            if (WebConfigurationManager.AppSettings["License.EnableRedisStorage"] != null)
            {
                bool.TryParse(WebConfigurationManager.AppSettings["License.EnableRedisStorage"], out enableRedisStorage);
            }
            return enableRedisStorage;
        }

        /// <summary>
        /// Releases all floating seats available at any point in time (during startup).
        /// </summary>
        private void ReleaseFloatingSeatOnStartup()
        {
            // Builds the connected-user list path from the trace folder and
            // License.ConnectedUserList, and stores it in LicenseUsersListPath for other code.
            // Seats are released only when the file exists and is not empty.
            DebugLogger.LogStart("Global", "ReleaseFloatingSeatOnStartup");

            string traceFileFolderPath = System.Environment.ExpandEnvironmentVariables(ConfigurationManager.AppSettings.Get("License.TraceFileFolderPath"));
            string userListFileName = ConfigurationManager.AppSettings.Get("License.ConnectedUserList");
            LicenseUsersListPath = traceFileFolderPath + @"\" + userListFileName;

            if (!File.Exists(LicenseUsersListPath))
            {
                DebugLogger.LogWarn("Floating file does not exist.");
            }
            else
            {
                FileInfo fileInfo = new FileInfo(LicenseUsersListPath);

                if (fileInfo.Length == 0)
                {
                    DebugLogger.LogWarn("No floating user record has been found.");
                }
                else
                {
                    LicenseUtility.ReleaseAllFloatingSeats(LicenseUsersListPath);
                }
            }

            DebugLogger.LogEnd("Global", "ReleaseFloatingSeatOnStartup");
        }

        private void ReviewAutoEmailGenerate()
        {
            DebugLogger.LogStart("Global", "ReviewAutoEmailGenerate");

            // The configured hour count becomes milliseconds in int arithmetic. For example, 24
            // hours gives 86,400,000 ms. A value of 0 makes the Timer constructor throw
            // ArgumentException, which InitializeMR4DevOpsService catches and logs.
            int reviewAutoEmailGenerateTimerHour = CommonUtility.GetReviewAutoEmailGenerateTimerHour();
            int reviewAutoEmailGenerateTimerMiliSecond = reviewAutoEmailGenerateTimerHour * 60 * 60 * 1000;
            // AutoReset is left at its default of true, so the reminder repeats at this interval.
            System.Timers.Timer timer = new System.Timers.Timer(reviewAutoEmailGenerateTimerMiliSecond);
            timer.Elapsed += ReviewAutoEmailGenerate_Elapsed;
            timer.Start();

            DebugLogger.LogEnd("Global", "ReviewAutoEmailGenerate");
        }

        /// <summary>
        /// Builds a ReviewRepository with a null persistence server and sends the review reminders
        /// on a pool thread. The handler returns at once, and its catch covers only setting up that
        /// work.
        /// </summary>
        private void ReviewAutoEmailGenerate_Elapsed(object sender, ElapsedEventArgs e)
        {
            DebugLogger.LogStart("Global", "ReviewAutoEmailGenerate_Elapsed");
            try
            {
                IPersistenceServer persistenceserver = null;
                BAL.ReviewRepository repository = new BAL.ReviewRepository(persistenceserver);

                Task.Run(() => {
					// The SMTP settings are read when the task runs, not when the timer fires.
					repository.SendReviewEmailReminder(BALCommon.SMTPServerSettings);
                });
            }
            catch (Exception e1)
            {
                DebugLogger.LogDebug(e1);
            }
            DebugLogger.LogEnd("Global", "ReviewAutoEmailGenerate_Elapsed");
        }

        /// <summary>
        /// InitializeMR4DevOpsService method is called when the application runs in Service mode.
        /// </summary>
        private void InitializeMR4DevOpsService()
        {
            DebugLogger.LogStart("Global", "InitializeMR4DevOpsService");

            try
            {
                ReviewAutoEmailGenerate();

                this.ReleaseFloatingSeatOnStartup();

                // mNodeLockLicense is set only when the watcher reports that it started.
                if (BAL.Repositories.LicenseRepository.InitializeNodeLockFileWatcher())
                {
                    mNodeLockLicense = true;
                    DebugLogger.LogInfo("Nodelock license file has been found.");
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd("Global", "InitializeMR4DevOpsService");
        }

        /// <summary>
        /// InitializeMR4DevOpsAPI method is called when the application runs in API mode.
        /// </summary>
        private void InitializeMR4DevOpsAPI()
        {
            DebugLogger.LogStart("Global", "InitializeMR4DevOpsAPI");

            DebugLogger.LogEnd("Global", "InitializeMR4DevOpsAPI");
        }
    }
}
