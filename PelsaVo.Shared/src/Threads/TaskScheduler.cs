/*
 * Abstract base for schedulers that run tasks one after another. It declares the queue operations
 * a derived class must implement and owns the two events, which the derived class raises through
 * the On methods around each task. ExecutingTask has a protected setter, so only the derived class
 * marks which task is running. Both events are plain EventHandler, so subscribers receive
 * EventArgs and cast it to TaskEventArgs or TaskCompletedEventArgs to reach the task.
 */
using System;
using System.Collections.Generic;

namespace PelsaVo.Shared.Threads
{
    /// <summary>
    /// Представляет базовый класс последовательного планировщика задач.
    /// </summary>
    public abstract class TaskScheduler : DisposableObject
    {
        #region NextTaskExecuting

        /// <summary>
        /// Вызывается перед тем, как задача начнёт выполняться.
        /// </summary>
        public event EventHandler NextTaskExecuting;

        /// <summary>
        /// При переопределении в производном классе
        /// вызывает событие <see cref="NextTaskExecuting" />.
        /// </summary>
        /// <param name="task">Задача.</param>
        protected virtual void OnNextTaskExecuting(ITask task)
        {
            // Virtual so a derived class can add work before the event is raised. Wrapping a null
            // task throws ArgumentNullException from the TaskEventArgs constructor.
            RaiseNextTaskExecutingEvent(new TaskEventArgs(task));
        }

        /// <summary>
        /// Вызывает событие <see cref="NextTaskExecuting" />.
        /// </summary>
        /// <param name="args">Аргументы события.</param>
        protected void RaiseNextTaskExecutingEvent(TaskEventArgs args)
        {
            // The argument check comes before the subscriber check, so null throws even when no
            // handler is attached.
            if (args == null) { throw new ArgumentNullException(); }
            if (NextTaskExecuting != null)
            {
                // Handlers run synchronously on the caller's thread, which in
                // ThreadingTaskScheduler is the worker, so the task does not start until every
                // handler returns.
                NextTaskExecuting(this, args);
            }
        }

        #endregion

        #region TaskCompleted

        /// <summary>
        /// Возникает сразу после выполнения(завершения) задачи.
        /// </summary>
        public event EventHandler TaskCompleted;
        
        /// <summary>
        /// При переопределении в производном классе
        /// вызывает событие <see cref="TaskCompleted" />.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <param name="exception">
        /// Исключение, возникшее при выполнении задачи.
        /// <note><paramref name="exception" /> может принимать
        /// значение null, которое свидетельствует о том,
        /// что задача выполнилась без ошибок.</note>
        /// </param>
        protected virtual void OnTaskCompleted(ITask task,
            Exception exception = null)
        {
            RaiseTaskCompletedEvent(new TaskCompletedEventArgs(task, exception));
        }

        /// <summary>
        /// Вызывает событие <see cref="TaskCompleted" />.
        /// </summary>
        /// <param name="args">Аргументы события.</param>
        protected void RaiseTaskCompletedEvent(TaskCompletedEventArgs args)
        {
            // As with NextTaskExecuting, a null argument throws whether or not anyone listens.
            if (args == null)
            {
                throw new ArgumentNullException();
            }

            if (TaskCompleted != null)
            {
                // Also synchronous. In ThreadingTaskScheduler it runs on the worker after the task
                // has already been removed from the queue.
                TaskCompleted(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Добавляет новую задачу в список планируемых.
        /// </summary>
        /// <param name="task">Задача.</param>
        public abstract void Add(ITask task);

        /// <summary>
        /// Удаляет задачу из списка.
        /// </summary>
        /// <param name="task">Задача, которую необходимо удалить.</param>
        public abstract bool Remove(ITask task);

        /// <summary>
        /// Определяет находится ли задача <paramref name="task"/>
        /// в списке задач.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <returns>
        /// <b>true</b> - задача <paramref name="task"/> находится в списке задач;
        /// <b>false</b> - задачи <paramref name="task"/> в списке нет.
        /// </returns>
        public abstract bool Contains(ITask task);

        /// <summary>
        /// Возвращает значение, определяющее
        /// есть ли в этой очереди незаконченные задачи.
        /// </summary>
        public abstract bool HasTasks { get; }
        
        /// <summary>
        /// Возвращает текущую обрабатываемую задачу.
        /// </summary>
        public ITask ExecutingTask { get; protected set; }
        
        /// <summary>
        /// Возвращает количество задач в очереди на выполнение.
        /// </summary>
        public abstract int TasksCount { get; }

        /// <summary>
        /// Возвращает итератор для текущего экземпляра планировщика.
        /// </summary>
        public abstract IEnumerable<ITask> Tasks { get; }
    }
}
