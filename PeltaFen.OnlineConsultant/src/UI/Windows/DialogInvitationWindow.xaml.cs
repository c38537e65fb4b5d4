using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PeltaFen.OnlineConsultant.Data;
using Evrolor.OnlineConsultant.Common;
using System.Windows.Navigation;
using PeltaFen.OnlineConsultant.UI.Controls;
using PeltaFen.OnlineConsultant.UI.Pages;
using System.Windows.Threading;
using System.Threading.Tasks;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Communication;
using ContactData = PeltaFen.OnlineConsultant.Communication.Data.ContactData;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
	/// <summary>
	/// Представляет отображение инвитации и процесса диалога
	/// </summary>
	public partial class DialogInvitationWindow : DialogInvitationBaseWindow
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public DialogInvitationWindow()
			: base()
		{
			InitializeComponent();

			// This window navigates between two pages.
			PagesTotal = 2;
		}

		// Override

		/// <summary>
		/// Событие вызывается при $ОкноРазрушено$
		/// </summary>
		/// <param name="e"> $ПараметрыСобытия$ </param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
		}

		/// <summary>
		/// Событие вызывается при $РежимИзменен$
		/// </summary>
		/// <param name="args"> $ПараметрыСобытия$ </param>
		protected override void OnModeChanged(EventArgs args)
		{
			// Frames are switched before the base handler runs, so code reacting to the mode
			// change already sees the new frame.
			ChangeVisualView();
			base.OnModeChanged(args);
		}

		// ChangeVisualView

		/// <summary>
		/// Отображает необходимые представления
		/// </summary>
		private void ChangeVisualView()
		{
			Frame viewMessageframe = null;

			switch (Mode)
			{
				case NotificationWindowMode.Invitation:
					{
						dialogInvitationResponseFrame.Visibility = Visibility.Hidden;
						dialogInvitationFrame.Visibility = Visibility.Visible;

						viewMessageframe = dialogInvitationFrame;
					}
					break;
				case NotificationWindowMode.Action:
					{
						// In Action mode the window stays open on End, and closing is done
						// explicitly by the commands.
						AutoCloseOnEndMode = false;

						dialogInvitationFrame.Visibility = Visibility.Hidden;
						dialogInvitationResponseFrame.Visibility = Visibility.Visible;

						viewMessageframe = dialogInvitationResponseFrame;
						if(dialogInvitationResponseFrame.Content is IReplySite)
						{
							// Focus is deferred to Background priority so the reply page is
							// visible and laid out before it takes focus.
							this.Dispatcher.BeginInvoke((Action)delegate
							{
								((IReplySite)dialogInvitationResponseFrame.Content).FocusToReply();
							}
							, DispatcherPriority.Background);
						}
					}
					break;
			}
			// viewMessageframe stays null for modes other than Invitation and Action.
			ChangeMessagesView(viewMessageframe);
		}

		// Command Processing

		/// <summary>
		/// Обработка события выполнения комманды $КомандаЗакрытьOkno$
		/// </summary>
		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаЗакрытьOkno$
		/// </summary>
		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// An ignore request is sent only when the window is closed while still showing an
			// invitation for a dialog.
			if(Dialog != null && Mode == NotificationWindowMode.Invitation)
			{
				string dialog_id = Dialog.Id;
				// The contacts are cloned on the UI thread, so the background task works on copies
				// taken at close time.
				ContactData contact = (ContactData)Dialog.Contact.Clone();
				Task.Factory.StartNew((s) =>
				{
					ComManager.Instance.AddToQueue(CommandBuilder.IgnoreDialogRequest(dialog_id, contact, (ContactData)s));
				}
				, AppManager.Instance.AuthorizedContact.Clone());
			}

			Mode = NotificationWindowMode.End;
			// With AutoCloseOnEndMode set, closing after End is left to the base window.
			if(!AutoCloseOnEndMode) Close();

			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаОтветить$
		/// </summary>
		private void Reply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ComManager comManager = ComManager.Instance;

			// Reply is allowed only while the mode is neither End nor Waiting, and the client is connected
			// and authorized.
			e.CanExecute = (
								(Mode != NotificationWindowMode.End) &&
								(Mode != NotificationWindowMode.Waiting) &&
								(comManager.ConnectionState == ConnectionStateType.Connected) &&
								(comManager.AuthorizationState == AuthorizationStateType.Authorized)
							);
			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаОтветить$
		/// </summary>
		private void Reply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			AcceptDialog();

			// The dialog is captured before BeginDialog so the dialog view opens for the dialog
			// that was just accepted.
			var dialog = Dialog;
			BeginDialog();
			ViewDialogAsync(dialog);
			
			// After a full reply this window is done, and the dialog continues in its own view.
			Mode = NotificationWindowMode.End;

			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаБыстроОтветить$
		/// </summary>
		private void QuickReply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ComManager comManager = ComManager.Instance;

			e.CanExecute = (
								(Mode != NotificationWindowMode.Waiting) &&
								(Mode != NotificationWindowMode.End) &&
								(comManager.ConnectionState == ConnectionStateType.Connected) &&
								(comManager.AuthorizationState == AuthorizationStateType.Authorized)
							);
			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаБыстроОтветить$
		/// </summary>
		private void QuickReply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			AcceptDialog();
			BeginDialog();
			// A quick reply switches to Action mode so the answer is typed in this window instead
			// of a dialog view.
			Mode = NotificationWindowMode.Action;

			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаОтправить$
		/// </summary>
		private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Send needs a non-empty message and a mode other than End or Waiting.
			e.CanExecute =
				(Mode != NotificationWindowMode.End) &&
				(Mode != NotificationWindowMode.Waiting) &&
				(!string.IsNullOrEmpty(MessageText));

			e.Handled = true;
		}

		/// <summary>
		/// Обработка события выполнения комманды $КомандаОтправить$
		/// </summary>
		private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialog = Dialog;
			AppManager.Instance.SendMessage(dialog, MessageText);
			
			Mode = NotificationWindowMode.End;
			// Same closing rule as Close_Executed.
			if(!AutoCloseOnEndMode) Close();

			e.Handled = true;
		}

		/// <summary>
		/// The response page is kept in window resources, so its spelling dictionaries are released
		/// here when the window closes.
		/// </summary>
		private void DialogInvitationBaseWindow_Closed(object sender, EventArgs e)
		{
			((DialogInvitationResponsePage)this.Resources["dialogInvitationResponsePageKey"]).UnloadSpellingDictionaries();
		}

		private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			// Navigation to a URI inside the frames is always cancelled. Content shown there is
			// set only directly, not by following links.
			if(e.Uri != null)
			{
				e.Cancel = true;
			}
		}
	}
}
