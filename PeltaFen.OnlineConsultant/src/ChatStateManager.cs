using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;
using PelsaVo.Shared;
using PeltaFen.OnlineConsultant.Properties;

using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// Calculates and provides client's chat state
    /// </summary>
    class ChatStateManager : DisposableObject
    {
        int _maxStateValue;

        int _minStateValue;
        
        Protector<Dictionary<DialogData, DateTime>> _Dialogs;
        
        BackgroundWorker _worker;

        SynchronizationContext _syncContext;

        TimeSpan _StatePausedTimeout;
        TimeSpan _StateActiveTimeout;
        TimeSpan _StateInactiveTimeout;

        Stopwatch _changeDialogWatcer = null;

        /// <summary>
        /// Initializes a new instance of <see cref="ChatStateManager"/>
        /// </summary>
        public ChatStateManager()
        {
            // Captured on the creating thread; the worker marshals state steps back through it, so
            // the manager must be constructed on a thread that has a context, such as the UI
            // thread.
            _syncContext = SynchronizationContext.Current;
            _maxStateValue = 3;
            _minStateValue = 0;

            _StatePausedTimeout = TimeSpan.Zero;
            _StateActiveTimeout = TimeSpan.Zero;
            _StateInactiveTimeout = TimeSpan.Zero;
            
            _Dialogs = new Protector<Dictionary<DialogData, DateTime>>(new Dictionary<DialogData, DateTime>());
            _worker = new BackgroundWorker();
            _worker.DoWork += _worker_DoWork;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            // The worker starts polling immediately, before any timeouts are set; until they are
            // set, all timeouts are zero and nothing steps automatically.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Gets or sets the period after which the state is going be switched from "Composing" to "Paused"
        /// automatically if no action is performed by client. TimeSpan.Zero value means infinit period.
        /// </summary>
        public TimeSpan StatePausedTimeout
        {
            get
            {
                return _StatePausedTimeout;
            }
            set
            {
                this.CheckDisposed();
                _StatePausedTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the period after which the state is going be switched from "Inactive" to "Active"
        /// automatically if no action is performed by client. TimeSpan.Zero value means infinit period.
        /// </summary>
        public TimeSpan StateActiveTimeout
        {
            get
            {
                return _StateActiveTimeout;
            }
            set
            {
                this.CheckDisposed();
                _StateActiveTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the period after which the state is going be switched from "Paused" to "Inactive"
        /// automatically if no action is performed by client. TimeSpan.Zero value means infinit period.
        /// </summary>
        public TimeSpan StateInactiveTimeout
        {
            get
            {
                return _StateInactiveTimeout;
            }
            set
            {
                this.CheckDisposed();
                _StateInactiveTimeout = value;
            }
        }

        /// <summary>
        /// Gets collection of opened dialog between operator and client
        /// </summary>
        public IEnumerable<DialogData> Dialogs
        {
            get
            {
                this.CheckDisposed();

                // Returns a copy of the keys taken under the lock, so callers can enumerate it while
                // the worker or another thread changes the dialogs.
                using (var temp = _Dialogs.EnterReadLock())
                    return temp.ProtectedObject.Keys.ToList();
            }
        }
        
        /// <summary>
        /// Adds new dialog data to observed collection
        /// </summary>
        /// <param name="dialog">Instance of <see cref="PeltaFen.OnlineConsultant.Data.DialogData"/> to add</param>
        public void AddDialog(DialogData dialog)
        {
            if (dialog == null)
                throw new ArgumentNullException();

            // Subscribing before inserting means an event raised in between only finds no entry
            // and is ignored. Adding the same dialog twice throws from Add after a second
            // subscription.
            dialog.ChatStateChanged += dialog_ChatStateChanged;

            using (var temp = _Dialogs.EnterWriteLock())
                temp.ProtectedObject.Add(dialog, DateTime.Now);
        }

        /// <summary>
        /// Removes dialog from collection of observed dialogs
        /// </summary>
        /// <param name="dialog">Instance of <see cref="PeltaFen.OnlineConsultant.Data.DialogData"/> to remove</param>
        /// <returns><c>True</c> if old dialog removed successfully; otherwise <c>False</c> is returned</returns>
        public bool RemoveDialog(DialogData dialog)
        {
            if (dialog == null)
                throw new ArgumentNullException();

            using (var temp = _Dialogs.EnterWriteLock())
            {
                // Unsubscribe only when the dialog was actually observed, so a failed removal
                // leaves other subscriptions alone.
                var result = temp.ProtectedObject.Remove(dialog);
                if (result)
                {
                    dialog.ChatStateChanged -= dialog_ChatStateChanged;
                }

                return result;
            }
        }

        /// <summary>
        /// Removes all dialogs from <see cref="ChatStateManager"/> object
        /// </summary>
        public void Clear()
        {
            using (var temp = _Dialogs.EnterWriteLock())
            {
                foreach (var dialog in temp.ProtectedObject.Keys)
                {
                    dialog.ChatStateChanged -= dialog_ChatStateChanged;
                }

                temp.ProtectedObject.Clear();
            }
        }

        /// <summary>
        /// Changes state of dialog data
        /// </summary>
        /// <param name="dialog">Instance of <see cref="PeltaFen.OnlineConsultant.Data.DialogData"/> to update</param>
        /// <param name="state">Instance of <see cref="ChatStateType"/> to set</param>
        public void UpdateState(DialogData dialog, ChatStateType state)
        {
            if (dialog == null)
                throw new ArgumentNullException();

            // The delta is the numeric distance between enum values, so this depends on the enum's
            // underlying numbers staying between _minStateValue and _maxStateValue.
            var delta = state - dialog.ChatState;
            ChangeState(dialog, delta);
        }

        /// <summary>
        /// Steps are applied one at a time so each move raises its own ChatStateChanged. A zero
        /// delta still refreshes the idle timestamp, so re-setting the current state restarts the
        /// timeout.
        /// </summary>
        void ChangeState(DialogData dialog, int steps)
        {
            while (true)
            {
                if (steps < 0)
                {
                    StateDown(dialog);
                    steps++;
                }
                else if (steps > 0)
                {
                    StateUp(dialog);
                    steps--;
                }
                else
                {
                    UpdateStateAsync(dialog, DateTime.Now);
                }
                
                if (steps == 0)
                    break;
            }
        }
        
        void StateUp(DialogData dialog)
        {
            // Stepping forward past the maximum wraps around to the minimum, so a large positive
            // delta can cycle through the states.
            var b = ((Int32)dialog.ChatState) + 1;

            // moving state forward at the end returns to the start
            //
            if (b > _maxStateValue)
                b = _minStateValue;

            dialog.ChatState = (ChatStateType)b;
        }

        void StateDown(DialogData dialog)
        {
            var b = ((Int32)dialog.ChatState) - 1;

            // moving state backward at the start leaves it without any changes
            //
            if (b < _minStateValue)
                b = _minStateValue;

            dialog.ChatState = (ChatStateType)b;
        }

        /// <summary>
        /// Performs object-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True when called explicitly by user; else false when called from finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // The lock and the worker are disposed even on the finalizer path; references are
            // dropped only on explicit disposal.
            if (this.IsDisposed) return;
            _Dialogs.Dispose();
            _worker.Dispose();

            if (disposing)
            {
                _Dialogs = null;
                _worker = null;
                _syncContext = null;
            }

            base.Dispose(disposing);
        }

        void dialog_ChatStateChanged(object sender, EventArgs e)
        {
            // This handler refreshes the timestamp for every change, including changes made by the
            // worker and by ChangeState.
            var dialog = (DialogData)sender;
            UpdateStateAsync(dialog, DateTime.Now);
            
            if (NotificationNeeded(dialog))
            {
                var dialog_id = dialog.Id;
                // The contacts are cloned here on the raising thread, so the queued command
                // carries the values from the moment of the change even if they are edited before
                // the task runs.
                var contact = (ContactData)dialog.Contact.Clone();
                var state = dialog.ChatState;
                Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(CommandBuilder.ChangeChatStateCommand(dialog_id, contact, state, (ContactData)s)), AppManager.Instance.AuthorizedContact.Clone());
            }
        }

        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;

            // Polls every 250 ms until disposal or cancellation. The dictionary is copied under
            // the read lock and then walked with no lock held, so dialogs added or removed
            // meanwhile are only seen on the next pass.
            while (true)
            {
                try
                {
                    this.CheckDisposed();
                    IEnumerable<KeyValuePair<DialogData, DateTime>> dialogs;
                    using (var temp = _Dialogs.EnterReadLock())
                        dialogs = temp.ProtectedObject.ToArray();

                    foreach(var item in dialogs)
                    {
                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        var state = item.Key.ChatState;
                        var dialog = item.Key;
                        // Idle time is measured from the last timestamp, which every state change
                        // resets. For example, with a 30-second timeout, a dialog changed at
                        // 10:00:00 steps automatically at about 10:00:30, and then the clock
                        // restarts.
                        var time = (DateTime.Now - item.Value);

                        // Each state is checked against the timeout of the state it steps to.
                        // A zero timeout disables that automatic step, and states not listed are
                        // never changed by the worker.
                        switch (state)
                        {
                            case ChatStateType.Active:
                                {
                                    if (StateInactiveTimeout != TimeSpan.Zero && time >= StateInactiveTimeout)
                                    {
                                        // Send blocks this thread until the UI context has run the
                                        // step, so ChatState is only changed on the thread that
                                        // created the manager. The resulting ChatStateChanged
                                        // event then refreshes the timestamp, which stops the same
                                        // dialog from stepping again on the next pass.
                                        _syncContext.Send((s) => StateDown(s as DialogData), dialog);
                                    }

                                    break;
                                }
                            case ChatStateType.Composing:
                                {
                                    if (StatePausedTimeout != TimeSpan.Zero && time >= StatePausedTimeout)
                                    {
                                        _syncContext.Send((s) => StateUp(s as DialogData), dialog);
                                    }

                                    break;
                                }
                            case ChatStateType.Paused:
                                {
                                    if (StateInactiveTimeout != TimeSpan.Zero && time >= StateInactiveTimeout)
                                    {
                                        _syncContext.Send((s) => StateUp(s as DialogData), dialog);
                                    }

                                    break;
                                }
                        }
                    }

                    Thread.Sleep(250);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors are traced only for runs that were not cancelled.
            if (e.Error != null && !e.Cancelled)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, e.Error);
            }
        }

        /// <summary>
        /// Fire-and-forget: the timestamp is refreshed on a pool thread, so callers return before
        /// the dictionary is written and any exception stays inside the task.
        /// </summary>
        public void UpdateStateAsync(DialogData dialog, DateTime time) => Task.Factory.StartNew(() => UpdateState(dialog, time));

        public void UpdateState(DialogData dialog, DateTime time)
        {
            if (dialog == null)
                throw new ArgumentNullException();

            // The upgradeable read lets the key check and the write happen as one step, so no
            // other writer can remove the dialog in between. Only dialogs already being observed
            // are updated; a removed or never-added dialog is silently ignored rather than
            // re-added.
            using (var temp = _Dialogs.EnterUpgradeableReadLock())
            {
                if (temp.ProtectedObject.ContainsKey(dialog))
                {
                    using (var temp2 = _Dialogs.EnterWriteLock())
                    {
                        temp2.ProtectedObject[dialog] = time;
                    }
                }
            }
        }

        public static bool NotificationNeeded(DialogData dialog)
        {
            if (dialog == null)
                return false;
            
            // Notification is sent only when the setting is on and the contact is online or in
            // chat. It must also be either an opened dialog with a client or a closed dialog with
            // an operator. Undefined is no chat state to send.
            if (dialog.ChatState == ChatStateType.Undefined)
                return false;
            var toMultipleOperators = dialog.Contact != null && dialog.IsOpened && ContactsManager.IsClient(dialog.Contact);

            var toOtherOperators = dialog.Contact != null && !dialog.IsOpened && ContactsManager.IsOperator(dialog.Contact);
            
            var toConnectedOperator = dialog.Contact != null && dialog.Contact.Presence == ContactPresenceType.Available;
            return (Settings.Default.NotifyOnChatStateChanged && toConnectedOperator && (toMultipleOperators || toOtherOperators));
        }
    }
}
