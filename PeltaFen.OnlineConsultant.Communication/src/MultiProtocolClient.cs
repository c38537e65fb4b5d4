/*
 * Combines one main client with any number of extra receivers behind a single client interface.
 * Settings, Connect, Disconnect and State all go to the main client. Adding a receiver to
 * AdvancedReceivers hooks its events and gives it an empty rule set, which callers fill through
 * GetRulesFor. Send delivers each entity to every receiver with a matching rule, or to the main
 * client when none match. Events from all channels are raised again with this object as sender, so
 * subscribers cannot tell which channel raised them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVo.Shared;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Communication.Events;
using Evrolor.OnlineConsultant.Common;

namespace PeltaFen.OnlineConsultant.Communication
{
	public class MultiProtocolClient : DisposableObject, ICommunicationClient
	{
		// Клиент для передачи сообщений пользователю
		private ICommunicationClient _primaryClient;

		// Дополнительные получатели данных
		private ObservableCollection<ICommunicationReceiver> _AdvancedReceivers;

		// Правила отправки данных получателям
		private Dictionary<ICommunicationReceiver, SortedSet<SendingRule>> _ReceiverRules = new Dictionary<ICommunicationReceiver, SortedSet<SendingRule>>();

		public MultiProtocolClient(ICommunicationClient client)
		{
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}

			_primaryClient = client;
			// The main client's events are hooked before any receiver exists, so its traffic is
			// reported from construction on.
			Subscribe(_primaryClient);

			_AdvancedReceivers = new ObservableCollection<ICommunicationReceiver>();
			// Rule sets are only created by this handler, so receivers must be added through the
			// collection. There is no other way to register them.
			_AdvancedReceivers.CollectionChanged += AdvancedReceivers_CollectionChanged;
		}

		private void Subscribe(ICommunicationClient client)
		{
			// The main client's traffic events use the same handlers as the extra receivers,
			// because a client is also hooked as a receiver.
			Subscribe((ICommunicationReceiver)client);
			client.ConnectionError += client_ConnectionError;
			client.Login += client_Login;
			client.StateChanged += client_StateChanged;
		}

		private void Subscribe(ICommunicationReceiver receiver)
		{
			receiver.Received += receiver_Received;
			receiver.ReceivedData += receiver_ReceivedData;
			receiver.Sent += receiver_Sent;
			receiver.SentData += receiver_SentData;
		}

		private void Unsubscribe(ICommunicationClient client)
		{
			// Unhooking mirrors Subscribe exactly, so that a removed or disposed channel stops
			// raising events here.
			Unsubscribe((ICommunicationReceiver)client);
			client.ConnectionError -= client_ConnectionError;
			client.Login -= client_Login;
			client.StateChanged -= client_StateChanged;
		}

		private void Unsubscribe(ICommunicationReceiver receiver)
		{
			receiver.Received -= receiver_Received;
			receiver.ReceivedData -= receiver_ReceivedData;
			receiver.Sent -= receiver_Sent;
			receiver.SentData -= receiver_SentData;
		}

		public ICollection<ICommunicationReceiver> AdvancedReceivers
		{
			get
			{
				CheckDisposed();
				return _AdvancedReceivers;
			}
		}

		void AdvancedReceivers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// A receiver that is already present makes _ReceiverRules.Add throw
					// ArgumentException. By then its events are already hooked.
					foreach (var receiver in e.NewItems.Cast<ICommunicationReceiver>())
					{
						Subscribe(receiver);
						_ReceiverRules.Add(receiver, new SortedSet<SendingRule>());
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (var receiver in e.OldItems.Cast<ICommunicationReceiver>())
					{
						Unsubscribe(receiver);
						_ReceiverRules.Remove(receiver);
					}
					break;

				// A replace, such as setting an item by index, drops the old receiver's rules. The
				// new receiver starts with an empty rule set.
				case NotifyCollectionChangedAction.Replace:
					foreach (var receiver in e.OldItems.Cast<ICommunicationReceiver>())
					{
						Unsubscribe(receiver);
						_ReceiverRules.Remove(receiver);
					}
					foreach (var receiver in e.NewItems.Cast<ICommunicationReceiver>())
					{
						Subscribe(receiver);
						_ReceiverRules.Add(receiver, new SortedSet<SendingRule>());
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					foreach (var receiver in _ReceiverRules.Keys)
					{
						Unsubscribe(receiver);
					}
					_ReceiverRules.Clear();
					break;
			}
		}

		/// <summary>
		/// The live set is returned, not a copy. Adding or removing rules in it changes routing on
		/// the next Send. A receiver that is not in AdvancedReceivers throws KeyNotFoundException.
		/// </summary>
		public SortedSet<SendingRule> GetRulesFor(ICommunicationReceiver receiver)
		{
			CheckDisposed();
			return _ReceiverRules[receiver];
		}

		// EVENTS
		void client_StateChanged(object sender, EventArgs e)
		{
			OnStateChanged(e);
		}

		void client_Login(object sender, LoginEventArgs e)
		{
			OnLogin(e);
		}

		void client_ConnectionError(object sender, ErrorEventArgs e)
		{
			OnConnectionError(e);
		}

		void receiver_SentData(object sender, MessageEventArgs e)
		{
			OnSentData(e);
		}

		void receiver_Sent(object sender, EntityEventArgs e)
		{
			OnSent(e);
		}

		void receiver_ReceivedData(object sender, MessageEventArgs e)
		{
			OnReceivedData(e);
		}

		void receiver_Received(object sender, EntityEventArgs e)
		{
			OnReceived(e);
		}

		public string UserName
		{
			get
			{
				CheckDisposed();
				return _primaryClient.UserName;
			}
			set
			{
				CheckDisposed();
				_primaryClient.UserName = value;
			}
		}

		public string Password
		{
			get
			{
				CheckDisposed();
				return _primaryClient.Password;
			}
			set
			{
				CheckDisposed();
				_primaryClient.Password = value;
			}
		}

		// EVENTS
		// Event team for Login event.
		protected virtual void OnLogin(LoginEventArgs e)
		{
			if (this.Login != null)
			{
				try
				{
					// An exception from one handler is logged with the arguments attached and then
					// swallowed. Handlers after it in the invocation list are not called.
					this.Login(this, e);
				}
				catch (Exception ex)
				{
					ex.Data["Arguments"] = SafeConverterObjectToString.ToString(e);
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
			}
		}

		/// <summary>
		/// Логин
		/// </summary>
		public event EventHandler<LoginEventArgs> Login;

		/// <summary>
		/// Состояние клиента изменилось
		/// </summary>
		public event EventHandler StateChanged;

		// Event team for StateChanged event.
		protected virtual void OnStateChanged(EventArgs e)
		{
			if (this.StateChanged != null)
			{
				try
				{
					this.StateChanged(this, e);
				}
				catch (Exception ex)
				{
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
			}
		}

		// Event team for ConnectionError event.
		protected virtual void OnConnectionError(ErrorEventArgs e)
		{
			// Unlike the other raisers, this one has no try/catch. An exception from a subscriber
			// goes back to whatever raised the main client's ConnectionError.
			if (this.ConnectionError != null)
			{
				this.ConnectionError(this, e);
			}
		}

		/// <summary>
		///  Ошибка подключения
		/// </summary>
		public event EventHandler<ErrorEventArgs> ConnectionError;

		public CommunicationStateType State
		{
			get
			{
				CheckDisposed();
				// The state comes from the main client only. The extra receivers do not affect it.
				return _primaryClient.State;
			}
		}

		public string Host
		{
			get
			{
				CheckDisposed();
				return _primaryClient.Host;
			}
			set
			{
				CheckDisposed();
				_primaryClient.Host = value;
			}
		}

		public int Port
		{
			get
			{
				CheckDisposed();
				return _primaryClient.Port;
			}
			set
			{
				CheckDisposed();
				_primaryClient.Port = value;
			}
		}

		public TimeSpan ConnectionTimeout
		{
			get
			{
				CheckDisposed();
				return _primaryClient.ConnectionTimeout;
			}
			set
			{
				CheckDisposed();
				_primaryClient.ConnectionTimeout = value;
			}
		}

		public void Connect()
		{
			CheckDisposed();
			// Only the main client is connected here. The extra receivers are not touched.
			_primaryClient.Connect();
		}

		public void Disconnect()
		{
			CheckDisposed();
			_primaryClient.Disconnect();
		}

		/// <summary>
		/// Отправка данных
		/// </summary>
		public event EventHandler<EntityEventArgs> Sent;

		// Event team for Sent event.
		protected virtual void OnSent(EntityEventArgs args)
		{
			if (this.Sent != null)
			{
				try
				{
					this.Sent(this, args);
				}
				catch (Exception ex)
				{
					ex.Data["Arguments"] = SafeConverterObjectToString.ToString(args);
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
			}
		}

		/// <summary>
		/// Низкоуровневые данные отправлены клиенту
		/// </summary>
		public event EventHandler<MessageEventArgs> SentData;

		// Event team for SentData event.
		protected virtual void OnSentData(MessageEventArgs args)
		{
			if (this.SentData != null)
			{
				try
				{
					this.SentData(this, args);
				}
				catch (Exception ex)
				{
					ex.Data["Arguments"] = SafeConverterObjectToString.ToString(args);
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
			}
		}

		public void Send(EntityData entity)
		{
			CheckDisposed();
			// A null entity throws NullReferenceException here.
			var entityType = entity.GetType();

			// выбираем получателей, которые должны получить эту сущность
			var senders = _ReceiverRules.SelectMany(item => item.Value, (item, rule) => new { item = item, rule = rule })
							.Where(e => CheckRule(e.rule, entity))
							.Select(e => e.item.Key)
							.Distinct();

			// The query is run once into an array, so the rules are tested only once per Send.
			var recivers = senders.ToArray();
			if (recivers.Length > 0)
			{
				foreach (var reciver in recivers)
				{
					reciver.Send(entity);
				}
				return;
			}
			// The main client is only reached when no rule of any receiver matched. With no
			// receivers or no rules, everything goes to it.
			_primaryClient.Send(entity);
		}

		/// <summary>
		/// Given the classes A, B : A, C : B and a rule type of B, a C entity matches
		/// IncludeDescendants and OnlyDescendants. An A entity matches IncludeAncestors and
		/// OnlyAncestors. A B entity matches StrictEquality and both Include modes. An unknown
		/// behaviour never matches.
		/// </summary>
		private bool CheckRule(SendingRule rule, EntityData entity)
		{
			var type = entity.GetType();
			switch (rule.Behaviour)
			{
				case SendingBehaviorType.StrictEquality:
					return rule.DataType == type;
				case SendingBehaviorType.IncludeAncestors:
					return rule.DataType == type || IsAncestor(rule.DataType, type);
				case SendingBehaviorType.OnlyAncestors:
					return IsAncestor(rule.DataType, type);
				case SendingBehaviorType.IncludeDescendants:
					return rule.DataType == type || type.IsSubclassOf(rule.DataType);
				case SendingBehaviorType.OnlyDescendants:
					return type.IsSubclassOf(rule.DataType);
				default:
					return false;
			}
		}

		/// <summary>
		/// The method returns true when found_type is a strict base class of checking_type. The
		/// walk starts at the base of checking_type, so equal types give false. For C : B : A,
		/// IsAncestor(C, A) is true and IsAncestor(A, C) is false. Interfaces are not followed.
		/// </summary>
		private bool IsAncestor(Type checking_type, Type found_type)
		{
			Type ancestor_type = checking_type;
			// The loop ends after object, whose BaseType is null, so it always ends.
			while ((ancestor_type = ancestor_type.BaseType) != null)
			{
				if (ancestor_type == found_type)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Данные получены
		/// </summary>
		public event EventHandler<EntityEventArgs> Received;

		// Event team for Received event.
		protected virtual void OnReceived(EntityEventArgs args)
		{
			if (this.Received != null)
			{
				try
				{
					// The arguments are passed on unchanged, but the sender is replaced with this
					// object.
					this.Received(this, args);
				}
				catch (Exception ex)
				{
					ex.Data["Arguments"] = SafeConverterObjectToString.ToString(args);
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
			}
		}

		/// <summary>
		/// Низкоуровневые данные получены
		/// </summary>
		public event EventHandler<MessageEventArgs> ReceivedData;

		// Event team for ReceivedData event.
		protected virtual void OnReceivedData(MessageEventArgs args)
		{
			if (this.ReceivedData != null)
			{
				try
				{
					this.ReceivedData(this, args);
				}
				catch (Exception ex)
				{
					ex.Data["Arguments"] = SafeConverterObjectToString.ToString(args);
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The guard makes a second Dispose call do nothing.
			if (IsDisposed)
				return;

			// The main client is unhooked before it is disposed, so events raised while it shuts
			// down are not passed on to subscribers.
			this.Unsubscribe(_primaryClient);
			_primaryClient.Dispose();

			// The receivers are disposed before the collection is cleared, because the loop needs
			// the items.
			foreach (var receiver in _AdvancedReceivers)
			{
				this.Unsubscribe(receiver);
				receiver.Dispose();
			}
			_AdvancedReceivers.Clear();

			// The fields are only set to null on explicit disposal. After that, members that are
			// guarded by CheckDisposed must not reach them.
			if (disposing)
			{
				this._primaryClient = null;
				this._AdvancedReceivers = null;
				this._ReceiverRules = null;
			}

			base.Dispose(disposing);
		}
	}
}
