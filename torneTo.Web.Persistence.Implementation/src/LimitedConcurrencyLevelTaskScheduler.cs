using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace torneTo.Web.Persistence.Implementation
{
    /// <summary>
    /// Task scheduler that runs its queued tasks on the thread pool with at most the given number
    /// running at once; with 1 the tasks run one after another in queue order.
    /// </summary>
    internal class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> mTasks = new LinkedList<Task>();
        private readonly int mMaxDegreeOfParallelism;
        private int mRunningWorkers = 0;

        internal LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            mMaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel => mMaxDegreeOfParallelism;

        protected override void QueueTask(Task task)
        {
            lock (mTasks)
            {
                mTasks.AddLast(task);
                if (mRunningWorkers < mMaxDegreeOfParallelism)
                {
                    mRunningWorkers++;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
                }
            }
        }

        private void RunQueuedTasks()
        {
            while (true)
            {
                Task task;
                lock (mTasks)
                {
                    if (mTasks.Count == 0)
                    {
                        mRunningWorkers--;
                        return;
                    }
                    task = mTasks.First.Value;
                    mTasks.RemoveFirst();
                }
                TryExecuteTask(task);
            }
        }

        // Inline execution would bypass the queue order, so it is never done.
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

        protected override bool TryDequeue(Task task)
        {
            lock (mTasks) return mTasks.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (mTasks) return mTasks.ToArray();
        }
    }
}
