/*
 * Exercises RedisHelper against a local redis-server from a separate domain whose
 * RedisConnectionString is set. It covers values saved with an expiry, objects stored and then
 * removed, and a key-based lock that a second taker must wait for. Each test uses a fresh GUID
 * key.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Common
{
    /// <summary>Runs against the redis-server of this machine, which the RedisConnectionString setting names.</summary>
    public class RedisHelperTests
    {
        public class Probe : MarshalByRefObject
        {
            /// <summary>
            /// Returns four parts joined by "|": the loaded value, whether the key existed before
            /// expiry, whether it exists after, and whether a load after expiry gives null.
            /// </summary>
            public string SaveLoadExpire(string key)
            {
                RedisHelper.SaveInCache(key, "value", TimeSpan.FromSeconds(6));
                string loaded = RedisHelper.LoadFromCache(key);
                bool existed = RedisHelper.KeyExist(key);
                // Sleeping 6.5 s outlasts the 6 s expiry by half a second, so the key is gone.
                Thread.Sleep(6500);
                return loaded + "|" + existed + "|" + RedisHelper.KeyExist(key) + "|" + (RedisHelper.LoadFromCache(key) == null);
            }

            public int[] SetGetRemove(string key)
            {
                RedisHelper.Set(key, new[] { 1, 2, 3 });
                int[] loaded = RedisHelper.Get<int[]>(key);
                RedisHelper.RemoveFromCache(key);
                // Returns null if the key survived removal, which makes the assert fail.
                return RedisHelper.KeyExist(key) ? null : loaded;
            }

            public long SecondHolderWaitsMs(string key)
            {
                // First take of the lock. A background task releases it after 500 ms, so the
                // second take should block about that long.
                RedisHelper.ApplyKeyBasedLock(key, TimeSpan.FromSeconds(10));
                Task.Run(() => { Thread.Sleep(500); RedisHelper.ReleaseKeyBasedLock(key); });
                var watch = System.Diagnostics.Stopwatch.StartNew();
                bool taken = RedisHelper.ApplyKeyBasedLock(key, TimeSpan.FromSeconds(10));
                RedisHelper.ReleaseKeyBasedLock(key);
                // Returns -1 when the second take reports false.
                return taken ? watch.ElapsedMilliseconds : -1;
            }
        }

        private static Probe NewProbe() => SettingsDomain.Create<Probe>("RedisConnectionString", "127.0.0.1:6379");

        private static string Key() => "torneTo-test-" + Guid.NewGuid();

        [Fact]
        public void SavedValueLoadsUntilItExpires()
        {
            Assert.Equal("value|True|False|True", NewProbe().SaveLoadExpire(Key()));
        }

        [Fact]
        public void ObjectsRoundTripAndRemovedKeysAreGone()
        {
            Assert.Equal(new[] { 1, 2, 3 }, NewProbe().SetGetRemove(Key()));
        }

        [Fact]
        public void LockIsHeldUntilReleased()
        {
            long waited = NewProbe().SecondHolderWaitsMs(Key());

            // The 400 to 5000 ms range leaves slack on both sides of the 500 ms release.
            Assert.InRange(waited, 400, 5000);
        }
    }
}
