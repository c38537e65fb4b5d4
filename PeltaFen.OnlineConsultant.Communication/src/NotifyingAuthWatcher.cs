/*
 * Adds an AuthorizationTimeIsOut event to AuthWatcher, raised on the timer's thread when
 * authorization times out and before the base handler disconnects the client.
 */
using System;

namespace PeltaFen.OnlineConsultant.Communication
{
	public class NotifyingAuthWatcher: AuthWatcher
	{
		public NotifyingAuthWatcher(ICommunicationClient client)
			: base(client)
		{
		}

		protected override void OnAuthorizationTimeout()
		{
			RaiseAuthorizationTimeIsOut();
			base.OnAuthorizationTimeout();
		}


		public event EventHandler AuthorizationTimeIsOut;
		private void RaiseAuthorizationTimeIsOut()
		{
			if (AuthorizationTimeIsOut != null)
				AuthorizationTimeIsOut(this, EventArgs.Empty);
		}
	}
}
