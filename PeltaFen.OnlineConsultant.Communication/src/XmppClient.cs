/*
 * The client that talks to the consultant server over XMPP. Connect opens a connection and returns
 * at once; the state then walks Connecting, Connected, Authorizing and Authorized, StateChanged is
 * raised after each change, and Login carries the operator's bare JID once the session is ready. A
 * refused login, a socket or stream error and a connect that outlasts ConnectionTimeout raise
 * ConnectionError and end Disconnected. Events of a connection already dropped are ignored, so
 * Disconnect never waits for the reader thread.
 * Send writes an entity as a stanza and raises SentData, then Sent. Each stanza received raises
 * ReceivedData, then Received with the entity it holds. The evrolor:data payloads are written and
 * read by the converter; chat messages, notifications, chat states, presence, the roster, redirects,
 * ignored dialogs and personal data are mapped here.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Communication.Data.Converters;
using PeltaFen.OnlineConsultant.Communication.Events;

namespace PeltaFen.OnlineConsultant.Communication
{
	public class XmppClient : PelsaVo.Shared.DisposableObject, ICommunicationClient
	{
		// Пространства имён, отображаемые самим клиентом
		private static readonly XNamespace JabberClient = Namespace.JabberClient;
		private static readonly XNamespace Notification = Namespace.CommonNotification;
		private static readonly XNamespace ChatState = Namespace.ChatState;
		private static readonly XNamespace RedirectData = Namespace.RedirectDialogData;
		private static readonly XNamespace IgnoreData = Namespace.IgnoreDialogData;
		private static readonly XNamespace ClientData = Namespace.ClientData;
		private static readonly XNamespace Roster = "jabber:iq:roster";
		private static readonly XNamespace VCard = "vcard-temp";

		private readonly IXmlDataConverter _converter;
		private readonly object _sync = new object();
		private PeltaFen.Xmpp.XmppClientConnection _connection;
		private Timer _connectionTimer;
		private CommunicationStateType _State = CommunicationStateType.Disconnected;

		public XmppClient(IXmlDataConverter converter)
		{
			if (converter == null)
				throw new ArgumentNullException("converter");

			_converter = converter;
			Port = 5222;
		}

		/// <summary>
		/// Посылать ли пробелы для поддержания соединения.
		/// </summary>
		public bool KeepAlive { get; set; }

		/// <summary>
		/// Интервал между пробелами поддержания соединения.
		/// </summary>
		public TimeSpan KeepAliveInterval { get; set; }

		#region ICommunicationClient Members

		public event EventHandler<ErrorEventArgs> ConnectionError;
		public event EventHandler StateChanged;
		public event EventHandler<LoginEventArgs> Login;
		public event EventHandler<EntityEventArgs> Received;
		public event EventHandler<EntityEventArgs> Sent;
		public event EventHandler<MessageEventArgs> SentData;
		public event EventHandler<MessageEventArgs> ReceivedData;

		public CommunicationStateType State
		{
			get { return _State; }
		}

		/// <summary>
		/// Имя пользователя в виде user@domain: user входит на сервер, domain - его XMPP-домен.
		/// </summary>
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Host { get; set; }
		public int Port { get; set; }
		public TimeSpan ConnectionTimeout { get; set; }

		public void Connect()
		{
			CheckDisposed();

			var connection = new PeltaFen.Xmpp.XmppClientConnection();
			lock (_sync)
			{
				// A connection already pending or open is left as it is.
				if (_connection != null)
					return;
				_connection = connection;
			}

			string[] user = (UserName ?? String.Empty).Split('@');
			connection.Username = user[0];
			connection.Server = user.Length > 1 ? user[1] : Host;
			connection.ConnectServer = Host;
			connection.Port = Port;
			connection.Password = Password;
			connection.KeepAlive = KeepAlive;
			connection.KeepAliveInterval = (int)KeepAliveInterval.TotalSeconds;

			connection.OnXmppConnectionStateChanged += (s, state) => OnConnectionStateChanged(connection, state);
			connection.OnLogin += s => OnLogin(connection);
			// The server's reason for refusing the login is the failure's text, when it gives one.
			connection.OnAuthError += (s, e) => Fail(connection, e.GetTag("text") ?? e.ToString(), null);
			connection.OnError += (s, ex) => Fail(connection, null, ex);
			connection.OnClose += s => OnClose(connection);
			connection.OnMessage += (s, e) => OnStanza(connection, e);
			connection.OnPresence += (s, e) => OnStanza(connection, e);
			connection.OnIq += (s, e) => OnStanza(connection, e);

			SetState(CommunicationStateType.Connecting);

			if (ConnectionTimeout > TimeSpan.Zero)
				_connectionTimer = new Timer(OnConnectionTimeout, connection, ConnectionTimeout, Timeout.InfiniteTimeSpan);

			connection.Open();
		}

		public void Disconnect()
		{
			var connection = _connection;
			if (connection == null || !Drop(connection))
				return;

			connection.Close();
			SetState(CommunicationStateType.Disconnected);
		}

		public void Send(EntityData entity)
		{
			CheckDisposed();

			var connection = _connection;
			if (connection == null)
				throw new InvalidOperationException("Not connected.");

			string xml = ToXml(entity).ToString(SaveOptions.DisableFormatting);
			connection.Send(xml);

			Raise(SentData, new MessageEventArgs(xml));
			Raise(Sent, new EntityEventArgs(entity));
		}

		#endregion

		#region Connection events

		private void OnConnectionStateChanged(PeltaFen.Xmpp.XmppClientConnection connection, agsXMPP.XmppConnectionState state)
		{
			if (connection != _connection)
				return;

			if (state == agsXMPP.XmppConnectionState.Connected)
			{
				StopConnectionTimer();
				SetState(CommunicationStateType.Connected);
			}
			else if (state == agsXMPP.XmppConnectionState.Authenticating)
			{
				SetState(CommunicationStateType.Authorizing);
			}
		}

		private void OnLogin(PeltaFen.Xmpp.XmppClientConnection connection)
		{
			if (connection != _connection)
				return;

			SetState(CommunicationStateType.Authorized);
			Raise(Login, new LoginEventArgs(connection.Username + "@" + connection.Server));
		}

		private void OnClose(PeltaFen.Xmpp.XmppClientConnection connection)
		{
			if (!Drop(connection))
				return;

			SetState(CommunicationStateType.Disconnected);
		}

		private void OnConnectionTimeout(object state)
		{
			var connection = (PeltaFen.Xmpp.XmppClientConnection)state;
			if (_State == CommunicationStateType.Connecting)
				Fail(connection, null, new TimeoutException());
		}

		/// <summary>
		/// Reports the error and closes the connection, unless it has already been dropped.
		/// </summary>
		private void Fail(PeltaFen.Xmpp.XmppClientConnection connection, string description, Exception exception)
		{
			if (!Drop(connection))
				return;

			Raise(ConnectionError, new ErrorEventArgs(description, exception));
			connection.Close();
			SetState(CommunicationStateType.Disconnected);
		}

		/// <summary>
		/// Forgets the connection if it is the current one; its later events are then ignored.
		/// </summary>
		private bool Drop(PeltaFen.Xmpp.XmppClientConnection connection)
		{
			lock (_sync)
			{
				if (_connection != connection)
					return false;
				_connection = null;
			}
			StopConnectionTimer();
			return true;
		}

		private void StopConnectionTimer()
		{
			var timer = Interlocked.Exchange(ref _connectionTimer, null);
			if (timer != null)
				timer.Dispose();
		}

		private void SetState(CommunicationStateType state)
		{
			_State = state;
			Raise(StateChanged, EventArgs.Empty);
		}

		private void OnStanza(PeltaFen.Xmpp.XmppClientConnection connection, agsXMPP.Xml.Dom.Element stanza)
		{
			if (connection != _connection)
				return;

			string xml = stanza.ToString();
			EntityData entity = null;
			try
			{
				entity = FromXml(XElement.Parse(xml), connection.Username + "@" + connection.Server);
			}
			catch (Exception ex)
			{
				ex.Data["Stanza"] = xml;
				EventTracer.TraceData(TraceEventType.Error, 0, ex);
			}

			Raise(ReceivedData, new MessageEventArgs(xml));
			if (entity != null)
				Raise(Received, new EntityEventArgs(entity));
		}

		/// <summary>
		/// A subscriber's exception is traced and goes no further, so it cannot stop the reader.
		/// </summary>
		private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
		{
			if (handler == null)
				return;
			try
			{
				handler(this, args);
			}
			catch (Exception ex)
			{
				EventTracer.TraceData(TraceEventType.Error, 0, ex);
			}
		}

		private void Raise(EventHandler handler, EventArgs args)
		{
			Raise(handler == null ? null : new EventHandler<EventArgs>(handler), args);
		}

		#endregion

		#region Entity to stanza

		private XElement ToXml(EntityData entity)
		{
			if (entity is NotificationData)
			{
				var notification = (NotificationData)entity;
				var message = NewMessage(entity, notification.Event == null ? "chat" : "headline");
				if (notification.Event == null)
				{
					// XEP-0085: the state is the element's name.
					message.Add(new XElement(ChatState + ((ChatStateNotificationData)entity).State.ToString().ToLowerInvariant()));
					return message;
				}
				var x = new XElement(Notification + "x", new XAttribute("event", notification.Event));
				if (entity is EnhancedNotificationData && ((EnhancedNotificationData)entity).Comment != null)
					x.Add(new XAttribute("comment", ((EnhancedNotificationData)entity).Comment));
				if (entity is ContactNotificationData && ((ContactNotificationData)entity).DependentContact != null)
					x.Add(new XAttribute("contact", ((ContactNotificationData)entity).DependentContact.Id));
				if (entity is ComposingNotificationData && ((ComposingNotificationData)entity).Text != null)
					x.Add(new XAttribute("text", ((ComposingNotificationData)entity).Text));
				if (entity is ViewChangedNotificationData)
				{
					var view = (ViewChangedNotificationData)entity;
					if (view.Page != null) x.Add(new XAttribute("page", view.Page));
					if (view.Source != null) x.Add(new XAttribute("source", view.Source));
				}
				message.Add(x);
				return message;
			}

			if (entity is PresenceData)
			{
				var presence = new XElement("presence");
				if (!String.IsNullOrEmpty(entity.Id))
					presence.Add(new XAttribute("id", entity.Id));
				switch (((PresenceData)entity).State)
				{
					case ContactPresenceType.Unavailable:
						presence.Add(new XAttribute("type", "unavailable"));
						break;
					case ContactPresenceType.Away:
						presence.Add(new XElement("show", "away"));
						break;
				}
				return presence;
			}

			if (entity is ContactListData)
				return NewIq(entity, new XElement(Roster + "query"));

			if (entity is PersonalData)
				return NewIq(entity, new XElement(VCard + "vCard"));

			if (entity is RedirectDialogData)
			{
				var redirect = (RedirectDialogData)entity;
				var data = new XElement(RedirectData + "data", new XAttribute("result", redirect.Result));
				if (redirect.Comment != null)
					data.Add(new XAttribute("comment", redirect.Comment));
				if (redirect.Client != null)
				{
					// The visitor travels as the converter writes a client, with its id beside it; a reply
					// whose client details were cleared carries the id alone.
					var client = redirect.Client.Info == null ? new XElement(ClientData + "data")
						: _converter.ToXml(redirect.Client).Element(ClientData + "data");
					client.Add(new XAttribute("id", redirect.Client.Contact.Id));
					data.Add(client);
				}
				var message = NewMessage(entity, "headline");
				message.Add(data);
				return message;
			}

			if (entity is IgnoreDialogData)
			{
				var message = NewMessage(entity, "headline");
				message.Add(new XElement(IgnoreData + "data", new XAttribute("result", ((IgnoreDialogData)entity).Result)));
				return message;
			}

			if (entity.GetType() == typeof(MessageData))
			{
				var data = (MessageData)entity;
				var message = NewMessage(entity, "chat");
				if (data.Subject != null)
					message.Add(new XElement("subject", data.Subject));
				if (data.Text != null)
					message.Add(new XElement("body", data.Text));
				return message;
			}

			// The evrolor:data payloads; anything else is not supported.
			return _converter.ToXml(entity);
		}

		private static XElement NewMessage(EntityData entity, string type)
		{
			var message = new XElement("message", new XAttribute("to", entity.Contact.Id), new XAttribute("type", type));
			if (!String.IsNullOrEmpty(entity.Id))
				message.Add(new XAttribute("id", entity.Id));
			if (!String.IsNullOrEmpty(entity.DialogId))
				message.Add(new XElement("thread", entity.DialogId));
			return message;
		}

		private static XElement NewIq(EntityData entity, XElement query)
		{
			var iq = new XElement("iq", new XAttribute("type", "get"), query);
			if (entity.Contact != null)
				iq.Add(new XAttribute("to", entity.Contact.Id));
			if (!String.IsNullOrEmpty(entity.Id))
				iq.Add(new XAttribute("id", entity.Id));
			return iq;
		}

		#endregion

		#region Stanza to entity

		/// <summary>
		/// Returns null for a stanza that holds none of the known entities.
		/// </summary>
		private EntityData FromXml(XElement stanza, string self)
		{
			string id = (string)stanza.Attribute("id");
			string type = (string)stanza.Attribute("type");
			EntityData entity = null;
			XElement x;

			if (stanza.Name == JabberClient + "presence")
			{
				switch (type)
				{
					case null:
						entity = new PresenceData(id) { State = stanza.Element(JabberClient + "show") == null || (string)stanza.Element(JabberClient + "show") == "chat" ? ContactPresenceType.Available : ContactPresenceType.Away };
						break;
					case "unavailable":
						entity = new PresenceData(id) { State = ContactPresenceType.Unavailable };
						break;
					case "error":
						entity = new PresenceData(id);
						break;
				}
			}
			else if (stanza.Name == JabberClient + "iq")
			{
				if ((x = stanza.Element(Roster + "query")) != null)
				{
					var items = x.Elements(Roster + "item").Select(item => new ContactListItemData((string)item.Attribute("jid"))
					{
						Name = (string)item.Attribute("name") ?? (string)item.Attribute("jid"),
						Groups = item.Elements(Roster + "group").Select(group => group.Value).ToList()
					}).ToList();
					if (type == "set")
					{
						// A roster push: one item, removed or added/changed.
						entity = new ModifyContactListData(id)
						{
							Items = items,
							Action = x.Elements(Roster + "item").Any(item => (string)item.Attribute("subscription") == "remove") ? ContactListActionType.DeleteItems : ContactListActionType.UpdateItems
						};
					}
					else
					{
						entity = new ContactListData(id) { Items = items };
					}
				}
				else if ((x = stanza.Element(VCard + "vCard")) != null)
				{
					entity = new PersonalData(id) { Nickname = (string)x.Element(VCard + "NICKNAME") };
				}
			}
			else if ((x = stanza.Element(Notification + "x")) != null)
			{
				entity = new DataFactory().Create((string)x.Attribute("event"), id);
				if (entity is EnhancedNotificationData)
					((EnhancedNotificationData)entity).Comment = (string)x.Attribute("comment");
				if (entity is ContactNotificationData && x.Attribute("contact") != null)
					((ContactNotificationData)entity).DependentContact = NewContact((string)x.Attribute("contact"));
				if (entity is ComposingNotificationData)
					((ComposingNotificationData)entity).Text = (string)x.Attribute("text");
				if (entity is ViewChangedNotificationData)
				{
					((ViewChangedNotificationData)entity).Page = (string)x.Attribute("page");
					((ViewChangedNotificationData)entity).Source = (string)x.Attribute("source");
				}
			}
			else if ((x = stanza.Element(RedirectData + "data")) != null)
			{
				var redirect = new RedirectDialogData(id) { Comment = (string)x.Attribute("comment"), Result = ToResult(x) };
				var client = x.Element(ClientData + "data");
				if (client != null)
				{
					// Read back by the converter, as a client stanza from the visitor.
					var visitor = new XElement(JabberClient + "message", new XAttribute("from", (string)client.Attribute("id")), client);
					redirect.Client = client.HasElements ? (ClientData)_converter.FromXml(visitor)
						: new ClientData(id) { Contact = NewContact((string)client.Attribute("id")) };
					// The visitor's dialog is the stanza's thread.
					redirect.Client.DialogId = (string)stanza.Element(JabberClient + "thread");
				}
				entity = redirect;
			}
			else if ((x = stanza.Element(IgnoreData + "data")) != null)
			{
				entity = new IgnoreDialogData(id) { Result = ToResult(x) };
			}
			else if (stanza.Elements().Any(item => item.Name.LocalName == "data"))
			{
				// The converter's payloads come complete, contact, thread and error included.
				try
				{
					return _converter.FromXml(stanza);
				}
				catch (NotSupportedException)
				{
					return null;
				}
			}
			else if (stanza.Element(JabberClient + "body") != null || type == "error")
			{
				// A bounced message comes back with its error, often without its body.
				entity = new MessageData(id)
				{
					Text = (string)stanza.Element(JabberClient + "body"),
					Subject = (string)stanza.Element(JabberClient + "subject")
				};
			}
			else if ((x = stanza.Elements().FirstOrDefault(item => item.Name.Namespace == ChatState)) != null)
			{
				ChatStateType state;
				entity = new ChatStateNotificationData(id)
				{
					State = Enum.TryParse(x.Name.LocalName, true, out state) ? state : ChatStateType.Undefined
				};
			}

			if (entity == null)
				return null;

			string from = (string)stanza.Attribute("from");
			string contact = from == null ? self : from.Split('/')[0];
			entity.Contact = NewContact(contact);
			entity.Sender = NewContact(contact);
			entity.Direction = DirectionType.Incoming;
			if ((x = stanza.Element(JabberClient + "thread")) != null)
				entity.DialogId = x.Value;
			if ((x = stanza.Element(JabberClient + "error")) != null)
				entity.Error = ErrorData.Convert(x);

			return entity;
		}

		private static ContactData NewContact(string id)
		{
			return new ContactData(id) { Name = id };
		}

		private static CommandResultType ToResult(XElement data)
		{
			CommandResultType result;
			return Enum.TryParse((string)data.Attribute("result"), out result) ? result : CommandResultType.Unknown;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			Disconnect();

			base.Dispose(disposing);
		}
	}
}
