/*
 * Static wrappers that pass background jobs to WebTask: they queue a job, queue one after a parent
 * job, run a pool of jobs, read a job's state, remove jobs and list them. Each job id travels as a
 * string, and methods that take an id parse it with new Guid, which throws on null or badly formed
 * text. Nearly every wrapper catches exceptions, logs them through DebugLogger and returns a
 * fallback value instead of throwing: null for ids, false for removals, Error for states.
 * WaitWhileSucceeded builds on GetJobState, polling it until the job reaches a final state.
 */
using torneTo.Web.Common;
using System;
using log4net;
using Microsoft.Azure;
using System.Collections.Concurrent;
using StackExchange.Redis;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading;

namespace torneTo.Web.UI.Utilities
{
    public sealed class JobManager
    {
        #region Methods
        #region HANGFIRE
        /// <summary>
        /// Queues methodCall with an optional onSuccess expression and returns the new job id as
        /// text, or null if WebTask throws.
        /// </summary>
        public static string Add(Expression<Action> methodCall, Expression<Action> onSuccess = null)
        {
            string jobId = null;
            try
            {
                jobId = WebTask.Add(methodCall, onSuccess).ToString();
             }
            catch (Exception ex) { DebugLogger.LogError(ex); }
            return jobId;
        }

        /// <summary>
        /// Each dictionary key is a job expression and its value is the expression paired with it;
        /// the pool's id comes back as text, or null when the call fails.
        /// </summary>
        public static string RunJobPool(Dictionary<Expression<Action>, Expression<Action>> methodCallsSuccessCalls, int maxDegreeOfParallelism)
        {
            DebugLogger.LogStart("JobManager", "RunJobPool");
            string jobId = null;
            try
            { 
                jobId = WebTask.RunJobPool(methodCallsSuccessCalls, maxDegreeOfParallelism).ToString();
            }
            catch (Exception ex) { DebugLogger.LogError(ex); }
            DebugLogger.LogEnd("JobManager", "RunJobPool");
            return jobId;
        }

        public static string Add(string parentJobId, Expression<Action> methodCall)
        {
            DebugLogger.LogStart("JobManager", "Add");
            string jobId = null;
            try
            {
                // A parentJobId that is not a valid Guid throws here and is caught, so the caller
                // gets null instead of a continuation id.
                jobId = WebTask.ContinueAfter(new Guid(parentJobId), methodCall, null).ToString();
             }
            catch (Exception ex) { DebugLogger.LogError(ex); }
            DebugLogger.LogEnd("JobManager", "Add");
            return jobId;
        }

        public static bool ReProcess(string jobId)
        {
            DebugLogger.LogStart("JobManager", "ReProcess");
            bool jobStatus = false;
            GetJobState(jobId);
            DebugLogger.LogEnd("JobManager", "ReProcess");
            return jobStatus;
        }

        public static JobStates GetJobState(string jobId)
        {
            return GetJobStateCore(jobId);
        }

        /// <summary>
        /// Never throws: a bad or null id, or a WebTask failure, yields JobStates.Error, so callers
        /// can tell a broken lookup from a NotFound answer.
        /// </summary>
        public static JobStates GetJobStateCore(string jobId)
        {
            JobStates jobState = JobStates.NotFound;
            try
            {
                jobState = WebTask.GetStatus(new Guid(jobId));
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                jobState = JobStates.Error;
            }
            return jobState;
        }

        public static bool DeleteJobPoolCore(string jobId)
        {
            DebugLogger.LogStart("JobManager", "DeleteJobPoolCore");
            bool isJobRemoved = false;
            try
            {
                isJobRemoved = WebTask.RemoveJobFromPool(jobId);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("JobManager", "DeleteJobPoolCore");
            return isJobRemoved;
        }

        public static bool DeleteJob(string jobId)
        {
            DebugLogger.LogStart("JobManager", "DeleteJob");
            bool isJobDeleted = false;
            // The state is read before the try block, and GetJobState catches its own exceptions,
            // so this lookup cannot skip the logging below.
            JobStates jobState = GetJobState(jobId);
            try
            {
                // Removal is tried for every state except NotFound, including Error, so an id that
                // failed to parse still reaches RemoveJobFromPool.
                if (jobState != JobStates.NotFound)
                {
                    isJobDeleted = WebTask.RemoveJobFromPool(jobId);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("JobManager", "DeleteJob");
            return isJobDeleted;
        }

        public static bool DeleteJobPool(string jobId)
        {
            DebugLogger.LogStart("JobManager", "DeleteJobPool");
            // The try/catch lives in DeleteJobPoolCore, so this returns false rather than throwing
            // when removal fails.
            bool isJobPoolRemoved = DeleteJobPoolCore(jobId);
            DebugLogger.LogEnd("JobManager", "DeleteJobPool");
            return isJobPoolRemoved;
        }

        /// <summary>
        /// Blocks the calling thread until the job settles, checking once per second, and returns
        /// the last state it read.
        /// </summary>
        public static JobStates WaitWhileSucceeded(string jobId)
        {
            DebugLogger.LogStart("JobManager", "WaitWhileSucceeded : " + jobId);

            Task<JobStates> jobState = new Task<JobStates>(() =>
            {
                JobStates jobStatus = GetJobState(jobId);
                try
                {
                    // Only these three states start polling; any other first reading, Succeeded
                    // included, is returned at once without waiting.
                    if (jobStatus == JobStates.Queued || jobStatus == JobStates.Processing || jobStatus == JobStates.WaitingForParentTask)
                    {
                        do
                        {
                            jobStatus = GetJobState(jobId);
                            // Error and NotFound end the wait early. The loop otherwise runs until
                            // Succeeded, so a job that stays in any other state keeps this loop
                            // running with no time limit.
                            if (jobStatus == JobStates.Error || jobStatus == JobStates.NotFound)
                            {
                                DebugLogger.LogDebug("WaitWhileSucceeded-JobID : " + jobId + " JobState : " + jobStatus.ToString());
                                return jobStatus;
                            }
                            System.Threading.Thread.Sleep(1000);  // check every second if the job is completed  
                        }
                        while (jobStatus != JobStates.Succeeded);
                        DebugLogger.LogDebug("WaitWhileSucceeded-JobID : " + jobId + " JobState : " + jobStatus.ToString());
                        return jobStatus;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    DebugLogger.LogDebug("WaitWhileSucceeded-Exception-JobId : " + jobId);
                }
                DebugLogger.LogDebug("WaitWhileSucceeded-JobID : " + jobId + " JobState : " + jobStatus.ToString());
                return jobStatus;
            });
            // The task is started and then its Result is read, so the caller waits on the polling
            // loop.
            jobState.Start();
            DebugLogger.LogEnd("JobManager", "WaitWhileSucceeded");

            return jobState.Result;
        }

        /// <summary>
        /// GetAllWebTasks
        /// </summary>
        /// <returns></returns>
        public static IList<WebTaskInfo> GetAllWebTasks()
        {
            DebugLogger.LogStart("JobManager", "GetAllWebTasks");
            // Returns whatever WebTask lists; unlike the other wrappers, no exception is caught
            // here.
            var allWebTasks = WebTask.GetWebTasks();
            DebugLogger.LogEnd("JobManager", "GetAllWebTasks");
            return allWebTasks;
        }
        #endregion HANGFIRE
        #endregion Methods
    }
}
