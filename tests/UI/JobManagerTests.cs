/*
 * Tests background jobs. One test runs JobController.StartJobProcess in a settings domain whose
 * ServiceAddress is port 1, where nothing answers, and checks that a failed result still lands in
 * the Redis cache. The others drive JobManager directly with jobs blocked on a
 * ManualResetEventSlim, so their state can be read while they run. Each of those tests sets the
 * event in the end so no worker stays blocked.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Utilities;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>A job run as JobController runs it, in a domain whose services are not answering.</summary>
    public class JobOfServicesDown : MarshalByRefObject
    {
        public string CachedStatus()
        {
            string jobGuid = Guid.NewGuid().ToString();
            // Port 1 on the loopback has no listener, so the job's service call fails.
            new JobController().StartJobProcess("{}", "http://127.0.0.1:1/Services/ResourceService.svc/resources/delete", "token", "torneToWebSmartNote", "Delete", jobGuid);
            // The result is read back under the job guid followed by " : JobOperationResult".
            string cached = RedisHelper.LoadFromCache(jobGuid + " : JobOperationResult");
            // A missing entry gives null, so the assert reports "no result cached" rather than
            // throwing while parsing.
            return cached == null ? null : JsonConvert.DeserializeObject<JobMessageResult>(cached).OperationStatus;
        }
    }

    public class JobManagerTests
    {
        /// <summary>The watcher tells the browser of a job only through its cached result, so a failed call must leave one.</summary>
        [Fact]
        public void AJobWhoseServicesDoNotAnswerLeavesAFailedResult()
        {
            Assert.Equal("Failed", Common.SettingsDomain.Create<JobOfServicesDown>("ServiceAddress", "http://127.0.0.1:1").CachedStatus());
        }

        [Fact]
        public void AStartedJobIsReadThenCancelled()
        {
            var release = new ManualResetEventSlim();
            string jobId = JobManager.Add(() => release.Wait());
            try
            {
                // Add can return before the job runs, so the test waits up to five seconds for
                // Processing.
                SpinWait.SpinUntil(() => JobManager.GetJobState(jobId) == JobStates.Processing, 5000);
                Assert.Equal(JobStates.Processing, JobManager.GetJobState(jobId));

                // Deleting a running job answers True and removes it; deleting the same id again
                // answers False.
                Assert.True(JobManager.DeleteJob(jobId));

                Assert.Equal(JobStates.NotFound, JobManager.GetJobState(jobId));
                Assert.False(JobManager.DeleteJob(jobId));
            }
            finally
            {
                // Releases the job's delegate so its thread can end even after the job was
                // deleted.
                release.Set();
            }
        }

        [Fact]
        public void AWaitOnAJobWaitingForItsParentEndsOnceTheJobHasRun()
        {
            var release = new ManualResetEventSlim();
            string parentJobId = JobManager.Add(() => release.Wait());
            // The child names the parent, and both wait on the same event, which Task.Delay sets
            // after about 500 ms.
            string jobId = JobManager.Add(parentJobId, () => release.Wait());
            System.Threading.Tasks.Task.Delay(500).ContinueWith(_ => release.Set());

            // WaitWhileSucceeded must return once the child has run after its parent, with
            // Succeeded, instead of waiting forever.
            Assert.Equal(JobStates.Succeeded, JobManager.WaitWhileSucceeded(jobId));
        }

        [Fact]
        public void AWatcherOfACancelledJobEnds()
        {
            var release = new ManualResetEventSlim();
            string jobId = JobManager.Add(() => release.Wait());
            try
            {
                SpinWait.SpinUntil(() => JobManager.GetJobState(jobId) == JobStates.Processing, 5000);
                JobManager.DeleteJob(jobId);

                // Waiting on a deleted job ends with NotFound rather than blocking.
                Assert.Equal(JobStates.NotFound, JobManager.WaitWhileSucceeded(jobId));
            }
            finally
            {
                release.Set();
            }
        }
    }
}
