/*
 * The popup that offers a new version of the application. Update starts the download through
 * AppUpdateController and shows its progress; when the download ends the popup says whether the
 * update is ready (it is installed when the application next shuts down or restarts) or why it
 * failed.
 */
using System;
using System.Windows;
using System.Windows.Input;

using PeltaFen.OnlineConsultant.UI.Pages;
using PeltaFen.Updater;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    /// <summary>
    /// Извещение об обновлении приложения
    /// </summary>
    public partial class AppUpdaterWindow : NotificationWindow
    {
        public static readonly RoutedUICommand UpdateCommand =
            new RoutedUICommand(Properties.Resources.UI_Update, "Update", typeof(AppUpdaterWindow));

        public static readonly DependencyProperty CurrentVersionProperty =
            DependencyProperty.Register("CurrentVersion", typeof(string), typeof(AppUpdaterWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty NewVersionProperty =
            DependencyProperty.Register("NewVersion", typeof(string), typeof(AppUpdaterWindow), new PropertyMetadata(null));

        public AppUpdaterWindow()
        {
            InitializeComponent();
            ShowPage(new UpdateInvitationPage());
        }

        public string CurrentVersion
        {
            get { return (string)GetValue(CurrentVersionProperty); }
            set { SetValue(CurrentVersionProperty, value); }
        }

        public string NewVersion
        {
            get { return (string)GetValue(NewVersionProperty); }
            set { SetValue(NewVersionProperty, value); }
        }

        /// <summary>
        /// Причина неудачи обновления
        /// </summary>
        public string ErrorDescription { get; private set; }

        private void ShowPage(NotificationPage page)
        {
            page.DataContext = this;
            pageFrame.Content = page;
            CommandManager.InvalidateRequerySuggested();
        }

        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var controller = AppManager.Instance.AppUpdateController;
            controller.UpdateCompleted += AppUpdateController_UpdateCompleted;
            ShowPage(new UpdateProgressPage());
            controller.Update();
            e.Handled = true;
        }

        private void AppUpdateController_UpdateCompleted(object sender, CompletedEventArgs args)
        {
            // The updater reports from its own thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new CompletedEventHandler(AppUpdateController_UpdateCompleted), sender, args);
                return;
            }

            AppManager.Instance.AppUpdateController.UpdateCompleted -= AppUpdateController_UpdateCompleted;
            if (args.Status == CompletionStatus.Success)
            {
                ShowPage(new UpdateSuccessfulPage());
            }
            else
            {
                ErrorDescription = args.Exception != null ? args.Exception.Message : null;
                ShowPage(new UpdateErrorPage());
            }
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }
    }
}
