using System;
using System.Threading;
using PeltaFen.OnlineConsultant.Communication.Events;

namespace PeltaFen.OnlineConsultant.Communication
{
	/// <summary>
	/// Этот декоратор контролирует тайм-аут авторизации.
	/// Это значит, что есть XmppClient клиент и у него определено время на авторизацию (для отправки сообщения)
	/// Если этот таймаут истекает, то соединение закрывается.
	/// </summary>
	/// <remarks>
	/// Это решение связано с тем, что agsXMPP 
	/// 1) не позволяет определить, что в данный момент идет авторизация
	/// 2) аварийно завершается, если при авторизации отключить транспорт и потом ввести логин/пароль.
	/// Поэтому ввели контроль времени авторизации.
	/// </remarks>
	public class AuthWatcher : CommunicationClientDecorator
	{
		private Timer _authorizationTimer;
		private TimeSpan _AuthorizationTimeout;
		public TimeSpan AuthorizationTimeout
		{
			get
			{
				return _AuthorizationTimeout;
			}
			set
			{
				// Every change to the timeout and to the timer is made under a lock on the wrapped
				// client, so a timer callback and a state change cannot interleave.
				lock (Client)
				{
					_AuthorizationTimeout = value;
				}
			}
		}

		public AuthWatcher(ICommunicationClient client)
			: base(client)
		{
			AuthorizationTimeout = TimeSpan.Zero;
		}

		public override void Connect()
		{
			lock (Client)
			{
				base.Connect();
			}
		}
		public override void Disconnect()
		{
			lock (Client)
			{
				StopMonitoring();
				base.Disconnect();
			}
		}

		protected override void OnStateChanged()
		{
			lock (Client)
			{
				// The timer starts once the transport is connected and stops on authorization, so
				// only the authorization phase is timed.
				if (State == CommunicationStateType.Connected)
				{
					StartMonitoring();
				}
				else if (State == CommunicationStateType.Authorized)
				{
					StopMonitoring();
				}
			}
			// Subscribers are notified outside the lock.
			base.OnStateChanged();
		}
		protected override void OnConnectionError(ErrorEventArgs e)
		{
			lock (Client)
			{
				StopMonitoring();
			}
			base.OnConnectionError(e);
		}

		protected virtual void StartMonitoring()
		{
			if (_authorizationTimer != null)
				return;
			// A zero or negative timeout turns monitoring off.
			if (AuthorizationTimeout <= TimeSpan.Zero)
				return;
			// A zero period makes the timer fire only once.
			_authorizationTimer = new Timer(AuthorizationTimerCallback, null, AuthorizationTimeout, TimeSpan.Zero);
		}
		public virtual void StopMonitoring()
		{
			if (_authorizationTimer == null)
				return;
			_authorizationTimer.Change(Timeout.Infinite, Timeout.Infinite);
			_authorizationTimer.Dispose();
			_authorizationTimer = null;
		}
		/// <summary>
		/// This runs on a thread-pool thread; exceptions are traced and not rethrown, so they do
		/// not reach the pool.
		/// </summary>
		private void AuthorizationTimerCallback(object state)
		{
			try
			{
				OnAuthorizationTimeout();
			}
			catch (Exception e)
			{
				EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, e);
			}
		}

		#region Варианты реакции на завершения тайм-аута авторизации
		private bool _ReconnectEnabled;

		protected virtual void OnAuthorizationTimeout()
		{
			// Disconnect stops monitoring and closes the connection under the client lock.
			Disconnect();
		}
		#endregion
	}
}
