/*
 * Builds each client as a chain of wrappers: an XmppClient with a bare-JID XML converter and
 * keep-alive settings, inside a NotifyingAuthWatcher that enforces the authorization timeout,
 * inside a MultiProtocolClient that gets every configured receiver and its rules. Settings are
 * copied when CreateClient runs, so later changes reach only clients created afterwards, except
 * the timeout callback.
 */
using System;
using System.Collections.Generic;
using PeltaFen.OnlineConsultant.Communication.Data.Converters;

namespace PeltaFen.OnlineConsultant.Communication
{
	/// <summary>
	/// Фабрика создает клиента, готового отправлять <see cref="OnlineMessageSoapData"/> по протоколу <see cref="MultiProtocolClient"/>
	/// </summary>
	public class MultiProtocolCommunicationFactory : ICommunicationFactory
	{
		private Dictionary<ICommunicationReceiver, SortedSet<SendingRule>> _ReceiverRules = new Dictionary<ICommunicationReceiver, SortedSet<SendingRule>>();
		public Dictionary<ICommunicationReceiver, SortedSet<SendingRule>> ReceiverRules
		{
			get
			{
				return _ReceiverRules;
			}
		}

		public bool KeepAliveConnection { get; set; }
		public TimeSpan KeepAliveInterval { get; set; }
		public TimeSpan ConnectionTimeout { get; set; }
		public TimeSpan AuthorizationTimeout { get; set; }
		public Action AuthorizationTimeoutCallback { get; set; }

		public MultiProtocolCommunicationFactory()
		{
			KeepAliveConnection = false;
			KeepAliveInterval = TimeSpan.Zero;
			ConnectionTimeout = TimeSpan.Zero;
			// A zero timeout keeps the watcher's timer from ever starting, so by default
			// authorization has no time limit.
			AuthorizationTimeout = TimeSpan.Zero;
			AuthorizationTimeoutCallback = null;
		}

		public ICommunicationClient CreateClient()
		{
			var watcher = new NotifyingAuthWatcher(
				new XmppClient(new XmlConverterV1() { BareJid = true })
				{
					KeepAlive = KeepAliveConnection,
					KeepAliveInterval = KeepAliveInterval
				}
			)
			{ 
				AuthorizationTimeout = AuthorizationTimeout
			};
			// The property is read when the event fires, so a callback set after creation still
			// runs; when it is null, a timeout just disconnects.
			watcher.AuthorizationTimeIsOut += (s, args) => { if (AuthorizationTimeoutCallback != null) AuthorizationTimeoutCallback(); };
			var client = new MultiProtocolClient(watcher);
			foreach (var rulesKvp in _ReceiverRules)
			{
				client.AdvancedReceivers.Add(rulesKvp.Key);
				var clientRules = client.GetRulesFor(rulesKvp.Key);
				foreach (SendingRule rule in rulesKvp.Value)
					clientRules.Add(rule);
			}
			client.ConnectionTimeout = ConnectionTimeout;
			return client;
		}
	}
}
