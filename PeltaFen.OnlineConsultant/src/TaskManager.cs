/*
 * The queue of local database tasks: one worker thread runs them in the order they were added,
 * so writes reach the database in order. CancelTasks drops what has not started yet, and
 * WaitAllTasks blocks until the queue is empty. Dispose stops the worker.
 */
using System.Linq;
using System.Threading;
using PelsaVo.Shared.Threads;

namespace PeltaFen.OnlineConsultant.Db
{
    public class TaskManager : ThreadingTaskScheduler
    {
        /// <summary>
        /// Removes every queued task; the one running now finishes.
        /// </summary>
        public void CancelTasks()
        {
            foreach (ITask task in Tasks.ToArray())
            {
                Remove(task);
            }
        }

        /// <summary>
        /// Returns once no task is queued or running.
        /// </summary>
        public void WaitAllTasks()
        {
            while (HasTasks)
            {
                Thread.Sleep(10);
            }
        }
    }
}
