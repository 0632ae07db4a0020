/*
 * Keeps notifications as serialized entries in one Redis hash, with one field per notification Id,
 * and also offers a small JSON string cache on the same Redis database. The shared instance
 * connects in its constructor, and every operation goes through GetRedisDatabase, which tries to
 * connect again if an earlier attempt left no database. PushNotification writes entries, and the
 * update, status and remove methods each act on a single field. StartWatcher starts a timer whose
 * handler loads the whole hash every two seconds, deletes expired entries and raises
 * NotificationEvent for each loaded entry. Redis failures are caught and logged, so callers only
 * see them as false, None, null or a Failed result.
 */
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Timers;

namespace torneTo.Web.Common
{
    public sealed class NotifyHelper
    {
        /// <summary>
        /// App settings key whose value ConnectToDatabase parses as the StackExchange.Redis
        /// connection string.
        /// </summary>
        private const string NOTIFICATION_REDIS_CONNECTION_STRING = "Notification.RedisCache.ConnectionString";
        /// <summary>
        /// Name of the single Redis hash that holds every notification; the watcher reads and
        /// prunes all of its fields on each tick.
        /// </summary>
        private const string NOTIFICATION_IDS_HASH_KEY = "NotificationIdsHashKey";
        private const int NOTIFICATION_WATCHER_INTERVAL_TIME = 2000; //Interval value in msec

        private ConnectionMultiplexer mRedisConnection;
        private IDatabase mRedisDatabase;

        /// <summary>
        /// Created on the first read of Helper and reused after that, so all callers share one
        /// connection and one set of NotificationEvent subscribers.
        /// </summary>
        private static NotifyHelper _instance;
        /// <summary>
        /// Raised from the timer callback, so handlers run on a thread-pool thread, not on the
        /// thread that called StartWatcher.
        /// </summary>
        public event EventHandler<NotificationEventArgs> NotificationEvent;

        /// <summary>
        /// Private, so instances come only from Helper; a failed connection here is logged, not
        /// thrown.
        /// </summary>
        NotifyHelper()
        {
            ConnectToDatabase();
        }

        #region Public Properties

        public static NotifyHelper Helper
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotifyHelper();
                }
                return _instance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The result is Success only when SaveNotification returns true. StackExchange.Redis
        /// HashSet reports true only for a new field, so pushing a notification whose Id is already
        /// in the hash overwrites the stored value but still returns a Failed result.
        /// </summary>
        public OperationResult PushNotification(Notification notification)
        {
            DebugLogger.LogStart("NotifyHelper", "PushNotification");

            var result = new OperationResult(OperationStatusTypes.Failed);
            if (notification == null)
            {
                result.Message = "Notification object is null";
                DebugLogger.LogEnd("NotifyHelper", "PushNotification");
                return result;
            }

            try
            {
                if (SaveNotification(notification))
                {
                    result = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("NotifyHelper", "PushNotification");
            return result;
        }

        /// <summary>
        /// Read-modify-write of one hash field: the entry is deserialized, its status is set, its
        /// message is replaced only when message is non-empty, and the whole entry is written back.
        /// Returns true only when the field existed, was non-empty and deserialized to an object; a
        /// missing id or a Redis error gives false.
        /// </summary>
        public bool UpdateNotificationProgressStatus(string id, OperationStatus status, string message = null)
        {
            DebugLogger.LogStart("NotifyHelper", "UpdateNotificationProgressStatus");
            bool result = false;
            try
            {
                // If the connection never came up, this is null and the next call throws a
                // NullReferenceException, which the catch below turns into a false result.
                IDatabase database = GetRedisDatabase();

                // Each timing block reads ticks around the Redis calls and turns the difference
                // into a DateTime so its Minute, Second and Millisecond parts can be logged; for
                // example, 15,000,000 ticks (1.5 s) logs 0 mins 1 secs 500 millisec.
                long t = DateTime.Now.Ticks;

                if (database.HashExists(NOTIFICATION_IDS_HASH_KEY, id))
                {
                    string value = database.HashGet(NOTIFICATION_IDS_HASH_KEY, id).ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        Notification item = CommonUtility.Deserialize<Notification>(value);
                        if (item != null)
                        {
                            item.OperationStatus = status;
                            if (!string.IsNullOrEmpty(message))
                            {
                                item.Message = message;
                            }
                            string modifiedValue = CommonUtility.Serialize<Notification>(item);
                            database.HashSet(NOTIFICATION_IDS_HASH_KEY, id, modifiedValue);
                            result = true;
                        }
                    }
                }

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to update a hash field value in  Redis Hash: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("NotifyHelper", "UpdateNotificationProgressStatus");
            return result;
        }

        /// <summary>
        /// Returns the stored status only for entries whose Type is Progress; a missing id, an
        /// empty or undeserializable value, any other type, or a Redis error all give
        /// OperationStatus.None.
        /// </summary>
        public OperationStatus GetNotificationProgressStatus(string id)
        {
            DebugLogger.LogStart("NotifyHelper", "GetNotificationProgressStatus");
            OperationStatus result = OperationStatus.None;
            try
            {
                IDatabase database = GetRedisDatabase();

                long t = DateTime.Now.Ticks;

                if (database.HashExists(NOTIFICATION_IDS_HASH_KEY, id))
                {
                    string value = database.HashGet(NOTIFICATION_IDS_HASH_KEY, id).ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        Notification item = CommonUtility.Deserialize<Notification>(value);
                        if (item != null && item.Type == NotificationType.Progress)
                        {
                            result = item.OperationStatus;
                        }
                    }
                }

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to update a hash field value in  Redis Hash: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("NotifyHelper", "GetNotificationProgressStatus");
            return result;
        }

        /// <summary>
        /// HashDelete returns true when the field was removed, and false when no field had that
        /// key.
        /// </summary>
        public bool RemoveNotification(string key)
        {
            DebugLogger.LogStart("NotifyHelper", "RemoveNotification");
            bool result = false;
            try
            {
                IDatabase database = GetRedisDatabase();

                long t = DateTime.Now.Ticks;

                result = database.HashDelete(NOTIFICATION_IDS_HASH_KEY, key);

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to RemoveNotificationKeyFromHash  Redis Hash: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("NotifyHelper", "RemoveNotification");
            return result;
        }

        /// <summary>
        /// Each call creates and starts another timer and keeps no reference to it, so calling
        /// twice runs two watchers side by side. System.Timers.Timer repeats by default and fires
        /// Elapsed on the thread pool, so a pass longer than 2000 ms can overlap the next one.
        /// </summary>
        public void StartWatcher()
        {
            DebugLogger.LogStart("NotifyHelper", "StartWatcher");
            var timer = new System.Timers.Timer(NOTIFICATION_WATCHER_INTERVAL_TIME);
            timer.Elapsed += new ElapsedEventHandler(WatchNotificationHash);
            timer.Start();
            DebugLogger.LogEnd("NotifyHelper", "StartWatcher");
        }

        /// <summary>
        /// Writes a plain Redis string outside the notification hash; a null expiry stores the key
        /// with no time-to-live. Returns StringSet's result, or false when Redis throws.
        /// </summary>
        public bool SaveInCache(string key, string value, TimeSpan? expiry = null)
        {
            DebugLogger.LogDebug("RedisHelper.SaveInCache() :: START");
            try
            {
                IDatabase database = GetRedisDatabase();

                long t = DateTime.Now.Ticks;

                bool result = database.StringSet(key, value, expiry);

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to Save In Redis is: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");

                DebugLogger.LogDebug("RedisHelper.SaveInCache() :: END");
                return result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("RedisHelper.SaveInCache() :: END");
                return false;
            }
        }

        public string LoadFromCache(string key)
        {
            DebugLogger.LogDebug("RedisHelper.LoadFromCache() :: START");
            try
            {
                IDatabase database = GetRedisDatabase();

                long t = DateTime.Now.Ticks;

                // Casting a missing key's RedisValue to string gives null, which Get<T> treats as
                // not cached.
                string result = (string)database.StringGet(key);

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to Load from Redis is: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");

                DebugLogger.LogDebug("RedisHelper.LoadFromCache() :: END");
                return result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("RedisHelper.LoadFromCache() :: END");
                return null;
            }
        }

        /// <summary>
        /// Uses Newtonsoft JSON rather than CommonUtility. A missing key, a Redis failure (already
        /// swallowed by LoadFromCache) or a JSON error all return default(T), so a stored default
        /// value can't be told apart from an absent entry.
        /// </summary>
        public T Get<T>(string key)
        {
            DebugLogger.LogDebug("RedisHelper.Get() :: START");

            try
            {
                string rValue = LoadFromCache(key);

                if (rValue != null)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(rValue);
                }
                else
                {
                    return default(T);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("RedisHelper.Get() :: END");
                return default(T);
            }
        }

        /// <summary>
        /// Serialization errors return false without touching Redis; a null expireTime means no
        /// expiry.
        /// </summary>
        public bool Set<T>(string key, T value, TimeSpan? expireTime = null)
        {
            DebugLogger.LogDebug("RedisHelper.Set() :: START");

            try
            {
                string valueString = Newtonsoft.Json.JsonConvert.SerializeObject(value);

                DebugLogger.LogDebug("RedisHelper.Set() :: END");
                return SaveInCache(key, valueString, expireTime);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug("RedisHelper.Set() :: END");
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on every timer tick: each loaded notification is checked against its PushTime,
        /// removed from the hash when too old, and then raised through NotificationEvent whether or
        /// not it was just removed.
        /// </summary>
        private void WatchNotificationHash(object sender, ElapsedEventArgs e)
        {
            DebugLogger.LogStart("NotifyHelper", "StartWatcher");

            try
            {
                var notifications = LoadAllNotifications();
                // A null entry from LoadAllNotifications throws at n.PushTime; the catch below
                // then ends the whole pass, so later entries are neither checked nor raised until
                // the next tick.
                foreach (Notification n in notifications)
                {
                    DateTime pushTime;
                    // If PushTime does not parse, valid is false and this watcher never removes
                    // the entry, it only raises it. The later subtraction ignores DateTime.Kind,
                    // so the parsed value is compared as if it were UTC.
                    bool valid = DateTime.TryParse(n.PushTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out pushTime);

                    //Check if user needs to confirm his notification:
                    if (n.UserConfirmationRequired)
                    {
                        //Check if notification is still valid:
                        int validityTime = n.UserConfirmationCacheTimeOutDays;
                        // Entries that need confirmation live UserConfirmationCacheTimeOutDays
                        // days; with 7, a push 7.5 days ago gives TotalDays 7.5 > 7 and is
                        // removed, while exactly 7 days is kept.
                        if (valid)
                        {
                            var timeElapsedSinceNotification = DateTime.UtcNow - pushTime;
                            if ((timeElapsedSinceNotification.TotalDays) > validityTime)
                            {
                                RemoveNotification(n.Id);
                            }
                        }
                    }
                    else
                    {
                        if (valid)
                        {
                            // ExpireTime is read as minutes: with ExpireTime 30, a push 45 minutes
                            // ago gives TotalMinutes 45 > 30 and is removed. Zero or a negative
                            // value falls through to the one-day default below.
                            if (n.ExpireTime > 0)
                            {
                                var timeElapsedSinceNotification = DateTime.UtcNow - pushTime;
                                if ((timeElapsedSinceNotification.TotalMinutes) > n.ExpireTime)
                                {
                                    RemoveNotification(n.Id);
                                }
                            }
                            else
                            {
                                var timeElapsedSinceNotification = DateTime.UtcNow - pushTime;
                                if ((timeElapsedSinceNotification.TotalDays) > 1)
                                {
                                    RemoveNotification(n.Id);
                                }
                            }
                        }
                    }
                    // Removed entries are raised too, so handlers see each expired notification
                    // once more in the pass that deletes it.
                    NotificationEventArgs eventArgs = new NotificationEventArgs();
                    eventArgs.Notification = n;
                    OnPushNotificationEvent(eventArgs);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("NotifyHelper", "StartWatcher");
        }

        private void OnPushNotificationEvent(NotificationEventArgs e)
        {
            // With no subscribers, nothing is called; a handler that throws is caught by the
            // watcher's catch and stops the rest of that pass.
            NotificationEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Any failure while parsing or connecting is logged and leaves mRedisDatabase null, so the
        /// next GetRedisDatabase call tries again.
        /// </summary>
        private void ConnectToDatabase()
        {
            try
            {
                ConfigurationOptions options = ConfigurationOptions.Parse(ConfigurationManager.AppSettings[NOTIFICATION_REDIS_CONNECTION_STRING]);
                // The library's own socket threads never complete a connection under Mono.
                options.SocketManager = SocketManager.ThreadPool;
                mRedisConnection = ConnectionMultiplexer.Connect(options);
                if (mRedisConnection != null)
                {
                    mRedisDatabase = mRedisConnection.GetDatabase();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        private IDatabase GetRedisDatabase()
        {
            if (mRedisDatabase == null)
            {
                ConnectToDatabase();
            }
            return mRedisDatabase;
        }

        /// <summary>
        /// Stores the serialized notification under its Id in the shared hash; a new field returns
        /// true, an overwritten one returns false, and any serialization or Redis exception returns
        /// false.
        /// </summary>
        private bool SaveNotification(Notification notification)
        {
            DebugLogger.LogStart("NotifyHelper", "SaveNotification");

            try
            {
                string serializedObject = CommonUtility.Serialize<Notification>(notification);
                IDatabase database = GetRedisDatabase();
                long t = DateTime.Now.Ticks;
                bool result = database.HashSet(NOTIFICATION_IDS_HASH_KEY, notification.Id, serializedObject);

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to Save key value In Redis Hash is: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");

                DebugLogger.LogEnd("NotifyHelper", "SaveNotification");
                return result;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("NotifyHelper", "SaveNotification");
                return false;
            }
        }

        /// <summary>
        /// Reads the whole hash in one HashGetAll and deserializes each value in turn. An empty
        /// hash gives an empty list; if one value fails to deserialize, the entries read before it
        /// are returned and the rest are dropped for this call.
        /// </summary>
        private IList<Notification> LoadAllNotifications()
        {
            DebugLogger.LogStart("NotifyHelper", "LoadAllNotifications");

            var ret = new List<Notification>();
            try
            {
                IDatabase database = GetRedisDatabase();

                long t = DateTime.Now.Ticks;
                HashEntry[] entries = database.HashGetAll(NOTIFICATION_IDS_HASH_KEY);
                foreach (var entry in entries)
                {
                    Notification item = CommonUtility.Deserialize<Notification>((string)entry.Value);
                    ret.Add(item);
                }

                t = DateTime.Now.Ticks - t;
                DateTime elapsedTime = new DateTime(t);

                DebugLogger.LogInfo("Time taken to load from Redis is: " +
                    elapsedTime.Minute.ToString() + " mins " +
                    elapsedTime.Second.ToString() + " secs " +
                    elapsedTime.Millisecond.ToString() + " millisec.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("NotifyHelper", "LoadAllNotifications");
            return ret;
        }

        #endregion
    }
}
