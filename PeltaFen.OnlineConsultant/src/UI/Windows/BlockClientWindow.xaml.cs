/*
 * Lets the operator block the visitor of a given dialog and give a reason. The Dialog and Comment
 * dependency properties are bound through a DataContext set to the window itself. Send queues a
 * block command on a background task, and only while connected and authorized. Both Send and
 * Cancel call Close, which OnClosing turns into a hide unless the application is shutting down.
 * RestoreInterface and StoreInterface keep position and size in application settings, falling back
 * to the defaults when the saved bounds are off screen.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PeltaFen.OnlineConsultant.Data;
using System.Windows.Controls;
using PeltaFen.OnlineConsultant.Helpers;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    /// <summary>
    /// Окно блокировки клиента
    /// </summary>
    public partial class BlockClientWindow : WithoutBorderWindow
    {
        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register("Dialog", typeof(DialogData), typeof(BlockClientWindow), new PropertyMetadata(null));

        /// <summary>
        /// Блокируемый диалог
        /// </summary>
        public DialogData Dialog
        {
            get { return (DialogData)GetValue(DialogProperty); }
            set { SetValue(DialogProperty, value); }
        }

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof(string), typeof(BlockClientWindow), new PropertyMetadata(null));

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public BlockClientWindow()
        {
            InitializeComponent();
            // Bindings in the XAML resolve Dialog and Comment against this window instance.
            DataContext = this;
        }

        /// <summary>
        /// Восстановить состояние элементов интерфейса
        /// </summary>
        public override void RestoreInterface()
        {
            var helper = new WindowLocationHelper
            {
                X = Properties.Settings.Default.Interface_BlockClientWindow_Left,
                Y = Properties.Settings.Default.Interface_BlockClientWindow_Top,
                Width = Properties.Settings.Default.Interface_BlockClientWindow_Width,
                Height = Properties.Settings.Default.Interface_BlockClientWindow_Height,
                StartupLocation = Properties.Settings.Default.Interface_BlockClientWindow_WindowStartupLocation
            };

            // Saved bounds that would leave the window outside the visible screen area are reset
            // to their defaults before being applied, so the window cannot reopen out of sight.
            if (!helper.WindowIsVisibleOnScreen())
            {
                Properties.Settings.Default.Reset(() => Properties.Settings.Default.Interface_BlockClientWindow_Left);
                Properties.Settings.Default.Reset(() => Properties.Settings.Default.Interface_BlockClientWindow_Top);
                Properties.Settings.Default.Reset(() => Properties.Settings.Default.Interface_BlockClientWindow_Width);
                Properties.Settings.Default.Reset(() => Properties.Settings.Default.Interface_BlockClientWindow_Height);
                Properties.Settings.Default.Reset(() => Properties.Settings.Default.Interface_BlockClientWindow_WindowStartupLocation);
            }

            WindowStartupLocation = Properties.Settings.Default.Interface_BlockClientWindow_WindowStartupLocation;

            // Bounds are applied only in the normal state. The saved Top and Left are used only
            // for Manual placement; otherwise WPF positions the window and only the size is
            // restored.
            if (WindowState == WindowState.Normal)
            {
                if (WindowStartupLocation == WindowStartupLocation.Manual)
                {
                    Top = Properties.Settings.Default.Interface_BlockClientWindow_Top;
                    Left = Properties.Settings.Default.Interface_BlockClientWindow_Left;
                }

                Width = Properties.Settings.Default.Interface_BlockClientWindow_Width;
                Height = Properties.Settings.Default.Interface_BlockClientWindow_Height;
            }

            base.RestoreInterface();
        }

        /// <summary>
        /// Запомнить состояние элементов интерфейса
        /// </summary>
        public override void StoreInterface()
        {
            var settings = Properties.Settings.Default;

            settings.Interface_BlockClientWindow_WindowStartupLocation = WindowStartupLocation;

            // This mirrors RestoreInterface: a maximized or minimized size never overwrites the
            // remembered normal bounds, and Top and Left are stored only for Manual placement.
            if (WindowState == WindowState.Normal)
            {
                if (WindowStartupLocation == WindowStartupLocation.Manual)
                {
                    settings.Interface_BlockClientWindow_Top = Top;
                    settings.Interface_BlockClientWindow_Left = Left;
                }

                settings.Interface_BlockClientWindow_Width = Width;
                settings.Interface_BlockClientWindow_Height = Height;
            }

            base.StoreInterface();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Base handling runs first, so a cancellation already made by a handler is respected.
            base.OnClosing(e);

            // Closing becomes hiding, so the same instance survives and Close in Send and Cancel
            // only hides it. A real close happens only during application shutdown or when
            // something else already cancelled the close.
            if (!e.Cancel && !AppManager.Instance.IsShuttingDown)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Send is enabled only while the connection is Connected and the operator is
            // Authorized, so the command cannot fire while offline or signed out.
            var cm = ComManager.Instance;
            e.CanExecute = 
                (cm.ConnectionState == Communication.ConnectionStateType.Connected) &&
                (cm.AuthorizationState == Communication.AuthorizationStateType.Authorized);
            e.Handled = true;
        }

        private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Dialog, the authorized contact and Comment are read here on the UI thread, where
            // dependency properties must be accessed, and are handed to the task as its state
            // object. Only the queueing runs in the background, and the window closes without
            // waiting for it.
            Task.Factory.StartNew((s) =>
                {
                    var dcm = (BlockCommandDetail)s;
                    ComManager.Instance.AddToQueue(CommandBuilder.BlockContactCommand(dcm.Contact, dcm.Comment, dcm.Sender));
                }, new BlockCommandDetail
                {
                    Contact = (Communication.Data.ContactData)Dialog.Contact.Clone(),
                    Sender = (Communication.Data.ContactData)AppManager.Instance.AuthorizedContact.Clone(),
                    Comment = Comment
                });
            Close();
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true; e.Handled = true;
        }

        /// <summary>
        /// Carries the values of a block request from the UI thread into the background task.
        /// </summary>
        private class BlockCommandDetail
        {
            /// <summary>
            /// Блокируемый контакт
            /// </summary>
            public Communication.Data.ContactData Contact { get; set; }

            /// <summary>
            /// Отправитель команды
            /// </summary>
            public Communication.Data.ContactData Sender { get; set; }

            /// <summary>
            /// Причина блокировки
            /// </summary>
            public string Comment { get; set; }
        }

        private void commentTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Failures in the shared context-menu handler are traced as errors and swallowed, so
            // opening the menu cannot bring down the window.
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
