/*
 * Stands in for the agsXMPP library: a client connection over a direct TCP socket, without TLS.
 * Open connects on its own thread and writes the stream header; the reader thread then signs in
 * with SASL PLAIN, restarts the stream, binds the resource, starts the session and raises OnLogin,
 * and after that hands each message, presence and iq stanza to its event. The stream header and
 * each element read go through the two virtual StreamParser* methods, which subclasses override
 * and call through base. A whitespace is sent every KeepAliveInterval seconds when KeepAlive is
 * on.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using agsXMPP.Net;
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;

namespace agsXMPP
{
    public class XmppClientConnection
    {
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private StreamParser _parser;
        private Timer _keepAliveTimer;
        private volatile bool _closed = true;
        private bool _restart;
        private bool _sessionOffered;
        private string _bindId;
        private string _sessionId;
        private int _nextId;

        public XmppClientConnection()
            : this(SocketConnectionType.Direct)
        {
        }

        /// <summary>
        /// The type argument is ignored in this stub, so every connection uses a direct TCP socket;
        /// agsXMPP uses this argument to choose how it reaches the server, for example over BOSH.
        /// </summary>
        public XmppClientConnection(SocketConnectionType type)
        {
            Port = 5222;
            KeepAliveInterval = 120;
        }

        #region Settings
        /// <summary>
        /// The XMPP domain of the account.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// The host to connect to; when empty, Server.
        /// </summary>
        public string ConnectServer { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Resource { get; set; }

        public bool KeepAlive { get; set; }

        /// <summary>
        /// Seconds between two whitespace keep-alives.
        /// </summary>
        public int KeepAliveInterval { get; set; }
        #endregion

        #region State
        public bool Authenticated { get; private set; }

        public bool Binded { get; private set; }
        #endregion

        #region Events
        public event XmppConnectionStateHandler OnXmppConnectionStateChanged;
        public event ObjectHandler OnLogin;
        public event ObjectHandler OnBinded;
        public event XmppElementHandler OnAuthError;
        public event ErrorHandler OnError;
        public event ObjectHandler OnClose;
        public event MessageHandler OnMessage;
        public event PresenceHandler OnPresence;
        public event IqHandler OnIq;
        public event XmlHandler OnWriteXml;
        #endregion

        /// <summary>
        /// Starts connecting and returns at once; the outcome arrives through the events.
        /// </summary>
        public void Open()
        {
            _closed = false;
            Authenticated = false;
            Binded = false;
            SetState(XmppConnectionState.Connecting);
            new Thread(Run) { IsBackground = true, Name = "XMPP reader" }.Start();
        }

        /// <summary>
        /// Ends the stream and closes the socket; OnClose is raised once.
        /// </summary>
        public void Close()
        {
            if (_closed)
                return;
            try
            {
                if (_stream != null)
                    Send("</stream:stream>");
            }
            catch (Exception)
            {
                // The socket may already be gone; it is closed below anyway.
            }
            Shutdown();
        }

        public void Send(Element e)
        {
            Send(e.ToString());
        }

        public void Send(string xml)
        {
            var data = Encoding.UTF8.GetBytes(xml);
            lock (_sendLock)
            {
                if (_stream == null)
                    throw new InvalidOperationException("The connection is not open.");
                _stream.Write(data, 0, data.Length);
            }
            var handler = OnWriteXml;
            if (handler != null)
                handler(this, xml);
        }

        private void Run()
        {
            try
            {
                // Stanzas go out at once; with Nagle a small write waits for the previous one's ACK.
                var client = new TcpClient { NoDelay = true };
                _client = client;
                // An empty ConnectServer falls back straight to Server in this stub; agsXMPP can
                // instead find the host through a DNS SRV lookup when its AutoResolveConnectServer
                // setting is on.
                client.Connect(string.IsNullOrEmpty(ConnectServer) ? Server : ConnectServer, Port);
                lock (_sendLock)
                    _stream = client.GetStream();
                if (_closed)
                {
                    client.Close();
                    return;
                }
                SetState(XmppConnectionState.Connected);
                if (KeepAlive && KeepAliveInterval > 0)
                    _keepAliveTimer = new Timer(SendKeepAlive, null, KeepAliveInterval * 1000, KeepAliveInterval * 1000);

                do
                {
                    _restart = false;
                    SendStreamHeader();
                    _parser = new StreamParser(_stream);
                    _parser.OnStreamStart += StreamParserOnStreamStart;
                    _parser.OnStreamElement += StreamParserOnStreamElement;
                    _parser.OnStreamEnd += StreamParserOnStreamEnd;
                    _parser.Parse();
                } while (_restart && !_closed);

                // The socket ended without the stream's end tag.
                if (!_closed)
                    Fail(new XmppException("The server closed the connection."));
            }
            catch (Exception ex)
            {
                if (!_closed)
                    Fail(ex);
            }
        }

        private void SendStreamHeader()
        {
            Send("<?xml version='1.0'?><stream:stream to='" + Server
                + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
        }

        private void SendKeepAlive(object state)
        {
            try
            {
                if (!_closed)
                    Send(" ");
            }
            catch (Exception ex)
            {
                if (!_closed)
                    Fail(ex);
            }
        }

        #region Stream handling
        public virtual void StreamParserOnStreamStart(object sender, Node e)
        {
        }

        public virtual void StreamParserOnStreamElement(object sender, Node e)
        {
            var el = (Element)e;
            if (el.Namespace == Uri.STREAM && el.TagName == "features")
                OnFeatures(el);
            else if (el.Namespace == Uri.STREAM && el.TagName == "error")
                Fail(new XmppException("Stream error: " + el));
            else if (el.Namespace == Uri.SASL && el.TagName == "success")
            {
                Authenticated = true;
                SetState(XmppConnectionState.Authenticated);
                // The server waits for the new header, so nothing of the new stream is read yet.
                _restart = true;
                _parser.Stop();
            }
            else if (el.Namespace == Uri.SASL && el.TagName == "failure")
            {
                var handler = OnAuthError;
                if (handler != null)
                    handler(this, el);
                Close();
            }
            else if (e is IQ)
                OnIqElement((IQ)e);
            else if (e is Message)
            {
                var handler = OnMessage;
                if (handler != null)
                    handler(this, (Message)e);
            }
            else if (e is Presence)
            {
                var handler = OnPresence;
                if (handler != null)
                    handler(this, (Presence)e);
            }
        }

        private void StreamParserOnStreamEnd(object sender, Node e)
        {
            Close();
        }

        private void OnFeatures(Element features)
        {
            if (!Authenticated)
            {
                var mechanisms = features.SelectSingleElement("mechanisms", Uri.SASL);
                var plain = false;
                if (mechanisms != null)
                    foreach (var m in mechanisms.SelectElements("mechanism"))
                        plain |= m.Value == "PLAIN";
                // Only PLAIN is accepted in this stub, so a server that offers only other SASL
                // mechanisms ends the connection; agsXMPP can also sign in with other mechanisms,
                // such as DIGEST-MD5.
                if (!plain)
                {
                    Fail(new XmppException("The server offers no PLAIN authentication."));
                    return;
                }
                SetState(XmppConnectionState.Authenticating);
                var auth = new Element("auth", Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password)), Uri.SASL);
                auth.SetAttribute("mechanism", "PLAIN");
                Send(auth);
            }
            else if (features.SelectSingleElement("bind", Uri.BIND) != null)
            {
                _sessionOffered = features.SelectSingleElement("session", Uri.SESSION) != null;
                SetState(XmppConnectionState.Binding);
                var bind = new Element("bind", null, Uri.BIND);
                if (!string.IsNullOrEmpty(Resource))
                    bind.SetTag("resource", Resource, Uri.BIND);
                _bindId = NextId();
                Send(NewIq("set", _bindId, bind));
            }
        }

        private void OnIqElement(IQ iq)
        {
            if (iq.Id != null && iq.Id == _bindId)
            {
                _bindId = null;
                if (iq.Type != "result")
                {
                    Fail(new XmppException("Resource binding failed: " + iq));
                    return;
                }
                Binded = true;
                var binded = OnBinded;
                if (binded != null)
                    binded(this);
                if (_sessionOffered)
                {
                    _sessionId = NextId();
                    Send(NewIq("set", _sessionId, new Element("session", null, Uri.SESSION)));
                }
                else
                    StartSession();
            }
            else if (iq.Id != null && iq.Id == _sessionId)
            {
                _sessionId = null;
                if (iq.Type != "result")
                    Fail(new XmppException("Session start failed: " + iq));
                else
                    StartSession();
            }
            else
            {
                var handler = OnIq;
                if (handler != null)
                    handler(this, iq);
            }
        }

        private void StartSession()
        {
            SetState(XmppConnectionState.SessionStarted);
            var handler = OnLogin;
            if (handler != null)
                handler(this);
        }
        #endregion

        private IQ NewIq(string type, string id, Element child)
        {
            var iq = new IQ { Type = type, Id = id };
            iq.AddChild(child);
            return iq;
        }

        private string NextId()
        {
            return "agsxmpp_" + Interlocked.Increment(ref _nextId);
        }

        private void SetState(XmppConnectionState state)
        {
            var handler = OnXmppConnectionStateChanged;
            if (handler != null)
                handler(this, state);
        }

        /// <summary>
        /// Reports the error, then closes the connection.
        /// </summary>
        private void Fail(Exception ex)
        {
            if (_closed)
                return;
            var handler = OnError;
            if (handler != null)
                handler(this, ex);
            Shutdown();
        }

        private void Shutdown()
        {
            lock (_sendLock)
            {
                if (_closed)
                    return;
                _closed = true;
                if (_keepAliveTimer != null)
                    _keepAliveTimer.Dispose();
                _keepAliveTimer = null;
                if (_client != null)
                    _client.Close();
                _client = null;
                _stream = null;
            }
            Authenticated = false;
            Binded = false;
            SetState(XmppConnectionState.Disconnected);
            var handler = OnClose;
            if (handler != null)
                handler(this);
        }
    }
}
