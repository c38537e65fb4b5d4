/*
 * Subscribes each window to the shared ComManager's begin-dialog and end-dialog notifications for
 * its lifetime, moves them onto the window's UI thread, and reacts only when the notification
 * carries this window's own dialog id. Derived windows set PagesTotal to the number of frames they
 * host. Frame_LoadCompleted gives each loaded page the window's DataContext and raises
 * OnModeChanged once the last page arrives. ChangeMessagesView hands the selected frame's message
 * document to SetDialogView, and ViewDialogAsync queues the dialog display on the dispatcher so it
 * runs after the current handler returns.
 */
namespace PeltaFen.OnlineConsultant.UI.Windows
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Navigation;
	using PeltaFen.OnlineConsultant.Communication;
	using PeltaFen.OnlineConsultant.Communication.Data;
	using PeltaFen.OnlineConsultant.Data;
	using PeltaFen.OnlineConsultant.Events;
	using PeltaFen.OnlineConsultant.UI.Pages;

	public abstract class DialogBaseWindow : NotificationWindow
	{
        private string _MessageText = null;
        private int _PagesTotal = 0;
        private int _PagesLoaded = 0;

		public DialogBaseWindow()
		{
            this._PagesTotal = 0;
            this._PagesLoaded = 0;

            // The handlers stay attached to the shared instance until OnClosed detaches them;
            // without that step a closed window would still receive and react to notifications.
            var comManager = ComManager.Instance;
            comManager.NotificationBeginDialogReceived += this._HandleBeginDialogReceived;
            comManager.NotificationEndDialogReceived += this._HandleEndDialogReceived;
		}

        protected override void OnClosed(EventArgs e)
		{
            var comManager = ComManager.Instance;
            comManager.NotificationBeginDialogReceived -= this._HandleBeginDialogReceived;
            comManager.NotificationEndDialogReceived -= this._HandleEndDialogReceived;

			base.OnClosed(e);
		}

        protected void ViewDialogAsync(DialogData dialog)
		{
            if (dialog == null)
            {
                throw new ArgumentNullException("dialog");
            }

			// The dialog travels as the BeginInvoke state argument and is cast back inside the
			// lambda; the call returns at once and AppManager.ShowDialog runs later on this
			// window's dispatcher.
			this.Dispatcher.BeginInvoke((Action<object>)((state) => { AppManager.Instance.ShowDialog((DialogData)state); }), dialog);
		}

        protected void ChangeMessagesView(Frame selectedFrame)
        {
            // A null frame, or one whose content is not a DialogNotificationPage, leaves this
            // null, so SetDialogView receives null.
            FlowDocument document = null;
            if (selectedFrame != null)
            {
                var page = selectedFrame.Content as DialogNotificationPage;
                if (page != null)
                {
                    document = page.MessagesView;
                }
            }

            this.SetDialogView(document);
        }

        public string MessageText
        {
            get { return this._MessageText; }
            set { this._MessageText = value; }
        }

        protected int PagesTotal
        {
            get { return this._PagesTotal; }
            set { this._PagesTotal = value; }
        }

        /// <summary>
        /// Counts frames whose content finished loading; only Frame_LoadCompleted changes it, and
        /// nothing here resets it.
        /// </summary>
        protected int PagesLoaded
        {
            get { return this._PagesLoaded; }
            private set { this._PagesLoaded = value; }
        }

        protected void Frame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            var frame = sender as ContentControl;
            if (frame == null) return;

            var element = frame.Content as FrameworkElement;
            // Loads whose content is not a FrameworkElement return before the counter moves, so
            // they never count toward PagesTotal.
            if (element == null) { return; }

            element.DataContext = this.DataContext;
            // Pre-increment: with PagesTotal 2, the first load gives 1 and does nothing, the
            // second gives 2 and raises OnModeChanged; a third load would give 3 and not raise it
            // again.
            if ((++this.PagesLoaded) == this.PagesTotal)
            {
                this.OnModeChanged(EventArgs.Empty);
            }
        }

        private void _HandleBeginDialogReceived(object sender, EntityEventArgs<BeginDialogNotificationData> e)
        {
            // Notifications may arrive off the UI thread; BeginInvoke re-posts the same sender and
            // arguments to the virtual handler on the window's dispatcher, while a call already on
            // that thread runs it directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<EntityEventArgs<BeginDialogNotificationData>>
                    (this.HandleBeginDialogReceived), sender, e);
            }
            else
                this.HandleBeginDialogReceived(sender, e);
        }

        protected virtual void HandleBeginDialogReceived(object sender, EntityEventArgs<BeginDialogNotificationData> e)
        {
            // Every open window receives every notification, so only the window whose Dialog id
            // matches acts on it.
            if (e.Entity.DialogId != this.Dialog.Id) return; 

			// An error queues the dialog for pending close after the configured auto-hide timeout
			// and moves to End without opening the dialog view.
			if (e.Entity.Error != null)
			{
                AppManager.Instance.CloseDialogPending(this.Dialog, Properties.Settings.Default.AutoHideClosedDialogTimeout, false);
                this.ShowMessagesAt = e.Entity.Created;
                this.Mode = NotificationWindowMode.End;
			}
            else if (this.Mode == NotificationWindowMode.Waiting)
            {
                // Only a window waiting on its own request opens the full dialog; in any other
                // mode a successful begin notification changes nothing here.
                this.ViewDialogAsync(this.Dialog);

                this.Mode = NotificationWindowMode.End;

                // When AutoCloseOnEndMode is false the window closes at once; otherwise it stays
                // open in End mode.
                if (!this.AutoCloseOnEndMode)
                {
                    this.Close();
                }
            }
        }

        private void _HandleEndDialogReceived(object sender, EntityEventArgs<EndDialogNotificationData> e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<EntityEventArgs<EndDialogNotificationData>>
                    (this.HandleEndDialogReceived), sender, e);
            }
            else
                this.HandleEndDialogReceived(sender, e);
        }

        protected virtual void HandleEndDialogReceived(object sender, EntityEventArgs<EndDialogNotificationData> e)
        {
            if (e.Entity.DialogId != this.Dialog.Id) return; 

            // The notification's creation time is stored before Mode changes to End.
            this.ShowMessagesAt = e.Entity.Created;
            this.Mode = NotificationWindowMode.End;
        }
	}
}
