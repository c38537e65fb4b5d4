/*
 * Shows an invitation to take over a redirected dialog and lets the operator accept or reject it.
 * The constructor subscribes to ComManager's begin-dialog and end-dialog notifications, and
 * OnClosed removes both handlers. Accept builds an outgoing Ok reply from a clone of the received
 * Command, queues it and moves to Waiting mode. A later matching begin-dialog notification then
 * opens the dialog through AppManager and ends the window. Reject queues an Error reply and
 * removes the dialog from DialogsManager, and a matching end-dialog notification ends the window
 * in any mode.
 */
using System;
using System.Windows;
using System.Windows.Input;

using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Events;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public partial class RedirectInvitationWindow : NotificationWindow
    {

        /// <summary>
        /// Holds the reply queued by Accept.
        /// </summary>
        private RedirectDialogData _Reply = null;


        public RedirectInvitationWindow()
			: base()
        {
            InitializeComponent();

            ComManager comManager = ComManager.Instance;

            // ComManager is a singleton that outlives this window, so these handlers must be
            // removed in OnClosed; otherwise the window stays referenced and keeps reacting to
            // notifications after it is closed.
            comManager.NotificationBeginDialogReceived += HandleBeginDialogReceived;
            comManager.NotificationEndDialogReceived += HandleEndDialogReceived;
        }


        protected override void OnClosed(EventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            comManager.NotificationBeginDialogReceived -= HandleBeginDialogReceived;
            comManager.NotificationEndDialogReceived -= HandleEndDialogReceived;

            base.OnClosed(e);
        }


        private void Accept()
        {
            // The reply starts as a clone of the received command, so it keeps that command's
            // client and contact data; only the fields set below are overwritten.
            RedirectDialogData reply = (RedirectDialogData)Command.Clone();

            reply.DialogId = Dialog.Id;
            reply.Comment = null;
            reply.Client.Info = null;
            reply.Created = DateTime.Now;
            reply.Direction = DirectionType.Outgoing;
            reply.Result = CommandResultType.Ok;

            ComManager comManager = ComManager.Instance;
            comManager.AddToQueue(reply);

            // Waiting is the only mode in which HandleBeginDialogReceived opens the dialog, so a
            // begin notification that arrives before Accept is ignored.
            Mode = NotificationWindowMode.Waiting;
            _Reply = reply;
        }


        private void Reject()
        {
            // Dialog is captured once because it is needed both for the reply and for removal from
            // DialogsManager.
            DialogData dialog = Dialog;

            RedirectDialogData reply = (RedirectDialogData)Command.Clone();

            reply.DialogId = dialog.Id;
            reply.Comment = null;
            reply.Client.Info = null;
            reply.Created = DateTime.Now;
            reply.Direction = DirectionType.Outgoing;
            reply.Result = CommandResultType.Error;

            ComManager comManager = ComManager.Instance;
            comManager.AddToQueue(reply);

            DialogsManager dialogsManager = DialogsManager.Instance;
            // Unlike Accept, the dialog is removed right away because it will not be shown.
            dialogsManager.RemoveDialog(dialog);

            Mode = NotificationWindowMode.End;

            // When the base window does not close itself on End mode, the window is closed here.
            if (!AutoCloseOnEndMode)
                Close();
        }


        private bool CheckSender(EntityData entity)
        {
            // A notification counts as ours when its contact matches either the command's client
            // contact or the command's own contact; any other sender is rejected.
            if (entity.Contact.Id != ((RedirectDialogData)Command).Client.Contact.Id &&
                entity.Contact.Id != ((RedirectDialogData)Command).Contact.Id)
                return false;

            return true;
        }


        private void HandleBeginDialogReceived(object sender, EntityEventArgs<BeginDialogNotificationData> e)
        {
            // Notifications may be raised off the UI thread, so the handler re-posts itself
            // asynchronously to the dispatcher before it touches Mode or Dialog.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<EntityEventArgs<BeginDialogNotificationData>>(HandleBeginDialogReceived), sender, e);
                return;
            }

            if (!CheckSender(e.Entity))
                return;

            AppManager appManager = AppManager.Instance;

            if (Mode == NotificationWindowMode.Waiting)
            {
                appManager.ShowDialog(Dialog);
                Mode = NotificationWindowMode.End;
            }
        }


        private void HandleEndDialogReceived(object sender, EntityEventArgs<EndDialogNotificationData> e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<EntityEventArgs<EndDialogNotificationData>>(HandleEndDialogReceived), sender, e);
                return;
            }

            // Both the sender and the dialog id must match, so an end notification for another
            // dialog of the same contact is ignored.
            if (!CheckSender(e.Entity) ||
                e.Entity.DialogId != Dialog.Id)
                return;

            Mode = NotificationWindowMode.End;
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }


        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Sets End mode rather than calling Close directly.
            Mode = NotificationWindowMode.End;
            e.Handled = true;
        }

        private void Accept_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            // Both answers are disabled after the window has ended and whenever the connection is
            // not both connected and authorized; Reject_CanExecute applies the same rule.
            e.CanExecute = Mode != NotificationWindowMode.End &&
                           comManager.ConnectionState == ConnectionStateType.Connected &&
                           comManager.AuthorizationState == AuthorizationStateType.Authorized;
            e.Handled = true;
        }


        private void Accept_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Accept();
            e.Handled = true;
        }


        private void Reject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            e.CanExecute = Mode != NotificationWindowMode.End &&
                           comManager.ConnectionState == ConnectionStateType.Connected &&
                           comManager.AuthorizationState == AuthorizationStateType.Authorized;
            e.Handled = true;
        }


        private void Reject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Reject();
            e.Handled = true;
        }

    }

}
