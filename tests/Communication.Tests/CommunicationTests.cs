/*
 * Tests of the program's communication (PeltaFen.OnlineConsultant.Communication) against the test
 * Prosody (tests/prosody/start.sh): the production client from MultiProtocolCommunicationFactory
 * logs in, is refused, or is dropped when its login hangs; it exchanges entities with connections
 * playing the consultant server (system@consultant.example) and a visitor; two clients carry each
 * other the entities the client maps itself; the roster, presence and stanza errors come back as
 * entities; the server's replies are read with one dialog list alone and in any culture; and
 * MockClient logs in and answers as its code says.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Communication.Tests
{
    public class CommunicationTests
    {
        /// <summary>
        /// Each user name gets this domain appended to form a bare JID; the Peer also gives it as
        /// Server while its socket goes to 127.0.0.1.
        /// </summary>
        private const string Domain = "consultant.example";
        /// <summary>
        /// Bounds every wait in these tests; in the Take methods it applies to each item in turn,
        /// so a failing Take returns only after a full Timeout with nothing arriving.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Stanzas a Peer parses keep the jabber:client namespace, so element names are matched as
        /// Client + "message", Client + "body" and so on.
        /// </summary>
        private static readonly XNamespace Client = "jabber:client";

        /// <summary>
        /// A client as the program builds it, with the events it raised recorded.
        /// </summary>
        private sealed class Operator : IDisposable
        {
            /// <summary>
            /// Built by MultiProtocolCommunicationFactory, as the program builds it, so these tests
            /// exercise the production client.
            /// </summary>
            public readonly ICommunicationClient Client;
            /// <summary>
            /// Holds Client.State as read at each StateChanged, in order; tests join it with spaces
            /// and compare it to a string such as "Connecting Connected Authorizing Authorized
            /// Disconnected".
            /// </summary>
            public readonly List<CommunicationStateType> States = new List<CommunicationStateType>();
            /// <summary>
            /// Filled by the Received event and drained by Take, which puts back whatever it skips.
            /// </summary>
            public readonly BlockingCollection<EntityData> Received = new BlockingCollection<EntityData>();
            /// <summary>
            /// Set by the Login event; Failed is set by ConnectionError, and TimedOut by the
            /// factory's AuthorizationTimeoutCallback.
            /// </summary>
            public readonly ManualResetEventSlim LoggedIn = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Failed = new ManualResetEventSlim();
            public readonly ManualResetEventSlim TimedOut = new ManualResetEventSlim();
            /// <summary>
            /// The user id from the Login event; LogIn uses it to address the client's own
            /// presence.
            /// </summary>
            public string UserId;

            /// <summary>
            /// The defaults log in to the test server with the right password within 10 seconds;
            /// tests change password, port or timeout to make the login fail or hang.
            /// </summary>
            public Operator(string user, string password = "secret", string host = "127.0.0.1", int port = 5222, double authorizationSeconds = 10)
            {
                // The timeout and its callback are set on the factory before CreateClient.
                var factory = new MultiProtocolCommunicationFactory
                {
                    AuthorizationTimeout = TimeSpan.FromSeconds(authorizationSeconds),
                    AuthorizationTimeoutCallback = () => TimedOut.Set()
                };
                Client = factory.CreateClient();
                Client.UserName = user + "@" + Domain;
                Client.Password = password;
                Client.Host = host;
                Client.Port = port;
                // Records the client's State at the moment of the event, not anything from the
                // event arguments.
                Client.StateChanged += (s, e) => { lock (States) States.Add(Client.State); };
                Client.Login += (s, e) => { UserId = e.UserId; LoggedIn.Set(); };
                Client.ConnectionError += (s, e) => Failed.Set();
                Client.Received += (s, e) => Received.Add(e.Entity);
            }

            /// <summary>
            /// Logs in and says it is available, as the program does, so messages reach it.
            /// </summary>
            public Operator LogIn()
            {
                // Connect is asynchronous here: the result comes through the Login or
                // ConnectionError event.
                Client.Connect();
                Assert.True(LoggedIn.Wait(Timeout), "no login");
                // The presence names this user both as Contact and as Sender.
                Client.Send(new PresenceData("p-" + UserId) { Contact = new ContactData(UserId), Sender = new ContactData(UserId), State = ContactPresenceType.Available });
                // Waits for the client to report its own presence back, so the test goes on only
                // once the server has taken the available state; throws if it does not come within
                // Timeout.
                Take<PresenceData>(p => p.Contact.Id == UserId);
                return this;
            }

            /// <summary>
            /// Example: if the queue holds a PresenceData and then MessageData "m2",
            /// Take&lt;MessageData&gt;(x =&gt; x.Id == "m2") skips the presence, returns m2 and
            /// puts the presence back at the tail of the queue.
            /// </summary>
            public T Take<T>(Func<T, bool> condition) where T : EntityData
            {
                // What doesn't fit is kept for later takes: peers' stanzas may come in any order.
                var skipped = new List<EntityData>();
                try
                {
                    EntityData entity;
                    // Each TryTake waits up to Timeout, so the total wait starts over with every
                    // item that arrives.
                    while (Received.TryTake(out entity, Timeout))
                        if (entity is T && condition((T)entity))
                            return (T)entity;
                        else
                            skipped.Add(entity);
                    // The skipped entities are still restored by the finally block below.
                    throw new Xunit.Sdk.XunitException("not received: " + typeof(T).Name);
                }
                finally
                {
                    // Runs on return and on throw alike; skipped items go behind anything that
                    // arrived during the Take, so their order relative to later arrivals can
                    // change.
                    skipped.ForEach(Received.Add);
                }
            }

            /// <summary>
            /// Disconnect comes before Dispose; with nested using blocks, clients are disposed in
            /// reverse order of creation.
            /// </summary>
            public void Dispose()
            {
                Client.Disconnect();
                Client.Dispose();
            }
        }

        /// <summary>
        /// A plain XMPP connection playing the consultant server or a visitor.
        /// </summary>
        private sealed class Peer : IDisposable
        {
            /// <summary>
            /// A connection from PeltaFen.Xmpp used directly rather than through the factory, so
            /// tests can send raw XML and inspect the raw stanzas.
            /// </summary>
            public readonly PeltaFen.Xmpp.XmppClientConnection Connection;
            /// <summary>
            /// Each message, presence and iq received, parsed from its string form.
            /// </summary>
            public readonly BlockingCollection<XElement> Stanzas = new BlockingCollection<XElement>();

            /// <summary>
            /// Logs in, waits for the login and then sends presence; the constructor throws if the
            /// login does not happen within Timeout.
            /// </summary>
            public Peer(string user)
            {
                var loggedIn = new ManualResetEventSlim();
                // Server gives the JID domain, ConnectServer gives where the socket goes; a random
                // resource gives each Peer its own full JID, even next to an Operator of the same
                // account.
                Connection = new PeltaFen.Xmpp.XmppClientConnection
                {
                    Server = Domain,
                    ConnectServer = "127.0.0.1",
                    Username = user,
                    Password = "secret",
                    Resource = Guid.NewGuid().ToString("N")
                };
                Connection.OnLogin += s => loggedIn.Set();
                Connection.OnMessage += (s, e) => Stanzas.Add(XElement.Parse(e.ToString()));
                Connection.OnPresence += (s, e) => Stanzas.Add(XElement.Parse(e.ToString()));
                Connection.OnIq += (s, e) => Stanzas.Add(XElement.Parse(e.ToString()));
                Connection.Open();
                Assert.True(loggedIn.Wait(Timeout), "peer " + user + " did not log in");
                // Initial presence makes this resource available, so the server delivers messages
                // sent to the bare JID to it and sends it presence.
                Connection.Send("<presence/>");
            }

            /// <summary>
            /// Unlike Operator.Take, stanzas that do not fit are dropped for good.
            /// </summary>
            public XElement Take(Func<XElement, bool> condition)
            {
                XElement stanza;
                while (Stanzas.TryTake(out stanza, Timeout))
                    if (condition(stanza))
                        return stanza;
                throw new Xunit.Sdk.XunitException("peer received nothing that fits");
            }

            public void Dispose()
            {
                Connection.Close();
            }
        }

        private static ContactData Contact(string user)
        {
            return new ContactData(user + "@" + Domain);
        }

        /// <summary>
        /// Visitor details in the evrolor:data:client namespace; the tests check that name "Ann"
        /// and visits 3 come back as Info.Name and Info.VisitsCount.
        /// </summary>
        private static string ClientXml(string name)
        {
            return "<data xmlns='evrolor:data:client'><client_name>" + name + "</client_name>"
                + "<site>http://shop.example</site><page>Main</page><source>direct</source><location>Town</location>"
                + "<provider>Net</provider><organization>Org</organization><address>127.0.0.1</address>"
                + "<browser>Browser</browser><visits>3</visits><dialogs>1</dialogs><scan_pages>7</scan_pages></data>";
        }

        [Fact]
        public void FactoryClientConnectsAndLogsIn()
        {
            using (var op = new Operator("operator"))
            {
                op.Client.Connect();
                Assert.True(op.LoggedIn.Wait(Timeout), "no login");
                Assert.Equal("operator@" + Domain, op.UserId);
                Assert.Equal(CommunicationStateType.Authorized, op.Client.State);

                op.Client.Disconnect();
                // Disconnect is called before Dispose, so Disconnected is already recorded when
                // the sequence is checked.
                Assert.Equal("Connecting Connected Authorizing Authorized Disconnected", string.Join(" ", op.States));
            }
        }

        /// <summary>
        /// Covers two paths: the server refusing the password, and the socket connection being
        /// refused.
        /// </summary>
        [Fact]
        public void RefusedLoginOrSocketGivesConnectionErrorAndEndsDisconnected()
        {
            // A port nothing listens on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port; stopping the listener leaves that port
            // closed, so connecting to it is refused.
            listener.Start();
            int closed = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var wrong = new Operator("operator", "wrong"))
            using (var nowhere = new Operator("operator", port: closed))
            {
                foreach (var op in new[] { wrong, nowhere })
                {
                    op.Client.Connect();
                    Assert.True(op.Failed.Wait(Timeout), "no connection error");
                    // Gives the client 200 ms after the error before Disconnected is required both
                    // as the current State and as the last recorded one.
                    Thread.Sleep(200);
                    Assert.Equal(CommunicationStateType.Disconnected, op.Client.State);
                    Assert.Equal(CommunicationStateType.Disconnected, op.States.Last());
                    Assert.False(op.LoggedIn.IsSet);
                }
            }
        }

        [Fact]
        public void ServerRefusalGivesItsReasonAsTheErrorMessage()
        {
            // A server that refuses the login and says why (ComManager reads the code as the
            // rejection: 305, the end of the test period).
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Serves one socket and then ends; Join in the finally block waits for it.
            var server = new Thread(() =>
            {
                using (var socket = listener.AcceptSocket())
                {
                    var buffer = new byte[4096];
                    // Reads once from the client (content ignored, up to 4096 bytes) and then
                    // replies, so each reply follows the client's next write: first its stream
                    // header, then its authentication.
                    Action<string> answer = xml => { socket.Receive(buffer); socket.Send(System.Text.Encoding.UTF8.GetBytes(xml)); };
                    // The stream header and features, offering only the PLAIN mechanism.
                    answer("<stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0' id='s'>"
                        + "<stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN</mechanism></mechanisms></stream:features>");
                    // A SASL failure whose text element carries 305; the test requires that text
                    // as the ConnectionError message.
                    answer("<failure xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><not-authorized/><text>305</text></failure>");
                    // Keeps the socket open long enough for the client to read the failure.
                    Thread.Sleep(500);
                }
            });
            server.Start();
            try
            {
                using (var op = new Operator("operator", port: ((IPEndPoint)listener.LocalEndpoint).Port))
                {
                    string message = null;
                    // A second handler next to the Operator's own; it records the message, which
                    // is set on another thread and so is polled with SpinUntil below.
                    op.Client.ConnectionError += (s, e) => message = e.Message;
                    op.Client.Connect();
                    Assert.True(SpinWait.SpinUntil(() => message != null, Timeout), "no connection error");
                    Assert.Equal("305", message);
                }
            }
            finally
            {
                // The thread is joined before the listener is stopped.
                server.Join();
                listener.Stop();
            }
        }

        [Fact]
        public void LoginThatHangsIsDroppedAfterAuthorizationTimeout()
        {
            // A server that accepts the socket and never answers the stream.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // A one-second authorization timeout, so the callback runs well within Timeout.
                using (var op = new Operator("operator", port: ((IPEndPoint)listener.LocalEndpoint).Port, authorizationSeconds: 1))
                {
                    op.Client.Connect();
                    Assert.True(op.TimedOut.Wait(Timeout), "the timeout callback did not run");
                    Thread.Sleep(200);
                    Assert.Equal(CommunicationStateType.Disconnected, op.Client.State);
                    // Connected must be among the recorded states, so the drop came after the
                    // socket connected and not from a refused connection.
                    Assert.Contains(CommunicationStateType.Connected, op.States);
                    Assert.False(op.LoggedIn.IsSet);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void OperatorExchangesEntitiesWithServerAndVisitor()
        {
            // Both peers log in before the operator does.
            using (var system = new Peer("system"))
            using (var visitor = new Peer("visitor"))
            using (var op = new Operator("operator").LogIn())
            {
                var me = Contact("operator");
                // The DialogId travels as the message's thread, and the Text as its body, as the
                // visitor's checks below show.
                op.Client.Send(new MessageData("m1") { Contact = Contact("visitor"), Sender = me, DialogId = "d1", Text = "Hello", Direction = DirectionType.Outgoing });
                // The site list request reaches the system peer as a data element in the
                // evrolor:data:sites namespace.
                op.Client.Send(new SiteListData("s1") { Contact = Contact("system"), Sender = me, Direction = DirectionType.Outgoing });

                var message = visitor.Take(x => x.Name == Client + "message" && (string)x.Attribute("id") == "m1");
                Assert.Equal("Hello", (string)message.Element(Client + "body"));
                Assert.Equal("d1", (string)message.Element(Client + "thread"));
                var request = system.Take(x => (string)x.Attribute("id") == "s1");
                Assert.NotNull(request.Element(XName.Get("data", "evrolor:data:sites")));

                // The reply reuses the request's id s1, so the SiteListData taken below has Id
                // "s1"; its visitors attribute '3' comes back as the number 3.
                system.Connection.Send("<message to='operator@consultant.example' id='s1' type='headline'><data xmlns='evrolor:data:sites'>"
                    + "<site id='7' name='Shop' address='http://shop.example' visitors='3'/></data></message>");
                // A headline message with a thread, a body and visitor details is read as a
                // ClientData invitation, and a chat message is read as an incoming MessageData.
                visitor.Connection.Send("<message to='operator@consultant.example' id='c1' type='headline'><thread>d2</thread>"
                    + "<body>Help me</body>" + ClientXml("Ann") + "</message>");
                visitor.Connection.Send("<message to='operator@consultant.example' id='m2' type='chat'><thread>d2</thread><body>Anyone?</body></message>");

                var sites = op.Take<SiteListData>(x => x.Id == "s1");
                Assert.Equal(CommandResultType.Ok, sites.Result);
                var site = Assert.Single(sites.Sites);
                Assert.Equal(new object[] { "7", "Shop", "http://shop.example", 3 }, new object[] { site.Id, site.Name, site.Address, site.VisitorsCount });

                var invitation = op.Take<ClientData>(x => x.Id == "c1");
                // On the receiving side, Contact is the visitor who sent the invitation.
                Assert.Equal("visitor@" + Domain, invitation.Contact.Id);
                Assert.Equal("d2", invitation.DialogId);
                Assert.Equal("Help me", invitation.Text);
                Assert.Equal("Ann", invitation.Info.Name);
                Assert.Equal(3, invitation.Info.VisitsCount);

                var reply = op.Take<MessageData>(x => x.Id == "m2");
                Assert.Equal(DirectionType.Incoming, reply.Direction);
                Assert.Equal("visitor@" + Domain, reply.Sender.Id);
                Assert.Equal("d2", reply.DialogId);
                Assert.Equal("Anyone?", reply.Text);
            }
        }

        [Fact]
        public void EntitiesMappedByTheClientTravelIntact()
        {
            // Both operators log in; first sends and second receives, so each entity passes
            // through the client's mapping in both directions.
            using (var second = new Operator("operator2").LogIn())
            using (var first = new Operator("operator").LogIn())
            {
                var to = Contact("operator2");
                // This ClientData has no DialogId of its own; on arrival its DialogId is "d", the
                // DialogId of the redirect that carried it.
                var client = new ClientData("c") { Contact = Contact("visitor"), Info = new ClientInfo { Name = "Ann", VisitsCount = 2 } };
                first.Client.Send(new RedirectDialogNotificationData("n1") { Contact = to, DialogId = "d", DependentContact = Contact("visitor"), Comment = "take it" });
                first.Client.Send(new ViewChangedNotificationData("n2") { Contact = to, DialogId = "d", Page = "Prices", Source = "http://shop.example/prices" });
                first.Client.Send(new ComposingNotificationData("n3") { Contact = to, DialogId = "d", Text = "typing" });
                first.Client.Send(new ChatStateNotificationData("n4") { Contact = to, DialogId = "d", State = ChatStateType.Paused });
                first.Client.Send(new RedirectDialogData("r1") { Contact = to, DialogId = "d", Client = client, Comment = "yours", Result = CommandResultType.NotFinished });
                first.Client.Send(new IgnoreDialogData("i1") { Contact = to, DialogId = "d", Result = CommandResultType.NotSupported });
                // The answer to a redirect, as RedirectInvitationWindow sends it: the visitor's details cleared.
                first.Client.Send(new RedirectDialogData("r2") { Contact = to, DialogId = "d", Client = new ClientData("c") { Contact = Contact("visitor"), Info = null }, Result = CommandResultType.Ok });

                var redirect = second.Take<RedirectDialogNotificationData>(x => x.Id == "n1");
                // On arrival, Contact holds the sender (operator), not the addressee.
                Assert.Equal(new[] { "d", "visitor@" + Domain, "take it", "operator@" + Domain },
                    new[] { redirect.DialogId, redirect.DependentContact.Id, redirect.Comment, redirect.Contact.Id });
                var view = second.Take<ViewChangedNotificationData>(x => x.Id == "n2");
                Assert.Equal(new[] { "Prices", "http://shop.example/prices" }, new[] { view.Page, view.Source });
                Assert.Equal("typing", second.Take<ComposingNotificationData>(x => x.Id == "n3").Text);
                Assert.Equal(ChatStateType.Paused, second.Take<ChatStateNotificationData>(x => x.Id == "n4").State);
                var dialog = second.Take<RedirectDialogData>(x => x.Id == "r1");
                Assert.Equal(CommandResultType.NotFinished, dialog.Result);
                Assert.Equal("yours", dialog.Comment);
                Assert.Equal("visitor@" + Domain, dialog.Client.Contact.Id);
                Assert.Equal("d", dialog.Client.DialogId);
                Assert.Equal(new object[] { "Ann", 2 }, new object[] { dialog.Client.Info.Name, dialog.Client.Info.VisitsCount });
                Assert.Equal(CommandResultType.NotSupported, second.Take<IgnoreDialogData>(x => x.Id == "i1").Result);
                var answer = second.Take<RedirectDialogData>(x => x.Id == "r2");
                Assert.Equal(new object[] { CommandResultType.Ok, "visitor@" + Domain }, new object[] { answer.Result, answer.Client.Contact.Id });
            }
        }

        [Fact]
        public void RosterAndPresenceComeFromTheServer()
        {
            // The Peer logs in to the same account on its own resource, so roster changes it makes
            // are pushed to the Operator's client too.
            using (var op = new Operator("operator").LogIn())
            using (var other = new Peer("operator"))
            {
                var me = Contact("operator");
                // The roster is fetched and its answer taken before any change, so the pushes
                // below are not confused with the first answer.
                op.Client.Send(new ContactListData("roster") { Contact = me, Sender = me });
                op.Take<ContactListData>(x => x.Id == "roster");

                // A roster set that adds operator2 with a name and one group; the push reaches the
                // client as ModifyContactListData with action UpdateItems.
                other.Connection.Send("<iq type='set' id='add'><query xmlns='jabber:iq:roster'><item jid='operator2@consultant.example' name='Second'>"
                    + "<group>Operators</group></item></query></iq>");
                var added = op.Take<ModifyContactListData>(x => x.Action == ContactListActionType.UpdateItems);
                var item = Assert.Single(added.Items);
                Assert.Equal(new[] { "operator2@" + Domain, "Second", "Operators" }, new[] { item.Id, item.Name, item.Groups.Single() });

                op.Client.Send(new ContactListData("roster2") { Contact = me, Sender = me });
                // Roster pushes are excluded, so only the answer to roster2 counts; it must list
                // operator2 now.
                Assert.Contains(op.Take<ContactListData>(x => x.Id == "roster2" && !(x is ModifyContactListData)).Items, x => x.Id == "operator2@" + Domain);

                // Subscription 'remove' comes back as action DeleteItems.
                other.Connection.Send("<iq type='set' id='remove'><query xmlns='jabber:iq:roster'><item jid='operator2@consultant.example' subscription='remove'/></query></iq>");
                Assert.Equal("operator2@" + Domain, op.Take<ModifyContactListData>(x => x.Action == ContactListActionType.DeleteItems).Items.Single().Id);

                // The Away state goes out as a show element holding "away", and the client also
                // reports its own presence as Away.
                op.Client.Send(new PresenceData("away") { Contact = me, Sender = me, State = ContactPresenceType.Away });
                Assert.Equal("away", (string)other.Take(x => x.Name == Client + "presence" && x.Element(Client + "show") != null).Element(Client + "show"));
                op.Take<PresenceData>(x => x.Contact.Id == me.Id && x.State == ContactPresenceType.Away);
            }
        }

        [Fact]
        public void StanzaErrorsReachTheEntity()
        {
            using (var system = new Peer("system"))
            using (var op = new Operator("operator").LogIn())
            {
                var me = Contact("operator");
                // Sent to an account that the test server answers with an error; the bounce comes
                // back as a MessageData with the same id, condition ServiceUnavailable and type
                // Cancel.
                op.Client.Send(new MessageData("lost") { Contact = Contact("nobody"), Sender = me, DialogId = "d", Text = "anyone?" });
                var bounced = op.Take<MessageData>(x => x.Id == "lost");
                Assert.Equal(ErrorCondition.ServiceUnavailable, bounced.Error.Condition);
                Assert.Equal(ErrorType.Cancel, bounced.Error.Type);

                op.Client.Send(new DialogsData("dialogs") { Contact = Contact("system"), Sender = me, Direction = DirectionType.Outgoing });
                // The full JID of the operator's resource, taken from the request's from
                // attribute, so the error below is addressed to that resource.
                var full = (string)system.Take(x => (string)x.Attribute("id") == "dialogs").Attribute("from");
                // An error message carrying the evrolor:notification element with event
                // begin_dialog, read as BeginDialogNotificationData; type 'session' comes back as
                // ErrorType.Session and item-not-found as ItemNotFound.
                system.Connection.Send("<message to='" + full + "' id='b1' type='error'><thread>d5</thread><x xmlns='evrolor:notification' event='begin_dialog'/>"
                    + "<error type='session'><item-not-found xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></message>");
                var begin = op.Take<BeginDialogNotificationData>(x => x.Id == "b1");
                Assert.Equal("d5", begin.DialogId);
                Assert.Equal(ErrorType.Session, begin.Error.Type);
                Assert.Equal(ErrorCondition.ItemNotFound, begin.Error.Condition);
            }
        }

        [Fact]
        public void ServerRepliesAreReadWithOneDialogListAloneAndInAnyCulture()
        {
            // The converter with which the client reads what the consultant server sends.
            var converter = new PeltaFen.OnlineConsultant.Communication.Data.Converters.XmlConverterV1 { BareJid = true };
            // The data element holds only new dialogs; OpenDialogs must come back empty, not null.
            var dialogs = (DialogsData)converter.FromXml(XElement.Parse("<message xmlns='jabber:client' from='system@consultant.example' id='d1'>"
                + "<data xmlns='evrolor:data:dialogs:new'><message id='c1' from='visitor@consultant.example'><thread>d2</thread>"
                + ClientXml("Ann") + "</message></data></message>"));
            Assert.Empty(dialogs.OpenDialogs);
            Assert.Equal("Ann", Assert.Single(dialogs.NewDialogs).Info.Name);

            // A visitor's time on the site comes in seconds with a decimal point, also where the
            // culture writes a decimal comma.
            var culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU writes decimals with a comma; the presence value 90.5 must still read as 90.5
            // seconds.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                var visitors = (VisitorListData)converter.FromXml(XElement.Parse("<message xmlns='jabber:client' from='system@consultant.example' id='v1'>"
                    + "<data xmlns='evrolor:data:visitors'><visitor><site>http://shop.example</site><page>Main</page><source>direct</source>"
                    + "<location>Town</location><provider>Net</provider><organization>Org</organization><address>127.0.0.1</address>"
                    + "<browser>Browser</browser><visits>3</visits><dialogs>1</dialogs><scan_pages>7</scan_pages><presence>90.5</presence>"
                    + "<status>view</status><id>visitor@consultant.example</id><dialog_id>d2</dialog_id><operator_id>operator@consultant.example</operator_id>"
                    + "<site_id>7</site_id></visitor></data></message>"));
                Assert.Equal(TimeSpan.FromSeconds(90.5), Assert.Single(visitors.Visitors).Info.TimeOfPresence);
            }
            finally
            {
                // The thread's culture is restored even when the assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MockClientLogsInAndAnswers()
        {
            // MockClient needs no server; these assertions fix what it does.
            using (var mock = new MockClient { UserName = "operator@" + Domain })
            {
                var states = new List<CommunicationStateType>();
                var received = new BlockingCollection<EntityData>();
                var login = new ManualResetEventSlim();
                string user = null;
                mock.StateChanged += (s, e) => { lock (states) states.Add(mock.State); };
                mock.Login += (s, e) => { user = e.UserId; login.Set(); };
                mock.Received += (s, e) => received.Add(e.Entity);

                mock.Connect();
                Assert.True(login.Wait(Timeout), "no login");
                Assert.Equal("operator@" + Domain, user);
                // Unlike the real client's states, there is no Authorizing step here.
                Assert.Equal("Connecting Connected Authorized", string.Join(" ", states));

                mock.Send(new MessageData("m") { Contact = Contact("visitor"), DialogId = "d", Text = "Hello" });
                EntityData echo;
                Assert.True(received.TryTake(out echo, Timeout));
                Assert.IsType<MessageData>(echo);
                // The echo keeps the message's Id and DialogId but comes back Incoming.
                Assert.Equal(new object[] { "m", DirectionType.Incoming, "d" }, new object[] { echo.Id, echo.Direction, echo.DialogId });

                // A roster request gives the roster and then one presence per contact in it, in
                // the roster's order; here there are two contacts.
                mock.Send(new ContactListData("r") { Contact = Contact("operator") });
                EntityData roster, first, second;
                Assert.True(received.TryTake(out roster, Timeout));
                Assert.True(received.TryTake(out first, Timeout));
                Assert.True(received.TryTake(out second, Timeout));
                var items = ((ContactListData)roster).Items.ToList();
                Assert.Equal(2, items.Count);
                Assert.Equal(items.Select(x => x.Id), new[] { first, second }.Select(x => ((PresenceData)x).Contact.Id));
            }
        }
    }
}
