/*
 * Tests of the program's connection manager (ComManager) as the program drives it, against the
 * test Prosody (tests/prosody/start.sh) with a second connection playing the consultant server
 * (system@consultant.example): login and a refused login, requests queued before login and a
 * message queued across a reconnect, the server's notifications as typed events, and a session
 * the server drops. The client comes from the program's settings, pointed at 127.0.0.1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using agsXMPP.protocol.client;
using PeltaFen.OnlineConsultant;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Communication.Data.Converters;
using PeltaFen.OnlineConsultant.Properties;
using Xunit;

using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    public class ComManagerTests : IDisposable
    {
        private const string Domain = "consultant.example";
        private const string OperatorId = "operator@consultant.example";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        private static readonly ContactData Me = new ContactData(OperatorId);
        private static readonly ContactData System = new ContactData("system@" + Domain);

        private readonly ComManager _com;
        private readonly List<string> _log = new List<string>();
        private readonly List<EntityData> _sent = new List<EntityData>();
        private readonly List<EntityData> _received = new List<EntityData>();

        static ComManagerTests()
        {
            // What the program's start-up provides: (Mono having no WPF) the WPF types that the
            // settings class and AppManager name, and the DataDirectory where
            // EventTracer keeps its reports.
            WpfTypes.Install();
            var dataDirectory = Path.Combine(Path.GetTempPath(), "Core.Tests");
            Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            Settings.Default["ServerHost"] = "127.0.0.1";
            Settings.Default["ReconnectTimeout"] = TimeSpan.FromSeconds(1);
        }

        public ComManagerTests()
        {
            _com = ComManager.Instance;
            _com.ConnectionChanged += (s, e) => Log("Connection " + e.ConnectionState);
            _com.AuthorizationChanged += (s, e) => Log("Authorization " + e.AuthorizationState);
            _com.Login += OnLogin;
            _com.Logout += OnLogout;
            _com.ReconnectionTimerStarted += OnReconnectionTimerStarted;
            _com.Sent += OnSent;
            _com.Received += OnReceived;
            _com.NotificationBeginDialogReceived += (s, e) => Log("BeginDialog " + e.Entity.DialogId);
            _com.DataMessageHistoryInfoReceived += (s, e) => Log("HistoryInfo " + e.Entity.Id);
        }

        public void Dispose()
        {
            // The manager is one for the process: the next test starts from a closed session.
            _com.Login -= OnLogin;
            _com.Logout -= OnLogout;
            _com.ReconnectionTimerStarted -= OnReconnectionTimerStarted;
            _com.Sent -= OnSent;
            _com.Received -= OnReceived;
            _com.StopReconnectionTimer();
            _com.ResetAuthorization();
            _com.ClearQueue();
            _com.Disconnect(null);
        }

        private void OnLogin(object sender, PeltaFen.OnlineConsultant.Communication.Events.LoginEventArgs e) { Log("Login " + e.UserId); }
        private void OnLogout(object sender, PeltaFen.OnlineConsultant.Communication.Events.LoginEventArgs e) { Log("Logout " + e.UserId); }
        private void OnReconnectionTimerStarted(object sender, EventArgs e) { Log("ReconnectionTimerStarted"); }
        private void OnSent(object sender, PeltaFen.OnlineConsultant.Communication.Events.EntityEventArgs e) { lock (_log) _sent.Add(e.Entity); }
        private void OnReceived(object sender, PeltaFen.OnlineConsultant.Communication.Events.EntityEventArgs e) { lock (_log) _received.Add(e.Entity); }

        private void Log(string entry)
        {
            lock (_log) _log.Add(entry);
        }

        private string[] Logged
        {
            get { lock (_log) return _log.ToArray(); }
        }

        private T[] Snapshot<T>(List<T> list)
        {
            lock (_log) return list.ToArray();
        }

        private void WaitFor(string entry)
        {
            Assert.True(SpinWait.SpinUntil(() => Logged.Contains(entry), Timeout),
                "no \"" + entry + "\" in: " + string.Join(", ", Logged));
        }

        private void Connect(string password = "secret")
        {
            // As the authorization window passes the login: no domain, '@' and dots made '_'.
            _com.UserName = "operator";
            _com.Password = password;
            _com.ReconnectionEnabled = true;
            _com.ConnectAsync(null);
        }

        /// <summary>
        /// Sends a message to the peer and returns the operator's full JID as the peer saw it.
        /// </summary>
        private string Ping(Peer peer, string text)
        {
            _com.AddToQueue(CommandBuilder.OutgoingMessage("dialog-ping", System, text, Me));
            return peer.WaitMessage(text).From;
        }

        [Fact]
        public void LogsInAndIsRefusedWithBadPassword()
        {
            Connect();
            WaitFor("Login " + OperatorId);
            // Connecting until authorized; AuthorizationChanged first, so the window that ConnectionChanged shows stays.
            Assert.Equal(new[] { "Authorization Authorizing", "Connection Connecting", "Authorization Authorized",
                                 "Connection Connected", "Login " + OperatorId }, Logged);
            Assert.True(_com.Authorized);

            // The operator's own disconnect ends the session without a reconnection.
            _com.Disconnect(null);
            _com.ResetAuthorization();
            WaitFor("Logout " + OperatorId);
            Assert.Equal(ConnectionStateType.Disconnected, _com.ConnectionState);

            lock (_log) _log.Clear();
            Connect("wrong");
            Assert.True(SpinWait.SpinUntil(() => _com.ConnectionState == ConnectionStateType.Disconnected &&
                                                 _com.AuthorizationState == AuthorizationStateType.Unauthorized, Timeout));
            Thread.Sleep(1500);
            Assert.DoesNotContain(Logged, e => e.StartsWith("Login") || e == "ReconnectionTimerStarted");
            Assert.Equal(ConnectionRejectionType.Unknown, _com.ConnectionRejection);
        }

        [Fact]
        public void RequestsQueuedBeforeLoginGoOutInOrder()
        {
            using (var peer = new Peer("system"))
            {
                // The login requests as AppManager.CommonLoginActions queues them, then a message.
                var queued = new EntityData[]
                {
                    CommandBuilder.PersonalDataRequest(Me),
                    CommandBuilder.RosterRequest(Me),
                    CommandBuilder.UpdatePresenceCommand(ContactPresenceType.Available, Me),
                    CommandBuilder.OutgoingMessage("dialog-1", System, "hello", Me)
                };
                foreach (var entity in queued)
                    _com.AddToQueue(entity);
                Assert.Equal(queued, _com.OutgoingQueue);

                // Nothing goes out while disconnected, and waiting for it does not hang.
                var watch = Stopwatch.StartNew();
                _com.WaitForSendAll();
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(1));
                Assert.Empty(Snapshot(_sent));

                Connect();
                Assert.True(SpinWait.SpinUntil(() => Snapshot(_sent).Length == queued.Length, Timeout));
                Assert.Equal(queued.Select(e => e.Id), Snapshot(_sent).Select(e => e.Id));
                Assert.Empty(_com.OutgoingQueue);

                Assert.Equal("dialog-1", peer.WaitMessage("hello").Thread);
                // The server answers the roster request under its id.
                Assert.True(SpinWait.SpinUntil(() => Snapshot(_received).Any(e => e is ContactListData && e.Id == queued[1].Id), Timeout));
            }
        }

        [Fact]
        public void ServerNotificationsArriveAsTypedEvents()
        {
            using (var peer = new Peer("system"))
            {
                Connect();
                WaitFor("Login " + OperatorId);
                var jid = Ping(peer, "hi");

                peer.Send("<message to='" + jid + "' id='n1' type='headline'><thread>dialog-2</thread>" +
                          "<x xmlns='evrolor:notification' event='begin_dialog'/></message>");
                WaitFor("BeginDialog dialog-2");
                Assert.Contains(Snapshot(_received), e => e is BeginDialogNotificationData && e.Id == "n1");

                var info = new MessageHistoryInfoData("h1")
                {
                    Contact = new PeltaFen.OnlineConsultant.Communication.Data.ContactData(OperatorId),
                    Sender = System,
                    DialogId = "dialog-2",
                    Count = 3
                };
                var xml = new XmlConverterV1 { BareJid = true }.ToXml(info);
                xml.SetAttributeValue("to", jid);
                peer.Send(xml.ToString());
                WaitFor("HistoryInfo h1");
            }
        }

        /// <summary>
        /// Logs in, then has the server drop the session: a second login with the same resource
        /// makes the server close the first one. The returned peer holds that second login.
        /// </summary>
        private Peer DropSession(Peer peer, bool reconnect = true)
        {
            Connect();
            WaitFor("Login " + OperatorId);
            _com.ReconnectionEnabled = reconnect;
            var jid = Ping(peer, "before the drop");
            lock (_log) _log.Clear();
            return new Peer("operator", jid.Substring(jid.IndexOf('/') + 1));
        }

        [Fact]
        public void DroppedSessionStaysAuthorizedAndReconnects()
        {
            using (var peer = new Peer("system"))
            {
                using (DropSession(peer))
                {
                    WaitFor("Connection Disconnected");
                    Assert.True(_com.Authorized);
                    WaitFor("ReconnectionTimerStarted");

                    // Queued while disconnected, sent after the reconnect.
                    _com.AddToQueue(CommandBuilder.OutgoingMessage("dialog-3", System, "after", Me));
                    WaitFor("Login " + OperatorId);
                    peer.WaitMessage("after");
                    Assert.DoesNotContain("Authorization Unauthorized", Logged);
                }

                _com.ResetAuthorization();
                WaitFor("Logout " + OperatorId);
                Assert.False(_com.Authorized);
            }
        }

        [Fact]
        public void CancelDuringReconnectEndsTheSession()
        {
            using (var peer = new Peer("system"))
            {
                // The sign-in window's Cancel, once, as the reconnect attempt begins (Connecting, Authorized).
                EventHandler<PeltaFen.OnlineConsultant.Events.ConnectionChangedEventArgs> cancel = null;
                cancel = (s, e) =>
                {
                    if (e.ConnectionState != ConnectionStateType.Connecting)
                        return;
                    _com.ConnectionChanged -= cancel;
                    _com.CancelConnectionAsync();
                };
                using (DropSession(peer))
                {
                    _com.ConnectionChanged += cancel;
                    WaitFor("Logout " + OperatorId);
                    Thread.Sleep(1500);
                    Assert.Equal(ConnectionStateType.Disconnected, _com.ConnectionState);
                    Assert.False(_com.Authorized);
                    Assert.DoesNotContain("Login " + OperatorId, Logged);
                }
            }
        }

        [Fact]
        public void DroppedSessionWithoutReconnectionEndsUnauthorized()
        {
            using (var peer = new Peer("system"))
            {
                using (DropSession(peer, false))
                {
                    WaitFor("Authorization Unauthorized");
                    Assert.Equal(ConnectionStateType.Disconnected, _com.ConnectionState);
                    Assert.Equal(ConnectionRejectionType.Unknown, _com.ConnectionRejection);
                    Assert.DoesNotContain("ReconnectionTimerStarted", Logged);
                }

                // The session's data is cleared only when the operator signs out.
                _com.ResetAuthorization();
                WaitFor("Logout " + OperatorId);
            }
        }

        /// <summary>
        /// A connection of its own to the test server: plays system@consultant.example, or takes
        /// over another session's resource.
        /// </summary>
        private sealed class Peer : IDisposable
        {
            private readonly agsXMPP.XmppClientConnection _connection;
            private readonly BlockingCollection<Message> _messages = new BlockingCollection<Message>();
            private readonly ManualResetEventSlim _loggedIn = new ManualResetEventSlim();

            public Peer(string user, string resource = null)
            {
                _connection = new agsXMPP.XmppClientConnection
                {
                    Server = Domain,
                    ConnectServer = "127.0.0.1",
                    Username = user,
                    Password = "secret",
                    Resource = resource ?? Guid.NewGuid().ToString("N")
                };
                _connection.OnMessage += (s, m) => _messages.Add(m);
                _connection.OnLogin += s => { _connection.Send("<presence/>"); _loggedIn.Set(); };
                _connection.Open();
                Assert.True(_loggedIn.Wait(Timeout), "the peer " + user + " did not log in");
            }

            public void Send(string xml)
            {
                _connection.Send(xml);
            }

            public Message WaitMessage(string body)
            {
                Message message;
                while (_messages.TryTake(out message, Timeout))
                    if (message.Body == body)
                        return message;
                throw new TimeoutException("no message \"" + body + "\"");
            }

            public void Dispose()
            {
                _connection.Close();
            }
        }
    }
}
