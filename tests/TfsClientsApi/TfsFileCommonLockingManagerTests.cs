/*
 * Checks per-user file locks kept in Redis. Each test creates a Probe through
 * SettingsDomain.Create with RedisConnectionString set to a local Redis on port 6379. The probe
 * drives lock managers for "alice" and "bob" on one project URI and joins their answers with "|",
 * so a single string comparison checks the whole sequence in order. Every test passes a fresh
 * "proj-" plus Guid URI, so locks left by other tests or earlier runs never share a project with
 * it.
 */
using System;
using Integration.TFS.Utility;
using torneTo.Tests.Common;
using Xunit;

namespace torneTo.Tests.TfsClientsApi
{
    /// <summary>File locks kept in the redis-server that the RedisConnectionString setting names.</summary>
    public class TfsFileCommonLockingManagerTests
    {
        /// <summary>
        /// Derives from MarshalByRefObject so it can be called across the domain
        /// SettingsDomain.Create sets up. Only strings come back from its methods.
        /// </summary>
        public class Probe : MarshalByRefObject
        {
            /// <summary>
            /// Expected "True|True|False|False|alice|True|False": alice's lock succeeds. Bob's
            /// IsFileLocked answers True with false as its second argument and False with true.
            /// Bob's release fails and alice stays owner. Alice's own release succeeds, and the
            /// file then reads as unlocked.
            /// </summary>
            public string LockAsAliceThenTryAsBob(string projectUri)
            {
                var alice = new TfsFileCommonLockingManager("alice", projectUri, "Team", "Proj");
                var bob = new TfsFileCommonLockingManager("bob", projectUri, "Team", "Proj");
                bool locked = alice.LockFile("$/Proj/a.smd");
                return string.Join("|", locked, bob.IsFileLocked("$/Proj/a.smd", false), bob.IsFileLocked("$/Proj/a.smd", true),
                    bob.ReleaseFile("$/Proj/a.smd"), bob.GetLockOwner("$/Proj/a.smd"), alice.ReleaseFile("$/Proj/a.smd"), alice.IsFileLocked("$/Proj/a.smd", false));
            }

            /// <summary>
            /// Bob holds a.smd while alice locks b.smd and c.smd. ReleaseFiles must free both of
            /// alice's files and leave bob's lock and ownership untouched, giving
            /// "True|False|False|bob".
            /// </summary>
            public string LockAsBobThenTwoAsAliceAndReleaseAlicesTogether(string projectUri)
            {
                var alice = new TfsFileCommonLockingManager("alice", projectUri, "Team", "Proj");
                var bob = new TfsFileCommonLockingManager("bob", projectUri, "Team", "Proj");
                bob.LockFile("$/proj/a.smd");
                alice.LockFile("$/proj/b.smd");
                alice.LockFile("$/proj/c.smd");
                return string.Join("|", alice.ReleaseFiles(new[] { "$/proj/b.smd", "$/proj/c.smd" }), alice.IsFileLocked("$/proj/b.smd", false),
                    alice.IsFileLocked("$/proj/c.smd", false), bob.GetLockOwner("$/proj/a.smd"));
            }

            /// <summary>
            /// The paths keep capitals ("Proj", "Docs", "B"), unlike the lower-case paths above.
            /// Releasing the pair together must still find and free both locks.
            /// </summary>
            public string LockTwoMixedCaseAndReleaseThemTogether(string projectUri)
            {
                var alice = new TfsFileCommonLockingManager("alice", projectUri, "Team", "Proj");
                alice.LockFile("$/Proj/Docs/B.smd");
                alice.LockFile("$/Proj/Docs/C.smd");
                return string.Join("|", alice.ReleaseFiles(new[] { "$/Proj/Docs/B.smd", "$/Proj/Docs/C.smd" }), alice.IsFileLocked("$/Proj/Docs/B.smd", false),
                    alice.IsFileLocked("$/Proj/Docs/C.smd", false));
            }

            /// <summary>
            /// Expected "False|True|bob": alice cannot take bob's file, bob locking his own file
            /// again answers True, and the owner is still bob afterwards.
            /// </summary>
            public string LockAsBobThenLockAsAlice(string projectUri)
            {
                var alice = new TfsFileCommonLockingManager("alice", projectUri, "Team", "Proj");
                var bob = new TfsFileCommonLockingManager("bob", projectUri, "Team", "Proj");
                bob.LockFile("$/Proj/a.smd");
                return string.Join("|", alice.LockFile("$/Proj/a.smd"), bob.LockFile("$/Proj/a.smd"), alice.GetLockOwner("$/Proj/a.smd"));
            }
        }

        [Fact]
        public void OnlyTheOwnerReleasesALock()
        {
            var probe = SettingsDomain.Create<Probe>("RedisConnectionString", "127.0.0.1:6379");

            // Each "|" field is one answer from the probe, in the order LockAsAliceThenTryAsBob
            // joins them.
            Assert.Equal("True|True|False|False|alice|True|False", probe.LockAsAliceThenTryAsBob("proj-" + Guid.NewGuid()));
        }

        [Fact]
        public void AUsersLocksAreReleasedTogetherBehindAnotherUsersLock()
        {
            var probe = SettingsDomain.Create<Probe>("RedisConnectionString", "127.0.0.1:6379");

            // The release answers True, both of alice's files read unlocked, and a.smd still
            // belongs to bob.
            Assert.Equal("True|False|False|bob", probe.LockAsBobThenTwoAsAliceAndReleaseAlicesTogether("proj-" + Guid.NewGuid()));
        }

        [Fact]
        public void MixedCaseLocksAreReleasedTogether()
        {
            var probe = SettingsDomain.Create<Probe>("RedisConnectionString", "127.0.0.1:6379");

            Assert.Equal("True|False|False", probe.LockTwoMixedCaseAndReleaseThemTogether("proj-" + Guid.NewGuid()));
        }

        [Fact]
        public void AFileAnotherUserHoldsIsNotLockedForTheCurrentUser()
        {
            var probe = SettingsDomain.Create<Probe>("RedisConnectionString", "127.0.0.1:6379");

            // The first False is alice's LockFile on the file bob already holds.
            Assert.Equal("False|True|bob", probe.LockAsBobThenLockAsAlice("proj-" + Guid.NewGuid()));
        }
    }
}
