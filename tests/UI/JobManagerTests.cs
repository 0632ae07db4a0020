using System.Threading;
using torneTo.Web.UI.Utilities;
using Xunit;

namespace torneTo.Tests.UI
{
    public class JobManagerTests
    {
        [Fact]
        public void AStartedJobIsReadThenCancelled()
        {
            var release = new ManualResetEventSlim();
            string jobId = JobManager.Add(() => release.Wait());
            try
            {
                SpinWait.SpinUntil(() => JobManager.GetJobState(jobId) == JobStates.Processing, 5000);
                Assert.Equal(JobStates.Processing, JobManager.GetJobState(jobId));

                Assert.True(JobManager.DeleteJob(jobId));

                Assert.Equal(JobStates.NotFound, JobManager.GetJobState(jobId));
                Assert.False(JobManager.DeleteJob(jobId));
            }
            finally
            {
                release.Set();
            }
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

                Assert.Equal(JobStates.NotFound, JobManager.WaitWhileSucceeded(jobId));
            }
            finally
            {
                release.Set();
            }
        }
    }
}
