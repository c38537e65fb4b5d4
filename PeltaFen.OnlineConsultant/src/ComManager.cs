/*
 * The program's one connection to the consultant server. It creates the communication client from
 * the settings, keeps the connection and authorization states the windows read, and sends the
 * outgoing queue: items wait while the session is down and go out in order once it is connected
 * and authorized; an item leaves the queue only after it was sent. An unexpected drop of an
 * authorized session, with reconnection on, keeps the session Authorized and connects again after
 * ReconnectTimeout. All events but Sent are raised on the synchronization context of the thread
 * that first used Instance (the UI thread), since their handlers touch windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PelsaVo.Shared;

using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Communication.Events;
using PeltaFen.OnlineConsultant.Events;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// A process-wide single instance reached through Instance. The connection fields are guarded
    /// by _stateSyncRoot, and the queue and _blocked by the queue's own monitor. Where the two
    /// locks nest, as when WaitForSendAll reads CanSend, _queue is taken first; SetState releases
    /// the state lock before taking _queue, so the order never reverses.
    /// </summary>
    internal sealed class ComManager : DisposableObject
    {
        #region Fields

        /// <summary>
        /// Built on the first read of Instance, under _instanceSyncRoot so that two threads racing
        /// there cannot build two clients and two sender threads.
        /// </summary>
        private static ComManager _Instance;
        private static readonly object _instanceSyncRoot = new object();

        /// <summary>
        /// The longest WaitForSendAll waits for the queue to empty.
        /// </summary>
        private static readonly TimeSpan SendAllTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Null when Instance is first read on a thread with no context; Raise then calls handlers
        /// directly on whichever thread raises.
        /// </summary>
        private readonly SynchronizationContext _syncContext;
        /// <summary>
        /// Host and Port are set once in the constructor, while UserName and Password are written
        /// again by every Connect.
        /// </summary>
        private readonly ICommunicationClient _client;

        /// <summary>
        /// Guards every field from _ConnectionState through _reconnectionTimer.
        /// </summary>
        private readonly object _stateSyncRoot = new object();
        private ConnectionStateType _ConnectionState = ConnectionStateType.Disconnected;
        private AuthorizationStateType _AuthorizationState = AuthorizationStateType.Unauthorized;
        private ConnectionRejectionType _ConnectionRejection = ConnectionRejectionType.None;
        /// <summary>
        /// Set by CancelConnectionAsync and cleared only by ConnectAsync, so a reconnection attempt
        /// started by the timer cannot undo a cancel.
        /// </summary>
        private bool _ConnectionCanceled;
        /// <summary>
        /// True while a drop is expected (Disconnect, a cancel, a failed Connect).
        /// OnClientDisconnected then neither reconnects nor records a rejection. Each Connect
        /// clears it.
        /// </summary>
        private bool _disconnectRequested;
        /// <summary>
        /// The last ConnectionError since Connect; it supplies the disconnect reason text and the
        /// ConnectionRejection.
        /// </summary>
        private ErrorEventArgs _lastError;
        /// <summary>
        /// When set, this wins over _lastError's message as the reason carried by the drop.
        /// </summary>
        private string _disconnectReason;
        /// <summary>
        /// Set by Client_Login and taken out by ResetAuthorization, so Logout is raised at most
        /// once per login.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Non-null only while a reconnection wait is pending; the timer fires once.
        /// </summary>
        private Timer _reconnectionTimer;

        /// <summary>
        /// The head stays in the list while it is being sent and is removed only afterwards. The
        /// list object's monitor also serves Wait and PulseAll for WaitForSendAll.
        /// </summary>
        private readonly LinkedList<EntityData> _queue = new LinkedList<EntityData>();
        /// <summary>
        /// Once set, nothing clears it.
        /// </summary>
        private bool _blocked;
        /// <summary>
        /// Several Sets before a wait collapse into one wake. That is enough, because the sender
        /// then drains the queue in a loop for as long as CanSend holds.
        /// </summary>
        private readonly AutoResetEvent _sendEvent = new AutoResetEvent(false);
        private readonly Thread _sender;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// ReconnectTimeout and the server address are read from the settings only here, so later
        /// changes to them take effect only in a new instance. Handlers are attached before the
        /// sender thread starts.
        /// </summary>
        private ComManager()
        {
            _syncContext = SynchronizationContext.Current;

            var settings = Settings.Default;
            ReconnectTimeout = settings.ReconnectTimeout;
            _client = CreateClient(settings);
            _client.Host = settings.ServerHost;
            _client.Port = settings.ServerPort;

            _client.StateChanged += Client_StateChanged;
            _client.Login += Client_Login;
            _client.ConnectionError += Client_ConnectionError;
            _client.Received += Client_Received;
            _client.Sent += Client_Sent;

            // A background thread, so it does not keep the process alive at exit.
            _sender = new Thread(SendQueue) { IsBackground = true, Name = "ComManager outgoing queue" };
            _sender.Start();
        }

        #endregion Constructors

        #region Properties

        public static ComManager Instance
        {
            get
            {
                lock (_instanceSyncRoot)
                {
                    if (_Instance == null)
                    {
                        _Instance = new ComManager();
                    }
                    return _Instance;
                }
            }
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Off until set. It is read only when a drop happens, in OnClientDisconnected.
        /// </summary>
        public bool ReconnectionEnabled { get; set; }

        public TimeSpan ReconnectTimeout { get; private set; }

        public ConnectionStateType ConnectionState
        {
            get { lock (_stateSyncRoot) { return _ConnectionState; } }
        }

        public AuthorizationStateType AuthorizationState
        {
            get { lock (_stateSyncRoot) { return _AuthorizationState; } }
        }

        /// <summary>
        /// Each state property takes the lock on its own, so two reads in a row can see states from
        /// different moments.
        /// </summary>
        public bool Authorized
        {
            get { return AuthorizationState == AuthorizationStateType.Authorized; }
        }

        /// <summary>
        /// True after CancelConnectionAsync, until the next ConnectAsync.
        /// </summary>
        public bool ConnectionCanceled
        {
            get { lock (_stateSyncRoot) { return _ConnectionCanceled; } }
        }

        /// <summary>
        /// The reason the server gave for ending the last connection attempt.
        /// </summary>
        public ConnectionRejectionType ConnectionRejection
        {
            get { lock (_stateSyncRoot) { return _ConnectionRejection; } }
        }

        /// <summary>
        /// A snapshot of the items waiting to be sent.
        /// </summary>
        public IEnumerable<EntityData> OutgoingQueue
        {
            // The array is copied under the lock, so callers can enumerate it while the sender
            // removes items.
            get { lock (_queue) { return _queue.ToArray(); } }
        }

        /// <summary>
        /// While a kept session reconnects, the authorization state is Authorized but the
        /// connection is Disconnected or Connecting, so nothing is sent until Client_StateChanged
        /// reports Authorized.
        /// </summary>
        private bool CanSend
        {
            get
            {
                lock (_stateSyncRoot)
                {
                    return _ConnectionState == ConnectionStateType.Connected &&
                           _AuthorizationState == AuthorizationStateType.Authorized;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A new id for an outgoing entity; replies carry the id of their request.
        /// </summary>
        public static string NewEntityId()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        private ICommunicationClient CreateClient(Settings settings)
        {
            // Without a server the mock client plays one.
            if (settings.UseMockClient)
            {
                return new MockClient();
            }

            // AuthorizationTimeoutCallback lets the client's timeout report its reason through
            // OnAuthorizationTimeout.
            var factory = new MultiProtocolCommunicationFactory
            {
                KeepAliveConnection = settings.KeepAliveConnection,
                KeepAliveInterval = settings.KeepAliveInterval,
                ConnectionTimeout = settings.ConnectionTimeout,
                AuthorizationTimeout = settings.AuthorizationTimeout,
                AuthorizationTimeoutCallback = OnAuthorizationTimeout
            };
            return factory.CreateClient();
        }

        /// <summary>
        /// Starts connecting with UserName and Password and returns at once.
        /// </summary>
        public void ConnectAsync(object userState)
        {
            // Clearing the cancel flag and the old rejection first lets a new attempt run after a
            // cancel, and stops a stale rejection from showing.
            CheckDisposed();
            lock (_stateSyncRoot)
            {
                _ConnectionCanceled = false;
                _ConnectionRejection = ConnectionRejectionType.None;
            }
            // The windows see Connecting and Authorizing at once, before the client reports any
            // state.
            SetState(ConnectionStateType.Connecting, AuthorizationStateType.Authorizing);
            Connect();
        }

        /// <summary>
        /// Called by ConnectAsync for a new login and by ReconnectionTimer_Elapsed for a kept
        /// session.
        /// </summary>
        private void Connect()
        {
            lock (_stateSyncRoot)
            {
                // A cancel since ConnectAsync stands, also when it comes as the reconnect timer starts an attempt.
                if (_ConnectionCanceled)
                {
                    return;
                }
                _disconnectRequested = false;
                _lastError = null;
                _disconnectReason = null;
            }
            try
            {
                // The login names the operator alone; the XMPP domain is the server's.
                _client.UserName = UserName + "@" + Settings.Default.ServerDomain;
                _client.Password = Password;
                _client.Connect();
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);
                lock (_stateSyncRoot)
                {
                    // Marks any Disconnected event that follows from the client as expected, so it
                    // cannot start a reconnection.
                    _disconnectRequested = true;
                }
                // The exception message becomes the reason shown with the new state.
                SetState(ConnectionStateType.Disconnected, AuthorizationStateType.Unauthorized, error.Message);
            }
        }

        /// <summary>
        /// Stops a connection attempt, or the wait for the next one; a kept session ends as
        /// ResetAuthorization ends it.
        /// </summary>
        public void CancelConnectionAsync()
        {
            // Read before the state is set to Unauthorized below; afterwards Authorized would
            // already be false.
            var kept = Authorized;
            lock (_stateSyncRoot)
            {
                _ConnectionCanceled = true;
                _disconnectRequested = true;
            }
            StopReconnectionTimer();
            DisconnectClient();
            // If the client has not reached Disconnected yet, its own StateChanged event arrives
            // later. OnClientDisconnected then sees _disconnectRequested and sets Disconnected and
            // Unauthorized.
            if (_client.State == CommunicationStateType.Disconnected)
            {
                SetState(ConnectionStateType.Disconnected, AuthorizationStateType.Unauthorized);
            }
            if (kept)
            {
                ResetAuthorization();
            }
        }

        /// <summary>
        /// Ends the connection at the operator's request; no reconnection follows.
        /// </summary>
        public void Disconnect(string reason)
        {
            // Unlike ResetAuthorization, this leaves _userId in place and raises no Logout.
            lock (_stateSyncRoot)
            {
                _disconnectRequested = true;
            }
            StopReconnectionTimer();
            DisconnectClient();
            SetState(ConnectionStateType.Disconnected, AuthorizationStateType.Unauthorized, reason);
        }

        /// <summary>
        /// Exceptions are traced and swallowed, so callers still go on to set the state.
        /// </summary>
        private void DisconnectClient()
        {
            try
            {
                _client.Disconnect();
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        /// <summary>
        /// Ends the operator's session: Unauthorized, then Logout.
        /// </summary>
        public void ResetAuthorization()
        {
            // Only the authorization state changes; the connection state is kept as read under the
            // lock. Taking _userId out under the lock means two concurrent calls raise Logout only
            // once.
            string userId;
            ConnectionStateType connectionState;
            lock (_stateSyncRoot)
            {
                userId = _userId;
                _userId = null;
                connectionState = _ConnectionState;
            }
            SetState(connectionState, AuthorizationStateType.Unauthorized);
            if (userId != null)
            {
                Raise(Logout, new LoginEventArgs(userId));
            }
        }

        /// <summary>
        /// Does nothing if a wait is already pending. The infinite period makes the timer fire
        /// once. The event is raised after the lock is released.
        /// </summary>
        private void StartReconnectionTimer()
        {
            lock (_stateSyncRoot)
            {
                if (_reconnectionTimer != null)
                {
                    return;
                }
                _reconnectionTimer = new Timer(ReconnectionTimer_Elapsed, null, ReconnectTimeout, Timeout.InfiniteTimeSpan);
            }
            Raise(ReconnectionTimerStarted);
        }

        /// <summary>
        /// ReconnectionTimerStopped is raised only when a timer existed, including when the timer
        /// stops itself on firing.
        /// </summary>
        public void StopReconnectionTimer()
        {
            lock (_stateSyncRoot)
            {
                if (_reconnectionTimer == null)
                {
                    return;
                }
                _reconnectionTimer.Dispose();
                _reconnectionTimer = null;
            }
            Raise(ReconnectionTimerStopped);
        }

        private void ReconnectionTimer_Elapsed(object state)
        {
            StopReconnectionTimer();
            // The wait may have been cancelled or the session reset meanwhile.
            if (ConnectionState != ConnectionStateType.Disconnected || !Authorized || IsDisposed)
            {
                return;
            }
            // Connecting with Authorized keeps the session shown as authorized during the new
            // attempt. Client_StateChanged keeps it that way through keptAuthorized.
            SetState(ConnectionStateType.Connecting, AuthorizationStateType.Authorized);
            Connect();
        }

        private void OnAuthorizationTimeout()
        {
            // The watcher disconnects right after; the drop then carries this reason.
            lock (_stateSyncRoot)
            {
                _disconnectReason = Properties.Resources.Message_ExceededAuthorizationTimeout;
            }
            EventTracer.TraceData(TraceEventType.Warning, 0, new TimeoutException(Properties.Resources.Message_ExceededAuthorizationTimeout));
        }

        /// <summary>
        /// Sets both states and raises AuthorizationChanged and ConnectionChanged for those that
        /// changed, in this order: the notice that AppManager shows on a disconnection stays.
        /// </summary>
        private void SetState(ConnectionStateType connectionState, AuthorizationStateType authorizationState, string reason = null)
        {
            // Both monitors are pulsed even when nothing changed. For example, a kept session
            // dropping from Connected/Authorized to Disconnected/Authorized raises only
            // ConnectionChanged.
            bool connectionChanged, authorizationChanged;
            lock (_stateSyncRoot)
            {
                connectionChanged = _ConnectionState != connectionState;
                authorizationChanged = _AuthorizationState != authorizationState;
                // Events are raised only after this lock is released, so handlers never run under
                // it.
                _ConnectionState = connectionState;
                _AuthorizationState = authorizationState;
            }
            // Wakes the sender, and WaitForSendAll when the session is gone.
            lock (_queue)
            {
                Monitor.PulseAll(_queue);
            }
            _sendEvent.Set();

            if (authorizationChanged)
            {
                Raise(AuthorizationChanged, new AuthorizationChangedEventArgs(authorizationState, reason));
            }
            if (connectionChanged)
            {
                Raise(ConnectionChanged, new ConnectionChangedEventArgs(connectionState, reason));
            }
        }

        private static ConnectionRejectionType ToRejection(ErrorEventArgs error)
        {
            if (error == null)
            {
                return ConnectionRejectionType.None;
            }
            // The server names its reason by code or by name; any other error is Unknown.
            ConnectionRejectionType code;
            // Enum.TryParse accepts both names and numeric strings and is case-sensitive here. A
            // number with no matching member still parses, so IsDefined is checked as well: " 7 "
            // with no member 7 gives Unknown.
            if (error.Message != null && Enum.TryParse(error.Message.Trim(), out code) &&
                Enum.IsDefined(typeof(ConnectionRejectionType), code))
            {
                return code;
            }
            return ConnectionRejectionType.Unknown;
        }

        #region Outgoing queue

        /// <summary>
        /// Appends an item to the outgoing queue; ignored after Block.
        /// </summary>
        public void AddToQueue(EntityData entity)
        {
            if (entity == null) throw new ArgumentNullException();
            lock (_queue)
            {
                // Dropped silently, with no exception.
                if (_blocked)
                {
                    return;
                }
                _queue.AddLast(entity);
            }
            _sendEvent.Set();
        }

        /// <summary>
        /// The pulse lets WaitForSendAll see the empty queue and return. A send already in progress
        /// finishes, and the head check in SendQueue keeps it from removing a newer item.
        /// </summary>
        public void ClearQueue()
        {
            lock (_queue)
            {
                _queue.Clear();
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>
        /// Accepts no more items (at shutdown).
        /// </summary>
        public void Block()
        {
            lock (_queue)
            {
                _blocked = true;
            }
        }

        /// <summary>
        /// Returns when the queue is empty, the session is gone, or SendAllTimeout has passed.
        /// </summary>
        public void WaitForSendAll()
        {
            // The deadline is fixed once. Each Wait gives up the lock so the sender can remove
            // items. For example, a removal pulse after 3 s resumes the loop with about 7 s left.
            var deadline = DateTime.UtcNow + SendAllTimeout;
            lock (_queue)
            {
                // Returns at once when the session is down, even if items are waiting.
                while (_queue.Count != 0 && CanSend)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        break;
                    }
                    Monitor.Wait(_queue, left);
                }
            }
        }

        /// <summary>
        /// Peeks at the head, sends it, then removes it. After an exception on a session that is no
        /// longer authorized, the item stays at the head and is retried on the next session.
        /// </summary>
        private void SendQueue()
        {
            while (!IsDisposed)
            {
                // Waits with no timeout. A wake while CanSend is false just leads back to this
                // wait.
                _sendEvent.WaitOne();
                while (CanSend)
                {
                    EntityData entity;
                    lock (_queue)
                    {
                        if (_queue.Count == 0)
                        {
                            break;
                        }
                        entity = _queue.First.Value;
                    }
                    try
                    {
                        // The send runs outside the queue lock, so AddToQueue and WaitForSendAll
                        // are not held up by the network.
                        _client.Send(entity);
                    }
                    catch (Exception error)
                    {
                        // Attaches the entity's text to the traced exception.
                        error.Data["Entity"] = entity.ToString();
                        EventTracer.TraceData(TraceEventType.Error, 0, error);
                        // With the session gone the item waits for the next one; on a live
                        // session it can never go out, so it does not hold up the rest.
                        if (_client.State != CommunicationStateType.Authorized)
                        {
                            break;
                        }
                    }
                    lock (_queue)
                    {
                        // The head may have changed while the send ran (ClearQueue, for one), so
                        // the item is removed only if it is still the one that was sent.
                        if (_queue.Count != 0 && _queue.First.Value == entity)
                        {
                            _queue.RemoveFirst();
                        }
                        // Wakes WaitForSendAll after every item, whether it was sent or dropped.
                        Monitor.PulseAll(_queue);
                    }
                }
            }
        }

        #endregion Outgoing queue

        #region Client events

        /// <summary>
        /// Exceptions are traced here rather than thrown back into the client's event.
        /// </summary>
        private void Client_StateChanged(object sender, EventArgs e)
        {
            try
            {
                var state = _client.State;
                // Read before SetState can change it.
                var keptAuthorized = Authorized;
                switch (state)
                {
                    case CommunicationStateType.Connecting:
                    case CommunicationStateType.Connected:
                    case CommunicationStateType.Authorizing:
                        // Connected again only once authorized, as a kept session or a new login.
                        SetState(ConnectionStateType.Connecting, keptAuthorized ? AuthorizationStateType.Authorized : AuthorizationStateType.Authorizing);
                        break;
                    case CommunicationStateType.Authorized:
                        // Client_Login sets the same pair; whichever runs second changes nothing
                        // and raises no events.
                        SetState(ConnectionStateType.Connected, AuthorizationStateType.Authorized);
                        break;
                    case CommunicationStateType.Disconnected:
                        OnClientDisconnected();
                        break;
                }
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        /// <summary>
        /// There are three outcomes: an unexpected drop of an authorized session with reconnection
        /// on waits to reconnect; any other unexpected drop records a rejection; a requested drop
        /// just goes Disconnected and Unauthorized.
        /// </summary>
        private void OnClientDisconnected()
        {
            bool requested;
            ErrorEventArgs lastError;
            string reason;
            lock (_stateSyncRoot)
            {
                requested = _disconnectRequested;
                lastError = _lastError;
                reason = _disconnectReason ?? (lastError != null ? lastError.Message : null);
            }

            // A fresh login that has not been authorized yet is still Authorizing here, so only an
            // established session reconnects.
            if (!requested && Authorized && ReconnectionEnabled)
            {
                SetState(ConnectionStateType.Disconnected, AuthorizationStateType.Authorized, reason);
                StartReconnectionTimer();
                return;
            }

            if (!requested)
            {
                lock (_stateSyncRoot)
                {
                    _ConnectionRejection = ToRejection(lastError);
                }
            }
            SetState(ConnectionStateType.Disconnected, AuthorizationStateType.Unauthorized, reason);
        }

        private void Client_Login(object sender, LoginEventArgs e)
        {
            try
            {
                lock (_stateSyncRoot)
                {
                    // Stored before the events, so a later ResetAuthorization can raise Logout for
                    // this user.
                    _userId = e.UserId;
                }
                SetState(ConnectionStateType.Connected, AuthorizationStateType.Authorized);
                Raise(Login, e);
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        private void Client_ConnectionError(object sender, ErrorEventArgs e)
        {
            lock (_stateSyncRoot)
            {
                _lastError = e;
            }
            // An error that has only a message is wrapped, so it is still traced.
            EventTracer.TraceData(TraceEventType.Warning, 0, e.Exception ?? new Exception(e.Message));
        }

        private void Client_Received(object sender, EntityEventArgs e)
        {
            // Every entity raises Received. The checks below stop at the first match, so an entity
            // raises at most one typed event on top of it.
            Raise(Received, e);

            var entity = e.Entity;
            if (entity is BeginDialogNotificationData)
            {
                Raise(NotificationBeginDialogReceived, new EntityEventArgs<BeginDialogNotificationData>((BeginDialogNotificationData)entity));
            }
            else if (entity is EndDialogNotificationData)
            {
                Raise(NotificationEndDialogReceived, new EntityEventArgs<EndDialogNotificationData>((EndDialogNotificationData)entity));
            }
            else if (entity is MessageHistoryInfoData)
            {
                Raise(DataMessageHistoryInfoReceived, new EntityEventArgs<MessageHistoryInfoData>((MessageHistoryInfoData)entity));
            }
            else if (entity is MessageHistoryData)
            {
                Raise(DataMessageHistoryReceived, new EntityEventArgs<MessageHistoryData>((MessageHistoryData)entity));
            }
        }

        private void Client_Sent(object sender, EntityEventArgs e)
        {
            // Raised on the sender's thread; its handlers post to the UI themselves.
            var handler = Sent;
            if (handler != null)
            {
                // Invoked directly rather than through Raise, so nothing is posted.
                Invoke(handler, e);
            }
        }

        #endregion Client events

        #region Raising events

        /// <summary>
        /// The handler value is taken when the event is raised, so a handler removed after the post
        /// has been made still runs. Post returns before the handlers run.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler == null)
            {
                return;
            }
            if (_syncContext != null)
            {
                _syncContext.Post(state => Invoke(handler, args), null);
            }
            else
            {
                Invoke(handler, args);
            }
        }

        private void Raise(EventHandler handler)
        {
            // A null handler stays null, so Raise returns early.
            Raise<EventArgs>(handler == null ? null : new EventHandler<EventArgs>(handler), EventArgs.Empty);
        }

        /// <summary>
        /// If one subscriber throws, the later subscribers in the same invocation list do not run;
        /// the exception is traced.
        /// </summary>
        private void Invoke<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            try
            {
                handler(this, args);
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        #endregion Raising events

        /// <summary>
        /// Block comes first so no new items arrive. Handlers are detached before the client is
        /// disposed, so its final events do not reach OnClientDisconnected. The sender is woken
        /// only after base.Dispose, so its IsDisposed check can end the loop.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                Block();
                StopReconnectionTimer();
                _client.StateChanged -= Client_StateChanged;
                _client.Login -= Client_Login;
                _client.ConnectionError -= Client_ConnectionError;
                _client.Received -= Client_Received;
                _client.Sent -= Client_Sent;
                _client.Dispose();
            }
            base.Dispose(disposing);
            _sendEvent.Set();
        }

        #endregion Methods

        #region Events

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<AuthorizationChangedEventArgs> AuthorizationChanged;
        public event EventHandler<LoginEventArgs> Login;
        public event EventHandler<LoginEventArgs> Logout;
        public event EventHandler<EntityEventArgs> Received;
        /// <summary>
        /// Unlike the other events, Sent is raised on the thread that sends.
        /// </summary>
        public event EventHandler<EntityEventArgs> Sent;
        /// <summary>
        /// Started and Stopped are raised only when a timer is actually created or removed.
        /// </summary>
        public event EventHandler ReconnectionTimerStarted;
        public event EventHandler ReconnectionTimerStopped;
        public event EventHandler<EntityEventArgs<BeginDialogNotificationData>> NotificationBeginDialogReceived;
        public event EventHandler<EntityEventArgs<EndDialogNotificationData>> NotificationEndDialogReceived;
        public event EventHandler<EntityEventArgs<MessageHistoryInfoData>> DataMessageHistoryInfoReceived;
        public event EventHandler<EntityEventArgs<MessageHistoryData>> DataMessageHistoryReceived;

        #endregion Events
    }
}
