/*
 * Tests of the XMPP client connection with stream management (PeltaFen.Xmpp) against the test Prosody
 * (tests/prosody/start.sh): login, the stream management handshake and acks, a refused login,
 * and stanzas exchanged between two connections.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using PeltaFen.Xmpp;
using PeltaFen.Xmpp.protocol.stream.feature.sm;
using PeltaFen.Xmpp.protocol.stream.feature.sm.v_3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xmpp.Tests
{
    public class XmppClientConnectionTests
    {
        private const string Domain = "consultant.example";
        /// <summary>
        /// Every wait in these tests is bounded by this span; if a wait runs out, its assert fails
        /// instead of blocking the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// A connection to the test server, with what it wrote and the events it raised recorded.
        /// </summary>
        private sealed class Session : IDisposable
        {
            public readonly XmppClientConnection Connection;
            /// <summary>
            /// Receives each XML string passed to OnWriteXml, in the order it was raised;
            /// WaitWritten drains it.
            /// </summary>
            public readonly BlockingCollection<string> Written = new BlockingCollection<string>();
            public readonly BlockingCollection<Message> Messages = new BlockingCollection<Message>();
            public readonly BlockingCollection<IQ> Iqs = new BlockingCollection<IQ>();
            public readonly ManualResetEventSlim LoggedIn = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Closed = new ManualResetEventSlim();
            public readonly ManualResetEventSlim SmEnabled = new ManualResetEventSlim();
            /// <summary>
            /// These three fields are plain fields set by handlers on event threads. Tests read
            /// them only after waiting on Closed or polling with SpinWait.SpinUntil.
            /// </summary>
            public Element AuthError;
            public Exception Error;
            public SmError SmError;

            /// <summary>
            /// Every handler is attached before Open, so events raised while connecting are
            /// recorded. The resource is a new GUID written as 32 hex digits, which gives each
            /// session its own full JID; MessageTo relies on that to address one session.
            /// </summary>
            public Session(string user, string password = "secret")
            {
                Connection = new XmppClientConnection
                {
                    Server = Domain,
                    ConnectServer = "127.0.0.1",
                    Username = user,
                    Password = password,
                    Resource = Guid.NewGuid().ToString("N")
                };
                Connection.OnWriteXml += (s, xml) => Written.Add(xml);
                Connection.OnMessage += (s, m) => Messages.Add(m);
                Connection.OnIq += (s, iq) => Iqs.Add(iq);
                Connection.OnLogin += s => LoggedIn.Set();
                Connection.OnClose += s => Closed.Set();
                Connection.OnAuthError += (s, e) => AuthError = e;
                Connection.OnError += (s, e) => Error = e;
                Connection.OnStreamManagementEnabled += (s, e) => SmEnabled.Set();
                Connection.OnStreamManagementError += (s, e) => SmError = e;
                Connection.Open();
            }

            public void WaitLogin()
            {
                // The failure text includes the last exception from OnError, or nothing after the
                // colon if none was raised.
                Assert.True(LoggedIn.Wait(Timeout), "no login: " + Error);
            }

            /// <summary>
            /// Waits for a written element that satisfies the condition.
            /// </summary>
            public string WaitWritten(Func<string, bool> condition)
            {
                // Non-matching entries are taken and dropped, so a later call cannot see them.
                // Each TryTake waits up to Timeout afresh, so the total wait can exceed Timeout
                // while writes keep coming. It returns null only after a gap of Timeout with no
                // write.
                string xml;
                while (Written.TryTake(out xml, Timeout))
                    if (condition(xml))
                        return xml;
                return null;
            }

            public void Dispose()
            {
                // Only closes the connection; the handlers stay attached.
                Connection.Close();
            }
        }

        private static Message MessageTo(Session to, string body)
        {
            // Addresses the full JID user@Domain/resource, so the message goes to exactly that
            // session's resource.
            return new Message { To = to.Connection.Username + "@" + Domain + "/" + to.Connection.Resource, Type = "chat", Body = body };
        }

        [Fact]
        public void LogsInEnablesStreamManagementAndAnswersAckRequests()
        {
            using (var s = new Session("operator"))
            {
                s.WaitLogin();
                Assert.True(s.Connection.Binded);
                // StartsWith is used because the enable element may carry attributes after the
                // namespace.
                Assert.NotNull(s.WaitWritten(x => x.StartsWith("<enable xmlns=\"urn:xmpp:sm:3\"")));
                Assert.True(s.SmEnabled.Wait(Timeout));
                Assert.True(s.Connection.StreamManadgementEnabled);

                // Since enabling, the session result and this message have arrived: the server's
                // <r/> after the message is answered with both counted.
                s.Connection.Send(MessageTo(s, "ping"));
                Message echo;
                // The message was sent to the session's own JID, so it comes back here. Taking it
                // first ensures the server's count already includes it before the ack is checked.
                Assert.True(s.Messages.TryTake(out echo, Timeout));
                Assert.NotNull(s.WaitWritten(x => x == "<a xmlns=\"urn:xmpp:sm:3\" h=\"2\"/>"));
                // If Closed is still unset, answering the ack request did not end the stream.
                Assert.False(s.Closed.IsSet, "closed: " + s.Error);
            }
        }

        [Fact]
        public void SecondEnableIsRefusedWithItsCondition()
        {
            using (var s = new Session("operator"))
            {
                s.WaitLogin();
                Assert.True(s.SmEnabled.Wait(Timeout));
                // Sends a second enable after stream management is already on. The server answers
                // with a failure that reaches OnStreamManagementError, and the test casts it to
                // Failed to read its condition.
                s.Connection.Send(new Enable());
                // SmError is a field, not an event, so the test polls it until it is set or
                // Timeout passes.
                Assert.True(SpinWait.SpinUntil(() => s.SmError != null, Timeout));
                Assert.Equal(ErrorCondition.UnexpectedRequest, ((Failed)s.SmError).Condition);
            }
        }

        [Fact]
        public void WrongPasswordRaisesAuthErrorAndNoLogin()
        {
            using (var s = new Session("operator", "wrong"))
            {
                // A wrong password is expected to end with the connection closing. Before that,
                // OnAuthError receives the server's "failure" element, and login and binding never
                // happen.
                Assert.True(s.Closed.Wait(Timeout));
                Assert.NotNull(s.AuthError);
                Assert.Equal("failure", s.AuthError.TagName);
                Assert.False(s.LoggedIn.IsSet);
                Assert.False(s.Connection.Binded);
            }
        }

        [Fact]
        public void MessageWithPayloadArrivesParsed()
        {
            using (var from = new Session("operator"))
            using (var to = new Session("operator2"))
            {
                from.WaitLogin();
                to.WaitLogin();
                // The < and & in the body test that escaping survives the round trip through the
                // server.
                var msg = MessageTo(to, "hello <you> & all");
                // A namespaced child with an attribute and a text subelement; the receiver checks
                // that all three come back parsed.
                var payload = new Element("data", null, "urn:test:payload");
                payload.SetAttribute("kind", "visitor");
                payload.SetTag("item", "42", "urn:test:payload");
                msg.AddChild(payload);
                from.Connection.Send(msg);

                Message got;
                Assert.True(to.Messages.TryTake(out got, Timeout));
                // Only the prefix is compared, because the sender's resource is a random GUID.
                Assert.StartsWith("operator@" + Domain + "/", got.From);
                Assert.Equal("hello <you> & all", got.Body);
                var data = got.SelectSingleElement("data", "urn:test:payload");
                Assert.NotNull(data);
                Assert.Equal("visitor", data.GetAttribute("kind"));
                Assert.Equal("42", data.GetTag("item"));
            }
        }

        [Fact]
        public void RefusedStanzaComesBackWithItsError()
        {
            using (var s = new Session("operator"))
            {
                s.WaitLogin();
                // Sent to a JID with no session. The first IQ taken from Iqs is treated as the
                // reply; it is not matched by Id "q1".
                var iq = new IQ { Type = "get", Id = "q1", To = "nobody@" + Domain + "/x" };
                iq.AddChild(new Element("query", null, "jabber:iq:version"));
                s.Connection.Send(iq);

                IQ reply;
                Assert.True(s.Iqs.TryTake(out reply, Timeout));
                Assert.Equal("error", reply.Type);
                Assert.Equal(ErrorType.cancel, reply.Error.Type);
                Assert.Equal(ErrorCondition.ServiceUnavailable, reply.Error.Condition);
            }
        }
    }
}
