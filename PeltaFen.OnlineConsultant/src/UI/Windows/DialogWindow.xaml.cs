/*
 * The popup for a new message in an open dialog. It shows the dialog's messages with Reply, which
 * opens the dialog in the main window, and QuickReply, which switches to the reply page where the
 * answer is typed and sent from the popup. Begin and end notifications of the dialog are handled
 * by DialogBaseWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

using PeltaFen.OnlineConsultant.UI.Pages;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
	/// <summary>
	/// Извещение о новом сообщении в диалоге
	/// </summary>
	public partial class DialogWindow : DialogBaseWindow
	{
		public DialogWindow()
		{
			InitializeComponent();

			// Both frames must load before the first view is applied.
			PagesTotal = 2;
		}

		protected override void OnModeChanged(EventArgs args)
		{
			ChangeVisualView();
			base.OnModeChanged(args);
		}

		private void ChangeVisualView()
		{
			Frame viewMessageFrame = null;

			switch (Mode)
			{
				case NotificationWindowMode.Invitation:
					dialogResponseFrame.Visibility = Visibility.Hidden;
					dialogFrame.Visibility = Visibility.Visible;
					viewMessageFrame = dialogFrame;
					break;
				case NotificationWindowMode.Action:
					// The reply is typed here, so the popup no longer closes by itself.
					AutoCloseOnEndMode = false;
					dialogFrame.Visibility = Visibility.Hidden;
					dialogResponseFrame.Visibility = Visibility.Visible;
					viewMessageFrame = dialogResponseFrame;
					if (dialogResponseFrame.Content is IReplySite)
					{
						Dispatcher.BeginInvoke((Action)(() => ((IReplySite)dialogResponseFrame.Content).FocusToReply()), DispatcherPriority.Background);
					}
					break;
			}
			ChangeMessagesView(viewMessageFrame);
		}

		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Mode = NotificationWindowMode.End;
			if (!AutoCloseOnEndMode) Close();

			e.Handled = true;
		}

		private void Reply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Mode != NotificationWindowMode.End) && (Mode != NotificationWindowMode.Waiting);
			e.Handled = true;
		}

		private void Reply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog goes on in the main window.
			ViewDialogAsync(Dialog);
			Mode = NotificationWindowMode.End;

			e.Handled = true;
		}

		private void QuickReply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Mode = NotificationWindowMode.Action;

			e.Handled = true;
		}

		private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute =
				(Mode != NotificationWindowMode.End) &&
				(Mode != NotificationWindowMode.Waiting) &&
				(!string.IsNullOrEmpty(MessageText));
			e.Handled = true;
		}

		private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			AppManager.Instance.SendMessage(Dialog, MessageText);

			Mode = NotificationWindowMode.End;
			if (!AutoCloseOnEndMode) Close();

			e.Handled = true;
		}

		private void DialogWindow_Closed(object sender, EventArgs e)
		{
			dialogResponsePage.UnloadSpellingDictionaries();
		}

		private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			// The frames hold fixed pages; links in messages do not navigate them.
			if (e.Uri != null)
			{
				e.Cancel = true;
			}
		}
	}
}
