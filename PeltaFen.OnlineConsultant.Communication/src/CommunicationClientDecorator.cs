/*
 * Wraps another ICommunicationClient and forwards its members, so a subclass can change behaviour
 * by overriding only what it needs. Connection settings, Connect, Disconnect and Send pass
 * straight to the wrapped client under a lock on that client object, and every public event
 * subscription is handed directly to it. The constructor also attaches private handlers to seven
 * of the client's events, and each one calls a protected virtual hook, so subclasses can react to
 * traffic and state changes without subscribing themselves. Dispose removes those handlers,
 * disposes the wrapped client and then defers to the base class.
 */
namespace PeltaFen.OnlineConsultant.Communication
{
    using System;
    using PeltaFen.OnlineConsultant.Communication.Events;
    using PelsaVo.Shared;

    public class CommunicationClientDecorator : DisposableObject, ICommunicationClient
    {
        /// <summary>
        /// The null check runs before anything is stored or subscribed, so a decorator is never
        /// built around a null client.
        /// </summary>
        public CommunicationClientDecorator(ICommunicationClient client)
        {
            if (client == null)
                throw new ArgumentNullException();

            Client = client;
            // Subscribing here routes the client's ConnectionError, Login, Received, ReceivedData,
            // Sent, SentData and StateChanged events to the On* hooks below for the whole lifetime
            // of the decorator.
            Subscribe(Client);
        }

        void Subscribe(ICommunicationClient client)
        {
            client.ConnectionError += Client_ConnectionError;
            client.Login += Client_Login;
            client.Received += Client_Received;
            client.ReceivedData += Client_ReceivedData;
            client.Sent += Client_Sent;
            client.SentData += Client_SentData;
            client.StateChanged += Client_StateChanged;
        }

        /// <summary>
        /// This must remove exactly the handlers Subscribe added; a handler left attached would
        /// keep the decorator reachable from the inner client's event lists.
        /// </summary>
        void Unsubscribe(ICommunicationClient client)
        {
            client.ConnectionError -= Client_ConnectionError;
            client.Login -= Client_Login;
            client.Received -= Client_Received;
            client.ReceivedData -= Client_ReceivedData;
            client.Sent -= Client_Sent;
            client.SentData -= Client_SentData;
            client.StateChanged -= Client_StateChanged;
        }

        void Client_StateChanged(object sender, EventArgs e)
        {
            OnStateChanged();
        }

        /// <summary>
        /// The hooks are empty by default, so a plain decorator only forwards; subclasses override
        /// the ones they need and receive the same event args the inner client raised.
        /// </summary>
        protected virtual void OnStateChanged()
        {
        }

        void Client_SentData(object sender, MessageEventArgs e)
        {
            OnSentData(e);
        }

        protected virtual void OnSentData(MessageEventArgs e)
        {
        }

        void Client_Sent(object sender, EntityEventArgs e)
        {
            OnSent(e);
        }

        protected virtual void OnSent(EntityEventArgs e)
        {
        }

        void Client_ReceivedData(object sender, MessageEventArgs e)
        {
            OnReceivedData(e);
        }

        protected virtual void OnReceivedData(MessageEventArgs e)
        {
        }

        void Client_Received(object sender, EntityEventArgs e)
        {
            OnReceived(e);
        }

        protected virtual void OnReceived(EntityEventArgs e)
        {
        }

        protected virtual void OnLogin(LoginEventArgs e)
        {
        }

        void Client_Login(object sender, LoginEventArgs e)
        {
            OnLogin(e);
        }

        protected virtual void OnLogout(LoginEventArgs e)
        {
        }

        void Client_ConnectionError(object sender, ErrorEventArgs e)
        {
            OnConnectionError(e);
        }

        protected virtual void OnConnectionError(ErrorEventArgs e)
        {
        }

        /// <summary>
        /// Handlers added here are not wrapped: they are attached to the inner client itself, so
        /// they receive that client's sender and args and run in addition to the protected hooks.
        /// </summary>
        public event EventHandler StateChanged
        {
            add { lock (Client) Client.StateChanged += value; }
            remove { lock (Client) Client.StateChanged -= value; }
        }

        public event EventHandler<ErrorEventArgs> ConnectionError
        {
            add { lock (Client) Client.ConnectionError += value; }
            remove { lock (Client) Client.ConnectionError -= value; }
        }

        public event EventHandler<LoginEventArgs> Login
        {
            add { lock (Client) Client.Login += value; }
            remove { lock (Client) Client.Login -= value; }
        }

        public CommunicationStateType State
        {
            get { return Client.State; }
        }

        public string UserName
        {
            get { return Client.UserName; }
            // Setters take the same lock as Connect, Disconnect and Send, so a settings change
            // made through the decorator cannot interleave with those calls on the same client
            // object.
            set { lock (Client) Client.UserName = value; }
        }

        public string Password
        {
            get { return Client.Password; }
            set { lock (Client) Client.Password = value; }
        }

        public string Host
        {
            get { return Client.Host; }
            set { lock (Client) Client.Host = value; }
        }

        public Int32 Port
        {
            get { return Client.Port; }
            set { lock (Client) Client.Port = value; }
        }

        public TimeSpan ConnectionTimeout
        {
            get { return Client.ConnectionTimeout; }
            set { lock (Client) Client.ConnectionTimeout = value; }
        }

        /// <summary>
        /// Virtual so a subclass can add work around the call; the lock on the client object makes
        /// concurrent Connect, Disconnect and Send calls through the decorator run one at a time.
        /// </summary>
        public virtual void Connect()
        {
            lock (Client) Client.Connect();
        }

        public virtual void Disconnect()
        {
            lock (Client) Client.Disconnect();
        }

        public virtual void Send(Data.EntityData entity)
        {
            lock (Client) Client.Send(entity);
        }

        public event EventHandler<EntityEventArgs> Received
        {
            add { lock (Client) Client.Received += value; }
            remove { lock (Client) Client.Received -= value; }
        }

        public event EventHandler<EntityEventArgs> Sent
        {
            add { lock (Client) Client.Sent += value; }
            remove { lock (Client) Client.Sent -= value; }
        }

        public event EventHandler<MessageEventArgs> SentData
        {
            add { lock (Client) Client.SentData += value; }
            remove { lock (Client) Client.SentData -= value; }
        }

        public event EventHandler<MessageEventArgs> ReceivedData
        {
            add { lock (Client) Client.ReceivedData += value; }
            remove { lock (Client) Client.ReceivedData -= value; }
        }

        /// <summary>
        /// Once IsDisposed reports true this returns at once, so repeated calls do nothing.
        /// Handlers come off before the inner client is disposed, so no hook runs for a client that
        /// is being torn down. The wrapped client is disposed on both the explicit and the
        /// finalizer path, but the reference is cleared only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            Unsubscribe(Client);
            Client.Dispose();

            if (disposing)
                Client = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Assigned in the constructor and cleared in Dispose; subclasses can use it to reach the
        /// wrapped client directly, outside the decorator's lock.
        /// </summary>
        protected ICommunicationClient Client { get; private set; }
    }
}
