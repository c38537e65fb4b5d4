/*
 * Provides an abstract base that runs a subclass's check or install routine in the background,
 * tracks a state value and raises completion, progress and state-change events. Check and Update
 * each start one thread-pool task. That task sets Checking or Updating, calls DoCheck or DoUpdate,
 * turns any exception into a Fault result, sets the state back to Waiting or None, clears the
 * cancel flag, frees the task slot and then raises the completion event. A one-shot timer,
 * re-armed after every tick, runs checks while monitoring is on and the state is Waiting. Check
 * and Update exclude each other, and after disposal most public members throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Threading;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Представляет базовую реализацию проверки и установки обновлений.
    /// </summary>
    public abstract class Updater : IDisposable,  IUpdater
    {
        /// <summary>
        /// Read directly by internal code; the State setter raises StateChanged only when the value
        /// actually changes.
        /// </summary>
        private UpdaterStateType _State;

        /// <summary>
        /// Defaults to one hour. It is used as the due time of a one-shot timer, not as a period,
        /// so each tick must re-arm the timer.
        /// </summary>
        private TimeSpan            _CheckInterval;             // Интервал проверки обновлений
        
        /// <summary>
        /// Created with no due time, so it stays idle until StartMonitoring or the CheckInterval
        /// setter arms it.
        /// </summary>
        private System.Threading.Timer        _checkingTimer;             // Таймер, отвечающий за проведение проверки обновлений

        /// <summary>
        /// Non-null only while a Check or Update task is pending. ContinueWithUpdate clears it
        /// before raising UpdateCompleted, so a handler can start a new operation.
        /// </summary>
        private System.Threading.Tasks.Task   _actionUpdate;              // Операция обновления
        /// <summary>
        /// Guards setting and clearing the install task field.
        /// </summary>
        private object              _actionUpdateLock;          // Объект синхронизации операции

        private System.Threading.Tasks.Task   _actionCheck;               // Операция проверки
        private object              _actionCheckLock;           // Объект синхронизации операции

        /// <summary>
        /// Also true during timer-driven checks, so IsBusy and Cancel see those checks as running.
        /// </summary>
        private bool                _IsBusy;                    // Выполняется метод DoCheck или DoUpdate

        #region Обратные вызовы

        /// <summary>Заключительный обратный вызов для проверки обновлений.</summary>
        private CheckCompletedEventHandler onCheckCompleted;

        /// <summary>
        /// Происходит, когда заканчивается проверка обновлений. Синхронный обработчик события.
        /// </summary>
        public event CheckCompletedEventHandler CheckCompleted
        {
            // Adds a handler without a lock. It combines with a snapshot and retries while
            // CompareExchange finds that another thread replaced the delegate in between. The
            // remove accessor and the other three events use the same loop.
            add { CheckCompletedEventHandler handler; CheckCompletedEventHandler current = onCheckCompleted; do { handler = current; CheckCompletedEventHandler newHandler = (CheckCompletedEventHandler)Delegate.Combine(handler, value); current = System.Threading.Interlocked.CompareExchange<CheckCompletedEventHandler>(ref onCheckCompleted, newHandler, handler); } while ((object)current != (object)handler); }
            remove { CheckCompletedEventHandler handler; CheckCompletedEventHandler current = onCheckCompleted; do { handler = current; CheckCompletedEventHandler newHandler = (CheckCompletedEventHandler)Delegate.Remove(handler, value); current = System.Threading.Interlocked.CompareExchange<CheckCompletedEventHandler>(ref onCheckCompleted, newHandler, handler); } while ((object)current != (object)handler); }
        }

        /// <summary>Заключительный обратный вызов для установки обновлений.</summary>
        private CompletedEventHandler onUpdateCompleted;

        /// <summary>
        /// Происходит, когда заканчивается установка обновлений. Синхронный обработчик события.
        /// </summary>
        public event CompletedEventHandler UpdateCompleted
        {
            add { CompletedEventHandler handler; CompletedEventHandler current = onUpdateCompleted; do { handler = current; CompletedEventHandler newHandler = (CompletedEventHandler)Delegate.Combine(handler, value); current = System.Threading.Interlocked.CompareExchange<CompletedEventHandler>(ref onUpdateCompleted, newHandler, handler); } while ((object)current != (object)handler); }
            remove { CompletedEventHandler handler; CompletedEventHandler current = onUpdateCompleted; do { handler = current; CompletedEventHandler newHandler = (CompletedEventHandler)Delegate.Remove(handler, value); current = System.Threading.Interlocked.CompareExchange<CompletedEventHandler>(ref onUpdateCompleted, newHandler, handler); } while ((object)current != (object)handler); }
        }

        /// <summary>Обратный вызов для отслеживания прогресса установки обновления.</summary>
        private ProgressChangedEventHandler onUpdateProgressChanged;

        /// <summary>
        /// Происходит во время установки обновлений. Синхронный обработчик события.
        /// </summary>
        public event ProgressChangedEventHandler UpdateProgressChanged
        {
            add { ProgressChangedEventHandler handler; ProgressChangedEventHandler current = onUpdateProgressChanged; do { handler = current; ProgressChangedEventHandler newHandler = (ProgressChangedEventHandler)Delegate.Combine(handler, value); current = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref onUpdateProgressChanged, newHandler, handler); } while ((object)current != (object)handler); }
            remove { ProgressChangedEventHandler handler; ProgressChangedEventHandler current = onUpdateProgressChanged; do { handler = current; ProgressChangedEventHandler newHandler = (ProgressChangedEventHandler)Delegate.Remove(handler, value); current = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref onUpdateProgressChanged, newHandler, handler); } while ((object)current != (object)handler); }
        }

        /// <summary>
        /// Вызывает заключительный обратный вызов для проверки обновлений.
        /// </summary>
        /// <param name="args">Данные заключительного события.</param>
        protected virtual void OnCheckCompleted(CheckCompletedEventArgs args)
        {
            // A null argument throws before any handler runs. Because of this, DoCheck must return
            // a non-null result, or the background task ends with ArgumentNullException.
            if (args == null) throw new ArgumentNullException();

            // Handlers run synchronously on the thread that finished the check, which is a
            // thread-pool or timer thread. Handlers that touch UI must switch threads themselves.
            CheckCompletedEventHandler handler = onCheckCompleted;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Вызывает заключительный обратный вызов для установки обновлений.
        /// </summary>
        /// <param name="args">Данные заключительного события.</param>
        protected virtual void OnUpdateCompleted(CompletedEventArgs args)
        {
            if (args == null) throw new ArgumentNullException();

            CompletedEventHandler handler = onUpdateCompleted;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Вызывает обратный вызов для отслеживания прогресса установки обновления.
        /// </summary>
        /// <param name="args">Данные о ходе установки обновления.</param>
        protected virtual void OnUpdateProgressChanged(ProgressChangedEventArgs args)
        {
            // Same rule as the completion callbacks: null arguments throw, and handlers run on the
            // calling thread.
            if (args == null) throw new ArgumentNullException();

            ProgressChangedEventHandler handler = onUpdateProgressChanged;
            if (handler != null) handler(this, args);
        }
        #endregion

        #region События

        /// <summary>Обратный вызов для отслеживания изменений состояний.</summary>
        private EventHandler onStateChanged;

        /// <summary>
        /// Происходит при изменении состояния. Синхронный обработчик события.
        /// </summary>
        public event EventHandler StateChanged
        {
            add { EventHandler handler; EventHandler current = onStateChanged; do { handler = current; EventHandler newHandler = (EventHandler)Delegate.Combine(handler, value); current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref onStateChanged, newHandler, handler); } while ((object)current != (object)handler); }
            remove { EventHandler handler; EventHandler current = onStateChanged; do { handler = current; EventHandler newHandler = (EventHandler)Delegate.Remove(handler, value); current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref onStateChanged, newHandler, handler); } while ((object)current != (object)handler); }
        }
        #endregion

        /// <summary>
        /// Вызывает обратный вызов для отслеживания изменений состояний.
        /// </summary>
        protected virtual void OnStateChanged()
        {
            EventHandler handler = onStateChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #region Свойства

        /// <summary>
        /// Возвращает текущее состояние экземпляра.
        /// </summary>        
        public UpdaterStateType State
        {
            get { CheckDisposed(); return _State; }
            protected set
            {
                // Equal values return early, so repeated sets raise no StateChanged.
                if (value == _State) return;

                _State = value;
                OnStateChanged();
            }
        }

        /// <summary>
        /// Получает или задает значение, которое указывает, отправляет ли экземпляр информацию о ходе выполнения обновления.
        /// </summary>
        public bool ReportsUpdateProgress
        {
            get
            {
                CheckDisposed();
                return _ReportsUpdateProgress;
            }
            set
            {
                CheckDisposed();
                _ReportsUpdateProgress = value;
            }
        }
        private bool _ReportsUpdateProgress;

        /// <summary>
        /// Возвращает значение, которое показывает, запрошена ли отмена выполняемой операции.
        /// </summary>
        public bool CancellationPending
        {
            get { CheckDisposed(); return _CancellationPending; }
            // Cancel sets it to true; the check and update wrappers reset it to false after every
            // operation, whether it succeeded or failed.
            private set { _CancellationPending = value; }
        }
        private bool _CancellationPending;

        /// <summary>
        /// Возвращает или задает периодичность проверки обновлений.
        /// </summary>
        public TimeSpan CheckInterval
        {
            get { CheckDisposed(); return _CheckInterval; }
            set
            {
                CheckDisposed();
                if (value == _CheckInterval) return;
                // Zero and negative intervals are rejected. An unchanged value returns earlier and
                // does not restart the countdown.
                if (value <= TimeSpan.Zero) throw new ArgumentException();

                _CheckInterval = value;
                // Restarts the countdown with the new value. For example, TimeSpan.FromMinutes(30)
                // makes the timer fire 1,800,000 ms from now.
                DoChangeCheckInterval();
            }
        }
        /// <summary>
        /// Вызывает обратный вызов для изменения значения интервала проверки.
        /// </summary>
        protected virtual void DoChangeCheckInterval()
        {
            // Fractional milliseconds are cut off by the cast (1.9 ms becomes 1). If monitoring is
            // off, the callback hits its first guard and does not re-arm.
            _checkingTimer.Change((long)_CheckInterval.TotalMilliseconds, Timeout.Infinite);
        }
        #endregion

        #region Состояние
        protected bool Monitoring { get; private set; }
        /// <summary>
        /// True while a Check or Update task is pending or while any DoCheck or DoUpdate call is
        /// running, including ones started by the timer.
        /// </summary>
        protected bool IsBusy { get { return (_actionUpdate != null || _actionCheck != null || _IsBusy); } }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Updater"/> class.
        /// Создает новый экземпляр класса <see cref="Updater"/>
        /// </summary>
        public Updater()
        {
            _State = UpdaterStateType.None;

            _CheckInterval = new TimeSpan(1, 0, 0);

            // No due time or period yet, so the callback cannot run before monitoring starts.
            _checkingTimer = new System.Threading.Timer(new TimerCallback(checkingTimerCallback));

            _actionUpdate = _actionCheck = null;
            _actionUpdateLock = new object();
            _actionCheckLock = new object();
            _IsBusy = false;

            CancellationPending = false;
            ReportsUpdateProgress = false;
            Monitoring = false;
        }

        /// <summary>
        /// Метод обратного вызова таймера запуска проверки обновлений.
        /// </summary>
        /// <param name="state">Информация о состоянии.</param>
        private void checkingTimerCallback(object state)
        {
            // Returns without re-arming, so the timer of a stopped or disposed instance stays
            // idle.
            if (IsDisposed || Disposing || !Monitoring) return;

            // Runs the check synchronously on the timer thread. If the state is Checking or
            // Updating, or another operation is pending, the tick is skipped, and the re-arm
            // below schedules another attempt.
            System.Threading.Tasks.Task action = null;
            object checkSync = _actionCheckLock, updateSync = _actionUpdateLock;
            if (checkSync != null && updateSync != null)
                lock (checkSync)
                lock (updateSync)
                {
                    if (_State == UpdaterStateType.Waiting && !IsBusy)
                        action = _actionCheck = new System.Threading.Tasks.Task(ContinueWithCheck);
                }
            if (action != null)
                action.RunSynchronously();

            // Re-armed only after any check finishes, so intervals count from the end of the
            // previous check. With a one-hour interval and a five-minute check, ticks are about 65
            // minutes apart.
            if (!IsDisposed && !Disposing)
                _checkingTimer.Change((long)_CheckInterval.TotalMilliseconds, Timeout.Infinite);
        }

        /// <summary>
        /// Проверяет наличие обновлений.
        /// </summary>
        public void Check()
        {
            CheckDisposed();

            // A second Check while one is pending does nothing. Check while an update is pending
            // throws.
            lock (_actionCheckLock)
            lock (_actionUpdateLock)
            {
                if (_actionCheck != null) return;
                if (_actionUpdate != null) throw new InvalidOperationException();

                // Returns at once; the result arrives only through CheckCompleted on the pool
                // thread.
                _actionCheck = System.Threading.Tasks.Task.Factory.StartNew(ContinueWithCheck);
            }
        }

        /// <summary>
        /// Запускает установку последнего обновления.
        /// </summary>
        public void Update()
        {
            CheckDisposed();

            // Mirrors Check: a repeated Update does nothing, and Update during a pending check
            // throws.
            lock (_actionCheckLock)
            lock (_actionUpdateLock)
            {
                if (_actionUpdate != null) return;
                if (_actionCheck != null) throw new InvalidOperationException();

                _actionUpdate = System.Threading.Tasks.Task.Factory.StartNew(ContinueWithUpdate);
            }
        }

        /// <summary>
        /// Выполняет проверку обновлений на основании следующего условия <see cref="CheckInterval"/>.
        /// </summary>
        public void StartMonitoring()
        {
            CheckDisposed();

            if (Monitoring) return;

            // Change returns true on success, and only then is Monitoring set. The first check
            // comes after one full interval, not immediately.
            if (_checkingTimer.Change((long)_CheckInterval.TotalMilliseconds, Timeout.Infinite))
            {
                Monitoring = true;
                // A running Checking or Updating state is left alone. Its wrapper then chooses
                // Waiting at the end because Monitoring is now true.
                if (_State == UpdaterStateType.None) State = UpdaterStateType.Waiting;
            }
        }

        /// <summary>
        /// Отменяет выполнение проверки обновлений.
        /// </summary>
        public void StopMonitoring()
        {
            CheckDisposed();

            // Infinite due time and period disable the timer. A callback already running is not
            // interrupted, but it will not re-arm because Monitoring becomes false.
            if (_checkingTimer.Change(Timeout.Infinite, Timeout.Infinite))
            {
                Monitoring = false;
                if (_State == UpdaterStateType.Waiting) State = UpdaterStateType.None;
            }
        }

        /// <summary>
        /// Запрашивает отмену выполняемой операции.
        /// </summary>
        /// <remarks>
        /// Метод только устанавливает признак <see cref="CancellationPending"/>; завершение отмены зависит
        /// от того, как его обрабатывает реализация проверки или установки обновлений.
        /// </remarks>
        public virtual void Cancel()
        {
            CheckDisposed();
            // The flag is set only while work runs, so an idle request cannot leak into the next
            // operation.
            if (!IsBusy) return;

            CancellationPending = true;
        }

        /// <summary>
        /// Выполняет проверку обновлений.
        /// </summary>
        private void ContinueWithCheck()
        {
            // StateChanged is raised here on the pool or timer thread before DoCheck starts.
            State = UpdaterStateType.Checking;

            CheckCompletedEventArgs args = null;

            _IsBusy = true;
            try
            {
                // Any exception from DoCheck becomes a Fault result carrying the exception, so the
                // completion event is raised in every case.
                args = DoCheck();
            }
            catch (Exception fault) { args = new CheckCompletedEventArgs(CompletionStatus.Fault, fault); }
            finally
            {
                _IsBusy = false;
                try
                {
                    // Returns to Waiting if monitoring is on, else None. If the instance was
                    // disposed during the operation, a StateChanged handler that reads State
                    // throws ObjectDisposedException. That exception is swallowed so the slot
                    // below is still freed.
                    State = (Monitoring) ? UpdaterStateType.Waiting : (State = UpdaterStateType.None);
                    CancellationPending = false;
                }
                catch (ObjectDisposedException) { }
            }

            // Freed before the event is raised, so a CheckCompleted handler may call Check or
            // Update again without being ignored or getting InvalidOperationException. After
            // Dispose the lock object is gone and nothing is left to free.
            object checkSync = _actionCheckLock;
            if (checkSync != null)
            lock (checkSync)
            {
                _actionCheck = null;
            }

            // Raised after the state and cancel flag are reset, so handlers see the final idle
            // state.
            OnCheckCompleted(args);
        }

        /// <summary>
        /// Выполняет проверку обновлений.
        /// </summary>
        protected abstract CheckCompletedEventArgs DoCheck();

        /// <summary>
        /// Продолжает установку обновлений.
        /// </summary>
        private void ContinueWithUpdate()
        {
            // Same sequence as ContinueWithCheck but for installs, with UpdateCompleted and the
            // install task slot.
            State = UpdaterStateType.Updating;

            CompletedEventArgs args = null;

            _IsBusy = true;
            try
            {
                // Exceptions become a Fault result; a null return makes OnUpdateCompleted throw.
                args = DoUpdate();
            }
            catch (Exception fault) { args = new CompletedEventArgs(CompletionStatus.Fault, fault); }
            finally
            {
                _IsBusy = false;
                try
                {
                    // Same state restore as after a check; handler ObjectDisposedException is
                    // swallowed so the slot is still freed.
                    State = (Monitoring) ? UpdaterStateType.Waiting : (State = UpdaterStateType.None);
                    CancellationPending = false;
                }
                catch (ObjectDisposedException) { }
            }

            object updateSync = _actionUpdateLock;
            if (updateSync != null)
            lock (updateSync)
            {
                // Cleared before UpdateCompleted so a handler can start another operation.
                _actionUpdate = null;
            }

            OnUpdateCompleted(args);
        }

        /// <summary>
        /// Выполняет установку последнего обновления.
        /// </summary>
        protected abstract CompletedEventArgs DoUpdate();

        /// <summary>
        /// Passes false, so the timer is still disposed but the managed fields are not cleared.
        /// </summary>
        ~Updater() { Dispose(false); }

        protected bool IsDisposed { get; private set; }
        /// <summary>
        /// Set at the start of Dispose(bool); while it is true, the public Dispose and the timer
        /// callback return early.
        /// </summary>
        protected bool Disposing { get; set; }

        protected void CheckDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
        }

        public void Dispose()
        {
            if (Disposing) return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            // Set before StopMonitoring so a callback that fires now will not re-arm the timer.
            Disposing = true;

            try
            {
                // Still runs before IsDisposed is set, so CheckDisposed inside it passes; any
                // failure is ignored so disposal continues.
                StopMonitoring();
            }
            catch { }

            _checkingTimer.Dispose();

            if (disposing)
            {
                // Fields are cleared only on explicit disposal; a pending task keeps running,
                // skips the null lock objects and still raises its completion event.
                _checkingTimer = null;
                _actionUpdate = null;
                _actionUpdateLock = null;
                _actionCheck = null;
                _actionCheckLock = null;
            }

            // Set last. From here on, State, Check, Update and the other guarded members throw
            // ObjectDisposedException, and a second Dispose returns at once.
            IsDisposed = true;
        }
    }
}
