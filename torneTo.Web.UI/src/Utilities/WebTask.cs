/*
 * Runs background jobs in process on the thread pool and tracks them in one static
 * ConcurrentDictionary keyed by job id, which holds each job's info and Task. Every public entry
 * point goes through Start, which records the job as Queued or WaitingForParentTask. The task it
 * starts waits for any parent, sets Processing, runs the work and ends in Succeeded or Error. Run
 * compiles and invokes the method call first and the success call only if the method call did not
 * throw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Utilities
{
    /// <summary>
    /// One background job as JobManager lists it.
    /// </summary>
    public class WebTaskInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public JobStates State { get; set; }
        public DateTime CreatedOn { get; set; }
        public Guid? ParentId { get; set; }
    }

    /// <summary>
    /// The in-process job runner behind JobManager: a job runs a method call on the thread pool, then its
    /// success call; a pool runs several with limited parallelism; a continuation waits for its parent job.
    /// </summary>
    public static class WebTask
    {
        private static readonly ConcurrentDictionary<Guid, Tuple<WebTaskInfo, Task>> Jobs = new ConcurrentDictionary<Guid, Tuple<WebTaskInfo, Task>>();

        public static Guid Add(Expression<Action> methodCall, Expression<Action> onSuccess)
        {
            return Start(methodCall, null, () => Run(methodCall, onSuccess));
        }

        public static Guid RunJobPool(Dictionary<Expression<Action>, Expression<Action>> methodCallsSuccessCalls, int maxDegreeOfParallelism)
        {
            var calls = methodCallsSuccessCalls.ToList();
            // A pool is one job named after its first call. Zero or a negative limit becomes -1,
            // meaning no limit. If any call throws, Parallel.ForEach throws and the whole job ends
            // in Error.
            return Start(calls.Count > 0 ? calls[0].Key : null, null, () => Parallel.ForEach(calls,
                new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism > 0 ? maxDegreeOfParallelism : -1 },
                call => Run(call.Key, call.Value)));
        }

        public static Guid ContinueAfter(Guid parentJobId, Expression<Action> methodCall, Expression<Action> onSuccess)
        {
            Tuple<WebTaskInfo, Task> parent;
            if (!Jobs.TryGetValue(parentJobId, out parent))
                throw new ArgumentException("No job " + parentJobId);
            // An unknown parent id throws at once. A parent that ended in Error still lets this
            // job run, because the parent task catches its own exceptions.
            return Start(methodCall, parentJobId, () => Run(methodCall, onSuccess), parent.Item2);
        }

        public static JobStates GetStatus(Guid jobId)
        {
            Tuple<WebTaskInfo, Task> job;
            return Jobs.TryGetValue(jobId, out job) ? job.Item1.State : JobStates.NotFound;
        }

        public static bool RemoveJobFromPool(string jobId)
        {
            Tuple<WebTaskInfo, Task> job;
            // A job id that is not in Guid format makes the Guid constructor throw; removing a job
            // does not stop it.
            return Jobs.TryRemove(new Guid(jobId), out job);
        }

        public static IList<WebTaskInfo> GetWebTasks()
        {
            return Jobs.Values.Select(j => j.Item1).OrderBy(j => j.CreatedOn).ToList();
        }

        private static Guid Start(Expression<Action> methodCall, Guid? parentId, Action work, Task parent = null)
        {
            var info = new WebTaskInfo
            {
                Id = Guid.NewGuid(),
                Name = (methodCall?.Body as MethodCallExpression)?.Method.Name,
                State = parent == null ? JobStates.Queued : JobStates.WaitingForParentTask,
                CreatedOn = DateTime.UtcNow,
                ParentId = parentId
            };
            var task = new Task(() =>
            {
                parent?.Wait();
                info.State = JobStates.Processing;
                try
                {
                    work();
                    info.State = JobStates.Succeeded;
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    info.State = JobStates.Error;
                }
            });
            // The job is recorded before it starts, so GetStatus finds it as soon as its id is
            // returned.
            Jobs[info.Id] = Tuple.Create(info, task);
            task.Start();
            return info.Id;
        }

        private static void Run(Expression<Action> methodCall, Expression<Action> onSuccess)
        {
            methodCall.Compile()();
            onSuccess?.Compile()();
        }
    }
}
