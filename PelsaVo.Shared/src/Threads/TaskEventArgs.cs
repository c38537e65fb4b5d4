/*
 * Event data carrying the task an event refers to; TaskScheduler raises NextTaskExecuting with it
 * before each task runs.
 */
using System;

namespace PelsaVo.Shared.Threads
{
    /// <summary>
    /// Представляет аргументы события, связанные с задачей.
    /// </summary>
    public class TaskEventArgs : EventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TaskEventArgs" />
        /// с указанием задачи.
        /// </summary>
        /// <param name="task">Задача, связанная с событием.</param>
        /// <exception cref="ArgumentNullException">
        /// Параметр <paramref name="task" /> принимает значение null.
        /// </exception>
        public TaskEventArgs(ITask task)
        {
            // A null task is rejected here, so handlers can read Task without checking it.
            if (task == null) { throw new ArgumentNullException(); }
            Task = task;
        }

        /// <summary>
        /// Задача.
        /// </summary>
        public ITask Task { get; private set; }
    }
}
