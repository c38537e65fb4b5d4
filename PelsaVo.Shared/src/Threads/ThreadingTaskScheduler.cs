/*
 * Runs queued tasks first-in first-out on one dedicated thread started by the constructor. Add
 * appends to a linked list under the synchronizer's lock and sets a manual-reset event. The worker
 * waits on that event, peeks at the head under the lock, runs it outside the lock, and only then
 * removes it, so a running task still counts in Contains, HasTasks and TasksCount. The event stays
 * signalled while work remains and is reset only when the worker finds the list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PelsaVo.Shared.Threads
{
    /// <summary>
    /// Класс, представляющий последовательный планировщик задач,
    /// основанный на основе класса <see cref="Thread"/>.
    /// </summary>
    public class ThreadingTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Рабочий поток.
        /// </summary>
        private Thread _worker;

        /// <summary>
        /// Приоритет рабочего потока.
        /// </summary>
        private ThreadPriority _ThreadPriority;

        /// <summary>
        /// Синхронизатор списка задач.
        /// </summary>
        private Synchronizer<LinkedList<ITask>> _syncTaskQueue;

        /// <summary>
        /// Событие, сигнализирующее о новых задачах.
        /// </summary>
        private ManualResetEvent _newTaskAvailableEvent;
        
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ThreadingTaskScheduler" />.
        /// </summary>
        public ThreadingTaskScheduler()
        {
            _worker = null;
            _ThreadPriority = ThreadPriority.Normal;
            _syncTaskQueue = new Synchronizer<LinkedList<ITask>>(new LinkedList<ITask>());
            _newTaskAvailableEvent = new ManualResetEvent(false);
            // The worker starts with the scheduler. IsBackground is left at its default, so it is
            // a foreground thread and keeps the process alive until Dispose aborts it.
            CreateWorker();
            _worker.Start();
        }

        /// <summary>
        /// Добавляет новую задачу в список планируемых.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="task"/> равна <b>null</b>.
        /// </exception>
        public override void Add(ITask task)
        {
            if (task == null) { throw new ArgumentNullException(); }
            lock (_syncTaskQueue.SyncRoot)
            {
                // Appended at the tail while the worker only reads the head, which gives first-in
                // first-out order.
                _syncTaskQueue.ProtectedObject.AddLast(task);
            }
            // Signalled after the lock is released. The event is manual-reset, so extra Sets while
            // the worker is busy are harmless; it keeps looping until it sees an empty list.
            _newTaskAvailableEvent.Set();
        }

        /// <summary>
        /// Удаляет задачу из списка.
        /// </summary>
        /// <param name="task">Задача, которую необходимо удалить.</param>
        public override bool Remove(ITask task)
        {
            lock (_syncTaskQueue.SyncRoot)
            {
                if (CanRemove(task))
                {
                    // DoRemove locks SyncRoot again; Monitor locks are re-entrant, so the nested
                    // lock on the same thread does not block.
                    DoRemove(task);
                    // This only wakes the worker, which resets the event itself if the list is now
                    // empty.
                    _newTaskAvailableEvent.Set();
                    return true;
                }
            }
            // Reached for a null task, a task not in the list, or the task currently marked as
            // executing.
            return false;
        }

        /// <summary>
        /// Определяет, возможно ли удалить задачу из списка задач.
        /// </summary>
        /// <param name="task">Удаляемая задача.</param>
        /// <returns>
        /// <b>true</b> - возможно удалить задачу <paramref name="task"/>
        /// из списка задач;
        /// <b>false</b> - невозможно удалить задачу <paramref name="task"/>
        /// из списка задач.
        /// </returns>
        private bool CanRemove(ITask task)
        {
            // A running task stays in the list until it finishes, so the ExecutingTask comparison
            // is what stops Remove from deleting it mid-run.
            return task != null && _syncTaskQueue.ProtectedObject.Contains(task) &&
                   ExecutingTask != task;
        }

        /// <summary>
        /// Выполняет удаление задачи из списка.
        /// </summary>
        /// <param name="task">Удаляемая задача.</param>
        /// <returns>
        /// <b>true</b> - операция удаления выполнена успешно;
        /// <b>false</b> - операция удаления завершилась неудачей,
        /// поскольку не смогли удалить задачу.
        /// </returns>
        private bool DoRemove(ITask task)
        {
            lock (_syncTaskQueue.SyncRoot)
            {
                LinkedList<ITask> tasks = _syncTaskQueue.ProtectedObject;
                // LinkedList.Remove deletes only the first matching node. A task added twice
                // therefore stays queued once more and runs twice.
                if (tasks.Remove(task))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Выполняет указанную задачу.
        /// </summary>
        /// <param name="task">Выполняемая задача.</param>
        protected virtual void ExecuteTask(ITask task)
        {
            // Set before Execute so that CanRemove refuses this task while it runs. The worker
            // already sets it under the lock when it peeks the head.
            ExecutingTask = task;
            task.Execute();
        }

        /// <summary>
        /// Метод создания нового рабочего потока.
        /// </summary>
        private void CreateWorker()
        {
            _worker = new Thread(DoWork);
            _worker.Priority = _ThreadPriority;
        }

        /// <summary>
        /// Обеспечивает функционирование цикла, обрабатывающего
        /// задачи планировщика.
        /// </summary>
        private void DoWork()
        {
            ITask task = null;
            while (true)
            {
                // Blocks only while the event is reset; while it is set, the loop goes straight to
                // the next peek.
                _newTaskAvailableEvent.WaitOne();
                lock (_syncTaskQueue.SyncRoot)
                {
                    LinkedList<ITask> tasks = _syncTaskQueue.ProtectedObject;
                    // Peek only: the head stays in the list while it runs. On an empty list
                    // FirstOrDefault yields null, which leads to the Reset below.
                    task = tasks.FirstOrDefault();
                    ExecutingTask = task;
                }
                if (task != null)
                {
                    OnNextTaskExecuting(task);
                    Exception Ex = null;
                    try
                    {
                        try
                        {
                            ExecuteTask(task);
                        }
                        finally
                        {
                            // The finally block clears the running mark and removes the task even
                            // when Execute throws, so a failing task is not run again.
                            ExecutingTask = null;
                            DoRemove(task);
                        }
                    }
                    catch (Exception Ex2)
                    {
                        // Catching here keeps the loop alive for the next task; the exception is
                        // passed on, and null means success.
                        Ex = Ex2;
                    }
                    OnTaskCompleted(task, Ex);
                }
                else
                {
                    // Reset only after a peek found nothing; the next Add or Remove sets the event
                    // again.
                    _newTaskAvailableEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Определяет находится ли задача <paramref name="task"/>
        /// в списке задач.
        /// </summary>
        /// <param name="task">Задача.</param>
        /// <returns>
        /// <b>true</b> - задача <paramref name="task"/> находится в списке задач;
        /// <b>false</b> - задачи <paramref name="task"/> в списке нет.
        /// </returns>
        public override bool Contains(ITask task)
        {
            lock (_syncTaskQueue.SyncRoot)
            {
                // Also true for the task that is running, since it stays in the list until it
                // finishes.
                return _syncTaskQueue.ProtectedObject.Contains(task);
            }
        }

        /// <summary>
        /// Освобождает используемые ресурсы.
        /// </summary>
        /// <param name="disposing">Освобождает управляемые и неуправляемые
        /// ресурсы текущего объекта.</param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) { return; }
            // Abort raises ThreadAbortException on the worker, interrupting the wait or a running
            // task. Join then waits for the thread to end before the queue is disposed.
            _worker.Abort();
            _worker.Join();
            _newTaskAvailableEvent.Close();
            // LinkedList is not IDisposable, so this only marks the synchronizer disposed and
            // releases its references.
            _syncTaskQueue.Dispose();

            if (disposing)
            {
                _worker = null;
                _syncTaskQueue = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Получает значение, определяющее
        /// есть ли в этой очереди незаконченные задачи.
        /// </summary>
        public override bool HasTasks
        {
            get
            {
                lock (_syncTaskQueue.SyncRoot)
                {
                    // Counts the running task, so HasTasks stays true until the last task has
                    // finished and been removed.
                    return _syncTaskQueue.ProtectedObject.Any();
                }
            }
        }

        /// <summary>
        /// Получает или задаёт приоритет рабочего потока.
        /// </summary>
        public ThreadPriority ThreadPriority
        {
            get
            {
                return _ThreadPriority;
            }
            set
            {
                _ThreadPriority = value;
                ChangeWorkerPriority();
            }
        }

        /// <summary>
        /// Изменяет приоритет рабочего потока на вновь присвоенный.
        /// </summary>
        private void ChangeWorkerPriority()
        {
            if (_worker != null)
            {
                try
                {
                    // Setting the priority of a thread that has already ended throws
                    // ThreadStateException; that case is ignored, and the value is only stored.
                    _worker.Priority = _ThreadPriority;
                }
                catch (ThreadStateException)
                {
                }
            }
        }

        /// <summary>
        /// Получает количество задач в списке.
        /// </summary>
        public override int TasksCount
        {
            get
            {
                lock (_syncTaskQueue.SyncRoot)
                {
                    return _syncTaskQueue.ProtectedObject.Count;
                }
            }
        }

        /// <summary>
        /// Возвращает итератор по задачам.
        /// </summary>
        public override IEnumerable<ITask> Tasks
        {
            get
            {
                // Being an iterator, this takes the lock on the first MoveNext and holds it across
                // every yield until enumeration ends or the enumerator is disposed. Add, Remove
                // and the worker wait meanwhile, so enumerate on one thread and finish promptly.
                lock (_syncTaskQueue.SyncRoot)
                {
                    foreach (ITask task in _syncTaskQueue.ProtectedObject)
                    {
                        yield return task;
                        continue;
                    }
                }
            }
        }
    }
}
