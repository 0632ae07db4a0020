/*
 * Holds one shared Redis connection that every helper reaches through the Database property, and
 * stores objects as JSON strings. Database is guarded by a lock and opens a new connection
 * whenever none exists or the current one has dropped. The key lock takes the key with this
 * process's token, and only the same token can release it.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Threading;
    using Newtonsoft.Json;
    using StackExchange.Redis;

    /// <summary>
    /// The program's Redis cache: strings and JSON objects under keys, expiry, and a key-based lock.
    /// The address comes from the RedisConnectionString setting (default 127.0.0.1:6379).
    /// </summary>
    public static class RedisHelper
    {
        private const string CONST_REDIS_CONNECTION_STRING = "RedisConnectionString";
        private const string CONST_DEFAULT_REDIS_ADDRESS = "127.0.0.1:6379";
        /// <summary>
        /// Identifies this process as a lock owner. LockRelease deletes the key only while its
        /// value still equals this token, so a lock held by another machine or process is left
        /// alone.
        /// </summary>
        private static readonly string mLockToken = Environment.MachineName + ":" + Process.GetCurrentProcess().Id;
        private static readonly object mSync = new object();
        private static ConnectionMultiplexer mConnection;

        private static IDatabase Database
        {
            get
            {
                lock (mSync)
                {
                    if (mConnection == null || !mConnection.IsConnected)
                    {
                        // The dropped connection is disposed before it is replaced, so only one
                        // connection is ever kept.
                        mConnection?.Dispose();
                        string address = ConfigurationManager.AppSettings[CONST_REDIS_CONNECTION_STRING];
                        ConfigurationOptions options = ConfigurationOptions.Parse(string.IsNullOrEmpty(address) ? CONST_DEFAULT_REDIS_ADDRESS : address);
                        // With this set, Connect returns even when the server is unreachable and
                        // keeps retrying in the background, so the failure appears only when a
                        // command is run.
                        options.AbortOnConnectFail = false;
                        // The library's own socket threads never complete a connection under Mono;
                        // the thread pool does.
                        options.SocketManager = SocketManager.ThreadPool;
                        mConnection = ConnectionMultiplexer.Connect(options);
                    }
                    return mConnection.GetDatabase();
                }
            }
        }

        public static bool IsRedisRunning
        {
            get
            {
                try
                {
                    // Ping throws while the server cannot be reached, which this reports as false.
                    Database.Ping();
                    return true;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    return false;
                }
            }
        }

        public static bool SaveInCache(string key, string value, TimeSpan? expiry = null)
        {
            return Database.StringSet(key, value, expiry);
        }

        public static string LoadFromCache(string key)
        {
            return Database.StringGet(key);
        }

        public static bool KeyExist(string key)
        {
            return Database.KeyExists(key);
        }

        public static bool RemoveFromCache(string key)
        {
            return Database.KeyDelete(key);
        }

        public static bool SetKeyExpire(string key, TimeSpan expiry)
        {
            return Database.KeyExpire(key, expiry);
        }

        public static bool Set<T>(string key, T value, TimeSpan? expiry = null)
        {
            return SaveInCache(key, JsonConvert.SerializeObject(value), expiry);
        }

        public static T Get<T>(string key)
        {
            string value = LoadFromCache(key);
            // A missing key comes back as null, which gives default(T), for example null for
            // classes and 0 for int.
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Waits until the lock on key is free and takes it; the lock lapses after expiry if it is
        /// never released. Returns false when it could not be had within expiry.
        /// </summary>
        public static bool ApplyKeyBasedLock(string key, TimeSpan expiry)
        {
            DateTime giveUpAt = DateTime.UtcNow + expiry;
            // LockTake sets the key only if it is absent, with expiry as its lifetime. The same
            // expiry also bounds the waiting: with 5 seconds, the key is polled about every 50 ms,
            // roughly 100 times, before false is returned.
            while (!Database.LockTake(key, mLockToken, expiry))
            {
                if (DateTime.UtcNow > giveUpAt)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public static bool ReleaseKeyBasedLock(string key)
        {
            return Database.LockRelease(key, mLockToken);
        }
    }
}
