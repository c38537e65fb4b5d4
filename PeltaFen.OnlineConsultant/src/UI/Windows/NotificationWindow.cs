/*
 * Base of the popups that NotificationsViewerWindow stacks at the screen edge. The window itself is
 * never shown: the viewer takes its content into its own panel, so the window's CommandBindings
 * are copied onto the content root. A popup is tied to a dialog and goes through the modes of
 * NotificationWindowMode; in End mode it closes itself after AutoCloseTimeout unless
 * AutoCloseOnEndMode is off. SetDialogView fills a page's document with the dialog's messages up
 * to ShowMessagesAt.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;

using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Resources.Themes.General;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public class NotificationWindow : Window
    {
        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register("Dialog", typeof(DialogData), typeof(NotificationWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(NotificationWindowMode), typeof(NotificationWindow),
                new PropertyMetadata(NotificationWindowMode.Invitation, (d, e) => ((NotificationWindow)d).OnModeChanged(EventArgs.Empty)));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(EntityData), typeof(NotificationWindow), new PropertyMetadata(null));

        private DateTime? _ShowMessagesAt = null;
        private DispatcherTimer _autoCloseTimer = null;
        private ListCollectionView _messagesView = null;
        private DialogViewBuilder _viewBuilder = null;

        public NotificationWindow()
        {
            AutoCloseOnEndMode = true;
            AutoCloseTimeout = TimeSpan.Zero;
            DataContext = this;
        }

        /// <summary>
        /// Диалог, к которому относится извещение
        /// </summary>
        public DialogData Dialog
        {
            get { return (DialogData)GetValue(DialogProperty); }
            set { SetValue(DialogProperty, value); }
        }

        /// <summary>
        /// Режим окна; его смена вызывает OnModeChanged
        /// </summary>
        public NotificationWindowMode Mode
        {
            get { return (NotificationWindowMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Закрываться ли самому через AutoCloseTimeout после перехода в режим End
        /// </summary>
        public bool AutoCloseOnEndMode { get; set; }

        public TimeSpan AutoCloseTimeout { get; set; }

        /// <summary>
        /// Сообщения диалога показываются до этого момента; null - все
        /// </summary>
        public DateTime? ShowMessagesAt
        {
            get { return _ShowMessagesAt; }
            set
            {
                _ShowMessagesAt = value;
                if (_messagesView != null)
                {
                    _messagesView.Refresh();
                }
            }
        }

        /// <summary>
        /// Команда сервера, по которой показано извещение
        /// </summary>
        public EntityData Command
        {
            get { return (EntityData)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The viewer shows only the content, so the content carries the window's bindings.
            var root = Content as UIElement;
            if (root != null)
            {
                root.CommandBindings.AddRange(CommandBindings);
            }

            base.OnInitialized(e);
        }

        protected virtual void OnModeChanged(EventArgs e)
        {
            // The popup's commands depend on its mode and pages, so their buttons ask again.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            if (Mode == NotificationWindowMode.End && AutoCloseOnEndMode && _autoCloseTimer == null)
            {
                _autoCloseTimer = new DispatcherTimer(AutoCloseTimeout, DispatcherPriority.Normal, (s, a) =>
                    {
                        _autoCloseTimer.Stop();
                        Close();
                    }, Dispatcher);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
            }
            if (_viewBuilder != null)
            {
                _viewBuilder.Items = null;
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Показать сообщения диалога в документе страницы; null оставляет показанное как есть
        /// </summary>
        protected void SetDialogView(FlowDocument document)
        {
            if (document == null || Dialog == null || (_viewBuilder != null && _viewBuilder.View == document))
            {
                return;
            }

            if (_viewBuilder != null)
            {
                _viewBuilder.Items = null;
            }

            _messagesView = new ListCollectionView(Dialog.Messages);
            _messagesView.Filter = item => ShowMessagesAt == null || ((EntityData)(EntityContainer)item).Created <= ShowMessagesAt.Value;
            _viewBuilder = new MultiTableDialogViewBuilder(NotificationDataViewFactory.Instance)
                {
                    View = document,
                    Items = _messagesView
                };
        }
    }
}
