/*
 * Code-behind for an invitation window with two frames, an invitation page and a response page,
 * driven by routed commands. The Close, Reply, QuickReply and Send handlers move Mode to Action,
 * Waiting or End. ChangeVisualView, run from OnModeChanged, shows the frame for the current mode
 * and passes its message document to the base class. Reply and QuickReply first queue an accept
 * request and record the dialog start through the base class. Send posts the typed MessageText
 * and, when ClosingWindowNeed holds, opens the dialog view and ends the window.
 */
namespace PeltaFen.OnlineConsultant.UI.Windows
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Navigation;
	using PeltaFen.OnlineConsultant.Communication;
	using PeltaFen.OnlineConsultant.Db;
	using PeltaFen.OnlineConsultant.Data;
	using PeltaFen.OnlineConsultant.UI.Pages;
	using System.Windows.Threading;

	public partial class DialogInvitationAbsoluteWindow : DialogInvitationBaseWindow
	{
		public DialogInvitationAbsoluteWindow()
		{
			this.InitializeComponent();
            // Matches the two frames, so Frame_LoadCompleted in the base raises OnModeChanged only
            // after both have loaded.
            this.PagesTotal = 2;
		}

		protected override void OnModeChanged(EventArgs args)
        {
            this.ChangeVisualView();
            base.OnModeChanged(args);
        }

        private void ChangeVisualView()
        {
            Frame selectedFrame = null;
            // Modes other than Invitation and Action leave both frames' visibility as it was and
            // pass a null frame, so ChangeMessagesView sets a null document.
            switch (this.Mode)
            {
                case NotificationWindowMode.Invitation:
                    this.dialogInvitationResponseFrame.Visibility = Visibility.Collapsed;
                    this.dialogInvitationAbsoluteFrame.Visibility = Visibility.Visible;
                    selectedFrame = this.dialogInvitationAbsoluteFrame;
                    break;
                case NotificationWindowMode.Action:
                    // Entering Action turns off AutoCloseOnEndMode, so later End transitions in
                    // Close_Executed, Send_Executed and the base begin-dialog handler close the
                    // window directly.
                    this.AutoCloseOnEndMode = false;
                    this.dialogInvitationAbsoluteFrame.Visibility = Visibility.Collapsed;
                    this.dialogInvitationResponseFrame.Visibility = Visibility.Visible;
                    selectedFrame = this.dialogInvitationResponseFrame;
                    if (this.dialogInvitationResponseFrame.Content is IReplySite)
                    {
                        // Focus is queued at Background priority so it runs after the dispatcher's
                        // higher-priority work, including rendering of the frame just made
                        // visible.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ((IReplySite)this.dialogInvitationResponseFrame.Content).FocusToReply();
                            }),
                            DispatcherPriority.Background, null);
                    }
                    break;
            }

            this.ChangeMessagesView(selectedFrame);
        }

		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Close always enters End; the window closes here only when AutoCloseOnEndMode is
			// false.
			this.Mode = NotificationWindowMode.End;

			if (!AutoCloseOnEndMode)
			{
				this.Close();
			}

			e.Handled = true;
		}

        private void Reply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
            var comManager = ComManager.Instance;
            // Reply is enabled only outside End and Waiting and while the shared ComManager
            // reports Connected and Authorized; QuickReply applies the same test.
            e.CanExecute = this.Mode != NotificationWindowMode.End
                && this.Mode != NotificationWindowMode.Waiting
                && comManager.ConnectionState == ConnectionStateType.Connected
                && comManager.AuthorizationState == AuthorizationStateType.Authorized;
            e.Handled = true;
		}

		private void Reply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            this.AcceptDialog();

            // The dialog reference is captured before BeginDialog and the switch to End, and
            // ViewDialogAsync shows that captured reference.
            var dlg = this.Dialog;

            this.BeginDialog();
            this.ViewDialogAsync(dlg);
			this.Mode = NotificationWindowMode.End;
			e.Handled = true;
		}

        private void QuickReply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
            var comManager = ComManager.Instance;
            e.CanExecute = this.Mode != NotificationWindowMode.Waiting
                && this.Mode != NotificationWindowMode.End
                && comManager.ConnectionState == ConnectionStateType.Connected
                && comManager.AuthorizationState == AuthorizationStateType.Authorized;
            e.Handled = true;
		}

		private void QuickReply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            this.AcceptDialog();
            this.BeginDialog();
            // QuickReply stays in this window: Action mode shows the response frame instead of
            // opening the dialog view.
            this.Mode = NotificationWindowMode.Action;
			e.Handled = true;
		}

		private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Send also needs MessageText to be neither null nor empty.
			e.CanExecute = this.Mode != NotificationWindowMode.End
                && this.Mode != NotificationWindowMode.Waiting
                && !String.IsNullOrEmpty(this.MessageText);
			e.Handled = true;
		}

		private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            var dlg = this.Dialog;

            AppManager.Instance.SendMessage(dlg, this.MessageText);

            // Waiting is set first because ClosingWindowNeed requires it; if the check fails the
            // window stays Waiting, and the base begin-dialog handler opens the dialog when the
            // matching notification arrives.
            this.Mode = NotificationWindowMode.Waiting;

            if (this.ClosingWindowNeed())
            {
                this.ViewDialogAsync(dlg);
                this.Mode = NotificationWindowMode.End;

                if (!AutoCloseOnEndMode)
                {
                    this.Close();
                }
            }

			e.Handled = true;
        }

        private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Any navigation carrying a URI is cancelled; navigations with a null Uri go ahead.
            if (e.Uri != null)
            {
                e.Cancel = true;
                return;
            }
        }
	}
}
