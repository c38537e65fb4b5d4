/*
 * Lets the operator hand the selected dialog over to another operator with a comment. Send queues
 * the redirect request for the dialog's visitor, and only while connected and authorized; Cancel
 * sends nothing. MainWindow reuses one instance for the application's life, so closing hides the
 * window unless the application is shutting down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;
using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    /// <summary>
    /// Окно переадресации диалога оператору
    /// </summary>
    public partial class RedirectDialogWindow : WithoutBorderWindow
    {
        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register("Dialog", typeof(DialogData), typeof(RedirectDialogWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty OperatorProperty =
            DependencyProperty.Register("Operator", typeof(ContactData), typeof(RedirectDialogWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof(string), typeof(RedirectDialogWindow), new PropertyMetadata(null));

        public RedirectDialogWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Переадресуемый диалог
        /// </summary>
        public DialogData Dialog
        {
            get { return (DialogData)GetValue(DialogProperty); }
            set { SetValue(DialogProperty, value); }
        }

        /// <summary>
        /// Оператор, которому передаётся диалог
        /// </summary>
        public ContactData Operator
        {
            get { return (ContactData)GetValue(OperatorProperty); }
            set { SetValue(OperatorProperty, value); }
        }

        /// <summary>
        /// Комментарий оператора
        /// </summary>
        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!e.Cancel && !AppManager.Instance.IsShuttingDown)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var cm = ComManager.Instance;
            e.CanExecute = Dialog != null && Operator != null &&
                cm.ConnectionState == ConnectionStateType.Connected &&
                cm.AuthorizationState == AuthorizationStateType.Authorized;
            e.Handled = true;
        }

        private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The values are taken on the UI thread; only the queueing runs in the background.
            var dialogId = Dialog.Id;
            var target = (Communication.Data.ContactData)Operator.Clone();
            var client = new ClientData { Contact = (Communication.Data.ContactData)Dialog.Contact.Clone(), Info = Dialog.Info };
            var comment = Comment;
            Task.Factory.StartNew((s) =>
                {
                    ComManager.Instance.AddToQueue(CommandBuilder.RedirectDialogRequest(dialogId, target, client, comment, (Communication.Data.ContactData)s));
                }, AppManager.Instance.AuthorizedContact.Clone());
            Close();
            e.Handled = true;
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }

        private void commentTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                AppManager.Instance.TextEditorContextMenuOpeningHandler(sender, e);
            }
            catch (Exception ex)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
            }
        }
    }
}
