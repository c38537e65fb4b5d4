/*
 * Lets the user send a dialog to an e-mail address with an optional comment through EMailSender,
 * and tracks the running send in IsSending. Send_Executed builds the sender, subscribes to its
 * completion and starts it. The completion handler marshals to the UI thread, clears the state,
 * and then either reports a failure or hides the window and reports success. Closing during a send
 * asks whether to cancel, and closing is turned into hiding unless the application is shutting
 * down, so one instance is reused. RestoreInterface and StoreInterface persist the window's
 * position and size in Settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Helpers;
using PeltaFen.OnlineConsultant.Properties;
using System.Linq.Expressions;

using Location = PeltaFen.OnlineConsultant.Helpers.WindowLocationHelper;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public partial class SendDialogToMailWindow : WithoutBorderWindow
    {

        #region Fields

        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address",
                                        typeof(string),
                                        typeof(SendDialogToMailWindow));

        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register("Dialog",
                                        typeof(DialogData),
                                        typeof(SendDialogToMailWindow));

        /// <summary>
        /// IsSending defaults to false, so a new window starts idle.
        /// </summary>
        public static readonly DependencyProperty IsSendingProperty =
            DependencyProperty.Register("IsSending",
                                        typeof(Boolean),
                                        typeof(SendDialogToMailWindow),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Non-null only from Send_Executed until the completion handler runs; OnClosing uses it to
        /// cancel a running send.
        /// </summary>
        private EMailSender mail_sender = null;

        #endregion Fields

        public SendDialogToMailWindow()
            : base()
        {
            InitializeComponent();
        }

        #region Overrides

        protected override void OnClosing(CancelEventArgs e)
        {
            // If the user answers No, nothing is cancelled and closing continues, so the window is
            // hidden while the send goes on; its completion still arrives through the handler.
            if (IsSending)
            {
                String message = String.Format(Properties.Resources.Message_CancelSendingDialogToAddress, Address);
                MessageBoxResult result = Tools.ShowMessage(message,
                                                            Tools.AssemblyCompany,
                                                            MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question,
                                                            MessageBoxResult.No);

                if (result == MessageBoxResult.Yes && mail_sender != null)
                {
                    mail_sender.CancelAsync();
                }
            }

            base.OnClosing(e);

            // Hiding keeps this instance alive for reuse; only while AppManager is shutting down,
            // or when another handler already cancelled, does the normal close result stand.
            if (!e.Cancel && !AppManager.Instance.IsShuttingDown)
            {
                // предотвращаем закрытие окна
                e.Cancel = true;

                // скрываем окно вместо закрытия
                Hide();
            }
        }


        public override void RestoreInterface()
        {
            Settings settings = Settings.Default;

            Location objLocation = new Location
            {
                Y = settings.Interface_SendDialogToMailWindow_Top,
                X = settings.Interface_SendDialogToMailWindow_Left,
                Width = settings.Interface_SendDialogToMailWindow_Width,
                Height = settings.Interface_SendDialogToMailWindow_Height,
                StartupLocation = settings.Interface_SendDialogToMailWindow_WindowStartupLocation,
            };
            // If the helper reports the saved bounds as not visible on screen, all five stored
            // values are reset to their defaults before being applied below.
            if (!objLocation.WindowIsVisibleOnScreen())
            {
                settings.Reset(() => settings.Interface_SendDialogToMailWindow_Top);
                settings.Reset(() => settings.Interface_SendDialogToMailWindow_Left);
                settings.Reset(() => settings.Interface_SendDialogToMailWindow_Width);
                settings.Reset(() => settings.Interface_SendDialogToMailWindow_Height);
                settings.Reset(() => settings.Interface_SendDialogToMailWindow_WindowStartupLocation);
            }

            WindowStartupLocation = settings.Interface_SendDialogToMailWindow_WindowStartupLocation;
            // Bounds are applied only in Normal state; Top and Left are applied only for a Manual
            // startup location, otherwise WPF places the window itself, while the size is applied
            // in both cases.
            if (WindowState == WindowState.Normal)
            {
                if (WindowStartupLocation == WindowStartupLocation.Manual)
                {
                    Top = settings.Interface_SendDialogToMailWindow_Top;
                    Left = settings.Interface_SendDialogToMailWindow_Left;
                }
                Width = settings.Interface_SendDialogToMailWindow_Width;
                Height = settings.Interface_SendDialogToMailWindow_Height;
            }

            base.RestoreInterface();
        }


        public override void StoreInterface()
        {
            Settings settings = Settings.Default;

            // запомнить положение окна
            settings.Interface_SendDialogToMailWindow_WindowStartupLocation = WindowStartupLocation;
            if (WindowState == WindowState.Normal)
            {
                // запомнить позицию в том и только в том масштабе, в котором
                // она была установлена жёстко
                if (WindowStartupLocation == WindowStartupLocation.Manual)
                {
                    settings.Interface_SendDialogToMailWindow_Top = Top;
                    settings.Interface_SendDialogToMailWindow_Left = Left;
                }
                // Size is stored for any startup location, which matches how RestoreInterface
                // reads it back.
                settings.Interface_SendDialogToMailWindow_Width = Width;
                settings.Interface_SendDialogToMailWindow_Height = Height;
            }

            base.StoreInterface();
        }

        #endregion


        #region Properties

        public String Address
        {
            get { return (String)GetValue(AddressProperty); }
            set
            {
                addressTextBox.Clear();
                SetValue(AddressProperty, value);
            }
        }


        public String Comment
        {
            // The getter trims while the setter stores text as given, so setting "  hi " reads
            // back as "hi".
            get { return commentTextBox.Text.Trim(); }
            set { commentTextBox.Text = value; }
        }


        public DialogData Dialog
        {
            get { return (DialogData)GetValue(DialogProperty); }
            set { SetValue(DialogProperty, value); }
        }


        public Boolean IsSending
        {
            get { return (Boolean)GetValue(IsSendingProperty); }
            // The private setter means only Send_Executed and the completion handler change the
            // sending state.
            private set { SetValue(IsSendingProperty, value); }
        }

        #endregion


        #region Command & Event Handlers

        private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            // Send is enabled only with a non-empty address, no send in progress, and a connected,
            // authorized connection.
            e.CanExecute = !String.IsNullOrEmpty(Address) &&
                           !IsSending &&
                           comManager.ConnectionState == ConnectionStateType.Connected &&
                           comManager.AuthorizationState == AuthorizationStateType.Authorized;
        }

        private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Dialog must be set and an authorized contact must exist before sending; if
                // either is null the exception is traced by the catch below and IsSending stays
                // false.
                mail_sender = new EMailSender
                {
                    Address = Address,
                    SenderId = AppManager.Instance.AuthorizedContact.Id,
                    Comment = Comment,
                    DialogId = Dialog.Id
                };

                mail_sender.SendCompleted += mail_sender_SendCompleted;
                mail_sender.Send();

                IsSending = true;
            }
            catch (Exception err)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
            }
        }

        private void mail_sender_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Completion can arrive on a worker thread; Invoke runs the handler on the UI thread
            // synchronously, so the worker waits until the UI state has been updated.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new AsyncCompletedEventHandler(mail_sender_SendCompleted), sender, e);
                return;
            }

            IsSending = false;
            mail_sender.SendCompleted -= mail_sender_SendCompleted;
            // A cancelled send shows nothing; an error shows a failure message and leaves the
            // window open for another try; success hides the window and reports the address.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    Tools.ShowMessage(Properties.Resources.Message_FailedToSendDialog,
                                      Tools.AssemblyProduct,
                                      MessageBoxButton.OK,
                                      MessageBoxImage.Error,
                                      MessageBoxResult.None);
                }
                else
                {
                    Close();
                    // The success message is queued with BeginInvoke, so it runs after this
                    // handler returns and the window has already been hidden.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        string message = string.Format(Properties.Resources.Message_SuccessSendDialog, Address);
                        Tools.ShowMessage(message, 
                                          Tools.AssemblyProduct, 
                                          MessageBoxButton.OK, 
                                          MessageBoxImage.Information, MessageBoxResult.None);
                    }), DispatcherPriority.Normal);
                }
            }
            // Clearing the sender means a later OnClosing has no finished send to cancel.
            mail_sender = null;
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Close goes through OnClosing, so cancelling during a send still asks the user and
            // then hides the window.
            Close();
        }

        private void addressTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // Only newly added validation errors show a message; removals are ignored, so each new
            // error is reported once.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                Tools.ShowMessage(e.Error.ErrorContent.ToString(),
                                  Tools.AssemblyProduct,
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Error,
                                  MessageBoxResult.None);
            }
        }

        private void commentTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Uses AppManager's shared text-editor menu handler; any exception is traced
                // instead of escaping the event.
                AppManager.Instance.TextEditorContextMenuOpeningHandler(sender, e);
            }
            catch (Exception err)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
            }
        }

        #endregion

    }

}
