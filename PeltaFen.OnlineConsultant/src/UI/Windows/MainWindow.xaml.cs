/*
 * Runs the main console window. It subscribes to the contacts, dialogs, communication and
 * application singletons, keeps SelectedDialog in step with whichever tab and list is active, and
 * feeds that dialog's messages into dialogView. Switching dialogs happens in two steps:
 * BeginDialogChanged freezes the view and queues EndDialogChanged at Background priority, which
 * loads messages, clears unread counts, focuses the reply box and scrolls to the end. The editable
 * reply combo box drives a delayed filter over the quick-sentences view through the shared
 * _compareWith string. Routed command handlers allow sending, closing and uploading only while the
 * connection is up and the operator is authorized.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Win32;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Data.Provider;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Events;
using PeltaFen.OnlineConsultant.Helpers;
using PeltaFen.OnlineConsultant.Spelling;
using PeltaFen.OnlineConsultant.UI.Controls;
using PeltaFen.OnlineConsultant.UI.ViewModels;
using PelsaVo.Shared;
using Evrolor.OnlineConsultant.Common;
using System.Windows.Resources;
using H.NotifyIcon;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public partial class MainWindow : WithoutBorderWindow, IReplySite, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by OnStateChanged on every change to a non-minimized state and read back by
        /// ShowIfInvisible when the window is minimized.
        /// </summary>
        private WindowState _lastWindowState;
        /// <summary>
        /// Created in OnInitialized. Only its Content is hosted in clientInfoFrame; the object
        /// itself is kept so BindClientInfoWindow can set its DataContext and so NameChanged keeps
        /// firing.
        /// </summary>
        private ClientInfoWindow _clientInfoWindow;

        /// <summary>
        /// Backs ShadowEnabled, which RestoreInterface and OnStateChanged set to true only while
        /// the window is in the Normal state.
        /// </summary>
        bool _shadowEnabled = true;
        /// <summary>
        /// Mirrors whether the filter currently has a predicate. Only the FilterApplied handler
        /// writes it, after the delay has run; the IsQuickSentencesFilterEnabled setter never
        /// writes it.
        /// </summary>
        bool _IsQuickSentencesFilterEnabled = false;
        /// <summary>
        /// Created by InitQuickSentencesFilter over the default view of the QuickSentences setting;
        /// stopped, disposed and nulled in OnClosed.
        /// </summary>
        DelayedCollectionViewFilter _quickSentencesFilter = null;
        /// <summary>
        /// The text the quick sentences must start with. FilterApplying reads it when the delayed
        /// filter fires, and the view's CollectionChanged handler reads it to decide whether the
        /// panel is shown. Being static, it is shared by every MainWindow instance.
        /// </summary>
        static string _compareWith = null;
        /// <summary>
        /// Counts focus arrivals on the reply box during FocusToReply. FocusingToReply turns true
        /// once it passes 1, and EndFocusToReply resets it to 0.
        /// </summary>
        int _replyMessageFocusCount = 0;
        /// <summary>
        /// Armed by messageComboBox_PreviewKeyDown for any key other than Enter or Escape, so only
        /// text the operator types re-filters the quick sentences; text set from code leaves it
        /// false.
        /// </summary>
        bool _applyQuickSentencesFilter = false;

        /// <summary>
        /// Holds the dialog shown on the right. The private setter is only reached through
        /// ChangeSelectedDialog, so the value always comes from one of the two dialog list boxes.
        /// </summary>
        public static readonly DependencyProperty
            SelectedDialogProperty = DependencyProperty.Register("SelectedDialog", typeof(DialogData), typeof(MainWindow), new PropertyMetadata(null));
        /// <summary>
        /// True from the moment OpenConfig creates a ConfigWindow until ConfigWindow_Closed
        /// finishes, or until construction fails.
        /// </summary>
        public static readonly DependencyProperty
            ConfigChangingProperty = DependencyProperty.Register("ConfigChanging", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public MainWindow()
        {
            InitializeComponent();

            // In the designer none of the singletons are touched, so the window can render without
            // the application running.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            ContactsManager.Instance.CollectionChanged += Contacts_CollectionChanged;

            // The dialog handlers below compare each event's dialog with SelectedDialog. Events
            // for other dialogs only update unread counts, and events for the shown dialog drive
            // scrolling and viewpoint fixation.
            var dialogsManager = DialogsManager.Instance;
            dialogsManager.EntityAdding += Dialog_EntityAdding;
            dialogsManager.EntityAdded += Dialog_EntityAdded;
            dialogsManager.MessageHistoryAdding += Dialog_MessageHistoryAdding;
            dialogsManager.MessageHistoryAdded += Dialog_MessageHistoryAdded;
            dialogsManager.CollectionChanged += Dialogs_CollectionChanged;

            // The tray icon must exist before the notificators use it; the window is shown only after authorization.
            NotifyIcon.ForceCreate(false);

            var appManager = AppManager.Instance;
            appManager.InitTaskbarIconTooltipNotificator();
            appManager.InitTaskbarIconNotificator();
            // Going through the property setter subscribes to the provider's AliasChanged event.
            ContactAliasProvider = appManager.ContactAliasProvider;

            var comManager = ComManager.Instance;
            // AuthorizedContact is not stored here, so raising PropertyChanged is enough to make
            // bindings read the new contact from AppManager.
            comManager.AuthorizationChanged += (s, e) => RaisePropertyChangedEvent("AuthorizedContact");

            ReplyMessage = null;

            // The client info panel starts closed. BeginDialogChanged opens it for a client dialog
            // only after the operator has asked for it.
            IsClientInfoShowing = false;

            // The filter is created before sorting is added. Both act on the same default view of
            // the QuickSentences setting.
            InitQuickSentencesFilter();
            // Resizing freezes dialogView from SizeChanging to SizeChanged, so the message
            // document is not re-laid out on every step of the drag.
            WindowResizeHelper.SizeChanged += Window_SizeChanged;
            WindowResizeHelper.SizeChanging += Window_SizeChanging;            

            SortQuickSentences();

            // Each time the window becomes visible, AuthorizedContact is raised again. The
            // notification is posted from a worker task back through Dispatcher.Invoke, so it runs
            // as its own dispatcher operation outside the visibility-change handler.
            IsVisibleChanged += (s, e) =>
                {
                    if (IsVisible)
                        Task.Factory
                            .StartNew(() => Dispatcher.Invoke(new Action(() => RaisePropertyChangedEvent("AuthorizedContact"))));
                };

            // XAML bindings such as SelectedDialog, AuthorizedContact and ShadowEnabled resolve
            // against the window itself.
            DataContext = this;
        }


        /// <summary>
        /// Runs before older history is inserted into the shown dialog. Pinning the viewpoint keeps
        /// the operator's reading position from jumping as entries are inserted above it.
        /// AutoResetViewpointFixation is set first so this fixation is marked for automatic reset
        /// by dialogView.
        /// </summary>
        void Dialog_MessageHistoryAdding(object sender, DialogEventArgs e)
        {
            var selectedDialog = SelectedDialog;
            if (selectedDialog != e.Dialog) return;

            dialogView.AutoResetViewpointFixation = true;
            dialogView.FixViewpoint();
        }

        void Dialog_MessageHistoryAdded(object sender, DialogEventArgs e)
        {
            var selectedDialog = SelectedDialog;
            if (selectedDialog != e.Dialog) return;
        }

        #region Overrides

        /// <summary>
        /// base.OnClosing still runs after the flag is set, so other Closing handlers see the
        /// cancelled state. Hiding to the tray goes through the HideWindow command instead.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Запрещаем закрывать окно. Окно может быть закрыто только программно перед закрытием приложения.
            if (!AppManager.Instance.IsShuttingDown)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Runs only during shutdown, because OnClosing cancels every other close. A redirect
        /// window that is still open is closed, and the filter is stopped before it is disposed so
        /// no delayed filter fires on a closed window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CloseRedirectDialogWindow();

            if (_quickSentencesFilter != null)
            {
                _quickSentencesFilter.Stop();
                _quickSentencesFilter.Dispose();
                _quickSentencesFilter = null;
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Runs once before the window is shown, in this order: warn if user settings had to be
        /// reset, ask the one-time error-reporting question, schedule the helper windows, host the
        /// client info content, and then open authorization.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            if (((App)Application.Current).UserConfigHasBeenReset)
            {
                Tools.ShowMessage(
                    Properties.Resources.Message_ErrorOnLoadUserSettings,
                    Tools.AssemblyProduct,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            if (!Properties.Settings.Default.ErrorReportingConfigured)
            {
                var questionWindow = new ErrorReportQuestionWindow();
                if (questionWindow.ShowDialog().Value)
                {
                    Properties.Settings.Default.ErrorReportAutoSend = true;
                }
                // The flag is saved whatever the answer, so the question is only asked on the
                // first start; Reload then re-reads the saved values.
                Properties.Settings.Default.ErrorReportingConfigured = true;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }

            // The block, redirect and mail windows are built one after another on the UI thread at
            // ApplicationIdle priority, about 1.5 s, 2.5 s and 3.5 s after start, so building them
            // does not slow the first paint. BeginInvoke does not wait, so each delay counts from
            // when the previous window was queued, not from when it was built.
            Task.Factory
                .StartNew(() =>
                    {
                        Thread.Sleep(1500);
                        Dispatcher.BeginInvoke(
                            new Action(() => AppManager.Instance.BlockClientWindow = new BlockClientWindow()),
                            DispatcherPriority.ApplicationIdle);
                    })
                .ContinueWith(_ =>
                    {
                        Thread.Sleep(1000);
                        Dispatcher.BeginInvoke(
                            new Action(() => AppManager.Instance.RedirectDialogWindow = new RedirectDialogWindow()),
                            DispatcherPriority.ApplicationIdle);
                    })
                .ContinueWith(_ =>
                {
                    Thread.Sleep(1000);
                    Dispatcher.BeginInvoke(
                        new Action(() => AppManager.Instance.SendDialogToMailWindow = new SendDialogToMailWindow()),
                        DispatcherPriority.ApplicationIdle);
                });

            // Выделяем окно информации о клиенте в отдельный объект
            _clientInfoWindow = new ClientInfoWindow();
            // The visual tree is moved out of the ClientInfoWindow into clientInfoFrame. The
            // window object stays alive for its DataContext and NameChanged event.
            var clientInfoContent = (UIElement)_clientInfoWindow.Content;
            clientInfoFrame.Content = clientInfoContent;
            _clientInfoWindow.NameChanged += ClientInfo_NameChanged;

            // Авторизуемся автоматически
            string user = null, password = null;
            // Stored credentials are read only when saving them is enabled; otherwise both stay
            // null and the authorization window opens with empty fields.
            if (Properties.Settings.Default.SaveAuthorizationData)
            {
                user = Properties.Settings.Default.AuthorizationData_UserName;
                password = Tools.Decode(Properties.Settings.Default.AuthorizationData_Password);
            }
            // Both branches show the same authorization window with the same values. Authorize is
            // called at once only when auto-authorization is on and both the user name and the
            // password are non-empty. For example, a saved user with an empty password only shows
            // the window.
            if (Properties.Settings.Default.AuthorizeOnStartup
                && !string.IsNullOrEmpty(user)
                && !string.IsNullOrEmpty(password))
            {
                AppManager.Instance.ShowAuthorizationWindow(true, user, password);
                AppManager.Instance.AuthorizationWindow.Authorize();
            }
            else
            {
                AppManager.Instance.ShowAuthorizationWindow(true, user, password);
            }

            base.OnInitialized(e);
        }

        /// <summary>
        /// Applies the layout saved by StoreInterface. The contacts column width and window state
        /// are applied first, and position and size only when the state is Normal.
        /// </summary>
        public override void RestoreInterface()
        {
            var settings = Properties.Settings.Default;
            contactsListColumnDefinition.Width = new GridLength(settings.Interface_MainWindow_ContactsListWidth);

            WindowState = settings.Interface_MainWindow_WindowState;
            ShadowEnabled = (WindowState == WindowState.Normal);


            // The helper is filled from the stored values before any reset, so the visibility
            // check tests the saved rectangle itself.
            var windowLocationHelper = new WindowLocationHelper()
            {
                X = settings.Interface_MainWindow_Left,
                Y = settings.Interface_MainWindow_Top,
                Width = settings.Interface_MainWindow_Width,
                Height = settings.Interface_MainWindow_Height,
                StartupLocation = settings.Interface_MainWindow_WindowStartupLocation
            };

            // If the saved rectangle would be off every screen, all five placement settings fall
            // back to their defaults, and the defaults are what gets applied below.
            if (!windowLocationHelper.WindowIsVisibleOnScreen())
            {
                settings.Reset(() => settings.Interface_MainWindow_Top);
                settings.Reset(() => settings.Interface_MainWindow_Left);
                settings.Reset(() => settings.Interface_MainWindow_Width);
                settings.Reset(() => settings.Interface_MainWindow_Height);
                settings.Reset(() => settings.Interface_MainWindow_WindowStartupLocation);
            }

            WindowStartupLocation = settings.Interface_MainWindow_WindowStartupLocation;


            // Maximized and minimized windows keep their default geometry. Top and Left are
            // applied only with Manual startup location; with any other location, WPF places the
            // window itself.
            if (WindowState == WindowState.Normal)
            {
                if (WindowStartupLocation == WindowStartupLocation.Manual)
                {
                    Top = settings.Interface_MainWindow_Top;
                    Left = settings.Interface_MainWindow_Left;
                }
                Width = settings.Interface_MainWindow_Width;
                Height = settings.Interface_MainWindow_Height;
            }
        }

        /// <summary>
        /// Mirror of RestoreInterface. Geometry is captured only in the Normal state, so a
        /// maximized session does not overwrite the restored size, and Top and Left only with
        /// Manual location.
        /// </summary>
        public override void StoreInterface()
        {
            var settings = Properties.Settings.Default;
            settings.Interface_MainWindow_ContactsListWidth = contactsListColumnDefinition.Width.Value;
            settings.Interface_MainWindow_WindowState = WindowState;
            settings.Interface_MainWindow_WindowStartupLocation = WindowStartupLocation;
            if (WindowState == WindowState.Normal)
            {
                if (WindowStartupLocation == WindowStartupLocation.Manual)
                {
                    settings.Interface_MainWindow_Top = Top;
                    settings.Interface_MainWindow_Left = Left;
                }
                settings.Interface_MainWindow_Width = Width;
                settings.Interface_MainWindow_Height = Height;
            }
        }
        #endregion

        #region ClientInfoWindow


        /// <summary>
        /// The panel gets the dialog's Info only when both the dialog and its contact exist;
        /// otherwise its DataContext is cleared and the panel shows nothing.
        /// </summary>
        void BindClientInfoWindow()
        {
            if ((SelectedDialog != null) && (SelectedDialog.Contact != null))
            {
                _clientInfoWindow.DataContext = SelectedDialog.Info;
            }
            else
            {
                _clientInfoWindow.DataContext = null;
            }
        }

        /// <summary>
        /// The current width, not IsClientInfoShowing, picks the storyboard, which animates to 250
        /// or to 0. With show true and width 0 it opens. In every other case where the width is
        /// above 0, including mid-animation widths, it closes. At width 0 with show false nothing
        /// runs.
        /// </summary>
        private void ShowClientInfo(bool show)
        {
            if (show && clientInfoBorder.Width == 0)
            {
                openFrameStoryboard.Storyboard.Begin(this);
            }
            else if (clientInfoBorder.Width > 0)
            {
                closeFrameStoryBoard.Storyboard.Begin(this);
            }
        }

        bool _isClientInfoShowing = false;
        /// <summary>
        /// Records only what the operator last asked for with the panel buttons. BeginDialogChanged
        /// reads it to decide whether to open the panel for a client dialog.
        /// </summary>
        internal bool IsClientInfoShowing
        {
            get
            {
                return _isClientInfoShowing;
            }
            private set
            {
                _isClientInfoShowing = value;
            }
        }

        /// <summary>
        /// Panel visibility is stored directly in sentencesButton.IsChecked, so the toggle button
        /// and the code share one state.
        /// </summary>
        internal bool IsQuickSentencesPanelVisible
        {
            get
            {
                return sentencesButton.IsChecked.Value;
            }
            set
            {
                sentencesButton.IsChecked = value;
            }
        }

        #endregion

        #region DialogsList

        /// <summary>
        /// Client contacts are checked first, so a contact that passes both checks goes to the
        /// clients list. Contacts of neither kind get null, and SelectDialog then ignores them.
        /// </summary>
        private ItemsControl GetDialogContainer(DialogData dialog)
        {
            if (ContactsManager.IsClient(dialog.Contact))
            {
                return clientsDialogsListBox;
            }
            else if (ContactsManager.IsOperator(dialog.Contact))
            {
                return operatorsDialogsListBox;
            }
            else
            {
                return null;
            }
        }

    

        /// <summary>
        /// The tab is switched before the list item is set. Both changes raise selection events
        /// that run BeginDialogChanged, and ChangeSelectedDialog reads the list belonging to the
        /// tab that is active by then.
        /// </summary>
        internal void SelectDialog(DialogData dialog)
        {
            var container = GetDialogContainer(dialog);

            if (container == clientsDialogsListBox)
            {
                dialogsTabControl.SelectedItem = clientsTabItem;
                clientsDialogsListBox.SelectedItem = dialog;
            }
            else if (container == operatorsDialogsListBox)
            {
                dialogsTabControl.SelectedItem = operatorsTabItem;
                operatorsDialogsListBox.SelectedItem = dialog;
            }
        }
        #endregion

        /// <summary>
        /// A minimized window goes back to _lastWindowState; a hidden window is shown. A window
        /// that is both visible and not minimized is left alone.
        /// </summary>
        internal void ShowIfInvisible()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = _lastWindowState;
            }
            else if (!IsVisible)
            {
                Show();
            }
        }

        /// <summary>
        /// Restores a minimized window to Normal, not to its last state, and does not show a hidden
        /// window before selecting the dialog.
        /// </summary>
        internal void GoToDialog(DialogData dialog)
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            SelectDialog(dialog);
        }

        #region SelectedDialog
        public DialogData SelectedDialog
        {
            get
            {

                return (DialogData)GetValue(SelectedDialogProperty);
            }
            private set
            {
                SetValue(SelectedDialogProperty, value);
            }
        }

        /// <summary>
        /// Any tab other than the clients tab reads the operators list. A list with nothing
        /// selected yields a null SelectedDialog.
        /// </summary>
        private void ChangeSelectedDialog()
        {
            if (dialogsTabControl.SelectedItem == clientsTabItem)
            {
                SelectedDialog = (DialogData)clientsDialogsListBox.SelectedItem;
            }
            else
            {
                SelectedDialog = (DialogData)operatorsDialogsListBox.SelectedItem;
            }
        }
        #endregion

        /// <summary>
        /// Reuses the single RedirectDialogWindow held by AppManager. Dialog, operator and owner
        /// are reassigned each time and the comment is cleared, so text from an earlier redirect is
        /// not carried over. The window is non-modal and is restored and focused even if it was
        /// left minimized.
        /// </summary>
        internal void RedirectDialogTo(ContactData contact)
        {
            var redirectDialogWindow = AppManager.Instance.RedirectDialogWindow;

            redirectDialogWindow.Dialog = SelectedDialog;
            redirectDialogWindow.Operator = contact;
            redirectDialogWindow.Comment = null;
            redirectDialogWindow.Owner = this;

            redirectDialogWindow.Show();
            redirectDialogWindow.WindowState = WindowState.Normal;
            redirectDialogWindow.Focus();

            return;
        }

        /// <summary>
        /// With no contact, any visible redirect window is closed, as on a contact-list reset. With
        /// a contact, it is closed only when its dialog belongs to that contact. For example,
        /// removing operator A closes a redirect of A's dialog but leaves a redirect of B's dialog
        /// open.
        /// </summary>
        private void CloseRedirectDialogWindow(ContactData contact = null)
        {
            var window = AppManager.Instance.RedirectDialogWindow;

            if ((window == null) || (!window.IsVisible)) return;

            if ((contact == null) || ((window.Dialog != null) && (window.Dialog.Contact == contact)))
            {
                window.Close();
            }

            return;
        }

        /// <summary>
        /// Closes the visible redirect window only when it targets exactly this dialog, compared
        /// with ==.
        /// </summary>
        internal void CloseRedirectDialogWindow(DialogData dialog)
        {
            var window = AppManager.Instance.RedirectDialogWindow;

            if ((window == null) || (!window.IsVisible)) return;

            if (window.Dialog == dialog)
            {
                window.Close();
            }

            return;
        }

        #region Settings
        // Применить изменения в настройках
        private void ApplySettingsChanges(bool silent_mode = false)
        {
            // Reload, autorun shortcut and spelling dictionaries each have their own try, so one
            // failure does not skip the others. silent_mode only suppresses the message boxes;
            // every error is still traced.
            try
            {
                Properties.Settings.Default.Reload();
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);

                if (!silent_mode)
                {
                    var message = Properties.Resources.Message_FailedOnLoadUserSettings;
                    Tools.ShowMessage(
                        message,
                        Tools.AssemblyProduct,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }

            try
            {
                if (Properties.Settings.Default.AutorunApplication)
                {
                    // The shortcut is created or deleted to match the reloaded AutorunApplication
                    // flag.
                    Deployment.CreateAutorunLabel();
                }
                else
                {
                    Deployment.DeleteAutorunLabel();
                }
            }
            catch (UnauthorizedAccessException error)
            {
                EventTracer.TraceData(TraceEventType.Warning, 0, error);

                if (!silent_mode)
                {
                    var message = string.Format(
                        Properties.Resources.Message_Error_DontHavePermissionToChangeFiles,
                        Environment.GetFolderPath(Environment.SpecialFolder.Startup));
                    Tools.ShowMessage(
                        message,
                        Tools.AssemblyProduct,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
                // After a permission error, autorun is switched off and saved so the stored
                // setting matches the missing shortcut. A failure of that save is ignored.
                Properties.Settings.Default.AutorunApplication = false;
                try { Properties.Settings.Default.Save(); }
                catch { }
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Warning, 0, error);

                if (!silent_mode)
                {
                    var message = Properties.Resources.Message_FailedToCreateOrDeleteShortcut;
                    Tools.ShowMessage(
                        message,
                        Tools.AssemblyProduct,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }

            try
            {
                // Runs after the reload so the dictionaries are rebuilt from the settings as they
                // now stand.
                DictionaryProvider.Instance.UpdateDictionaries();
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);

                if (!silent_mode)
                {
                    var message = Properties.Resources.Message_FailedToUpdateSpellingCheckerDictionaries;
                    Tools.ShowMessage(
                        message,
                        Tools.AssemblyProduct,
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }
        }
        #endregion

        #region Sentences
        /// <summary>
        /// Focus moves to the list only when it is opened, so hiding the panel leaves focus where
        /// it was.
        /// </summary>
        private void ShowSentencesList(bool show)
        {
            IsQuickSentencesPanelVisible = show;

            if (show)
            {
                sentencesListBox.Focus();
            }
        }
        #endregion

        #region Visitors
        /// <summary>
        /// Showing hides the dialog panel, shows the visitors grid and restarts the sites timer.
        /// Hiding clears the visitors list but does not bring back the dialog panel;
        /// ShowSelectedDialog does that. Visitors auto-update runs exactly while the grid is meant
        /// to be shown.
        /// </summary>
        private void ShowVisitors(bool show = true)
        {
            if (show)
            {
                dialogDockPanel.Visibility = Visibility.Hidden;
                visitorsGrid.Visibility = Visibility.Visible;
                AppManager.Instance.SitesViewModel.ResetAutoUpdateTimer();
            }
            else
            {
                AppManager.Instance.VisitorsViewModel.Clear();
                visitorsGrid.Visibility = Visibility.Hidden;
            }
            AppManager.Instance.VisitorsViewModel.AutoUpdate = show;
        }

        /// <summary>
        /// Always hides the visitors grid, so showing a dialog and showing visitors never overlap.
        /// </summary>
        private void ShowSelectedDialog(bool show = true)
        {
            visitorsGrid.Visibility = Visibility.Hidden;
            dialogDockPanel.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        public bool ConfigChanging
        {
            get
            {
                return (bool)GetValue(ConfigChangingProperty);
            }
            private set
            {
                SetValue(ConfigChangingProperty, value);
            }
        }

        /// <summary>
        /// Read from AppManager on every get. That is why raising PropertyChanged for this name is
        /// all that is needed after authorization changes.
        /// </summary>
        public ContactData AuthorizedContact
        {
            get { return AppManager.Instance.AuthorizedContact; }
        }

        #region Properties
        /// <summary>
        /// Raised through OnPropertyChanged, so handler exceptions propagate, unlike
        /// RaisePropertyChangedEvent.
        /// </summary>
        public bool ShadowEnabled
        {
            get { return _shadowEnabled; }
            set
            {
                _shadowEnabled = value;
                OnPropertyChanged("ShadowEnabled");
            }
        }

        /// <summary>
        /// The setter does not store the value. It asks for filtering by the current trimmed reply
        /// when true, or for no filter when false, and the backing field is updated only when the
        /// delayed filter has applied. Setting false while already false returns at once.
        /// </summary>
        bool IsQuickSentencesFilterEnabled
        {
            get
            {
                return _IsQuickSentencesFilterEnabled;
            }
            set
            {
                if (value == _IsQuickSentencesFilterEnabled) return;

                FilterQuickSentences(value ? ReplyMessage : null);
            }
        }
        #endregion

        #region InitSentencesFilter
        /// <summary>
        /// Called from the constructor and again after settings change. The view starts with no
        /// current item, so no quick sentence is preselected, and the delay comes from
        /// QuickSentences_DelayOfOpening.
        /// </summary>
        void InitQuickSentencesFilter()
        {
            var view = CollectionViewSource.GetDefaultView(Properties.Settings.Default.QuickSentences);
            view.MoveCurrentToPosition(-1);

            _quickSentencesFilter = new DelayedCollectionViewFilter(view);
            _quickSentencesFilter.Delay = Properties.Settings.Default.QuickSentences_DelayOfOpening;

            // A new starts-with predicate is built from _compareWith each time the filter fires,
            // so it always matches the latest text, ignoring case.
            _quickSentencesFilter.FilterApplying += (s, e) =>
            {
                var filter = new PeltaFen.OnlineConsultant.Filters.StringStartWithFilter(_compareWith) { CaseSensitive = false };
                _quickSentencesFilter.Filter = filter.Filter;
            };
            // After filtering, the view is refreshed and the mirror field records whether a
            // predicate is now in effect.
            _quickSentencesFilter.FilterApplied += (s, e) =>
            {
                _quickSentencesFilter.View.Refresh();
                _IsQuickSentencesFilterEnabled = (_quickSentencesFilter.Filter != null);
            };

            // Disabling the filter removes the predicate and clears the current item, so the full
            // list comes back with nothing selected.
            _quickSentencesFilter.IsEnabledChanged += (s, e) =>
            {
                if (!_quickSentencesFilter.IsEnabled)
                {
                    _quickSentencesFilter.ResetFilter();
                    _quickSentencesFilter.View.MoveCurrentToPosition(-1);
                }
            };

            // Runs whenever the filtered view changes. The panel is shown only while the filter is
            // enabled, at least one sentence matches and the compare text is non-empty. For
            // example, typing text that no sentence starts with hides the panel.
            _quickSentencesFilter.View.CollectionChanged += (s, e) =>
            {
                IsQuickSentencesPanelVisible = _quickSentencesFilter.IsEnabled
                    && _quickSentencesFilter.View.Cast<object>().Count() > 0
                    && !string.IsNullOrEmpty(_compareWith);
            };
        }

        /// <summary>
        /// A null or empty value disables the filter through the IsEnabledChanged handler.
        /// ResetTimer is then called so the delayed filter works from the new _compareWith.
        /// </summary>
        private void FilterQuickSentences(string value)
        {
            _compareWith = value;
            _quickSentencesFilter.IsEnabled = !string.IsNullOrEmpty(value);
            _quickSentencesFilter.ResetTimer();
        }

        /// <summary>
        /// Clears the current item only when one is set, so nothing happens when the view already
        /// has no current item.
        /// </summary>
        private void ResetQuickSentencesPosition()
        {
            var view = CollectionViewSource.GetDefaultView(Properties.Settings.Default.QuickSentences);
            if (view.CurrentItem != null)
            {
                view.MoveCurrentTo(null);
            }
        }

        /// <summary>
        /// A SortDescription with no property name sorts the sentences by their own values,
        /// ascending. Each call adds another description, which is why ConfigWindow_Closed clears
        /// them before calling this again.
        /// </summary>
        private void SortQuickSentences()
        {
            var view = CollectionViewSource.GetDefaultView(Properties.Settings.Default.QuickSentences);
            view.SortDescriptions.Add(new SortDescription() { Direction = ListSortDirection.Ascending });
        }

        private void ResetQuickSentencesSorting()
        {
            var view = CollectionViewSource.GetDefaultView(Properties.Settings.Default.QuickSentences);
            view.SortDescriptions.Clear();
        }
        #endregion  

        #region ReplyMessage
        /// <summary>
        /// The raw, untrimmed text of the editable combo box. TextChanged uses it to save and
        /// restore exactly what was typed.
        /// </summary>
        string RawReplyMessage
        {
            get { return messageComboBox.Text; }
            set
            {
                messageComboBox.Text = value;
            }
        }

        /// <summary>
        /// The getter trims, so "  hi  " reads as "hi", while the setter writes its value
        /// untouched. Sending and quick-sentence matching both use the trimmed form.
        /// </summary>
        public string ReplyMessage
        {
            get
            {
                var text = RawReplyMessage;

                return (text == null) ? null : text.Trim();
            }
            set
            {
                RawReplyMessage = value;
            }
        }

        public bool IsReplyFocused
        {
            get { return messageComboBox.IsFocused; }
        }

        /// <summary>
        /// The counter is raised to 1 before focusing, and each GotKeyboardFocus that gets through
        /// adds one. Once it passes 1, further focus events inside this call skip their handler.
        /// The finally block resets it to 0 even if focusing throws.
        /// </summary>
        public virtual void FocusToReply()
        {
            BeginFocusToReply();
            try
            {
                // If Focus returns false, keyboard focus is set directly as a second attempt.
                if (!messageComboBox.Focus())
                {
                    System.Windows.Input.Keyboard.Focus(messageComboBox);
                }
            }
            finally
            {
                EndFocusToReply();
            }
        }

        void BeginFocusToReply()
        {
            _replyMessageFocusCount++;
        }

        void EndFocusToReply()
        {
            _replyMessageFocusCount = 0;
        }

        /// <summary>
        /// True once more than one focus arrival has been counted since the last EndFocusToReply.
        /// </summary>
        bool FocusingToReply
        {
            get
            {
                return _replyMessageFocusCount > 1;
            }
        }

        void ReplyGotFocus()
        {
            _replyMessageFocusCount++;
        }
        #endregion

        #region Dialog
        public bool FocusToDialog()
        {
            return (dialogView.Focus());
        }

        /// <summary>
        /// Called after a dialog switch and when new entities arrive while the operator is
        /// following the bottom of the dialog.
        /// </summary>
        public void ScrollDialogToEnd()
        {
            string header = string.Format("{0}.ScrollDialogToEnd()", GetType());
            Stopwatch sw = null;

            dialogView.ScrollToEnd();

            var sb = new StringBuilder(header);
            if (sw != null)
            {
                sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
            }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used for AuthorizedContact. Exceptions from PropertyChanged handlers are caught here and
        /// not passed on to the raiser.
        /// </summary>
        protected virtual void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged == null) return;

            try
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception error)
            {
                error.Data["PropertyName"] = SafeConverterObjectToString.ToString(propertyName);
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region ConfigWindow
        /// <summary>
        /// Kept while ConfigChanging is true so a second OpenConfig can bring the same window back.
        /// _currentLanguage is the culture captured when the window opened.
        /// </summary>
        ConfigWindow _configWindow = null;
        string _currentLanguage = null;

        /// <summary>
        /// A second call while a config window is open only shows it and restores it if minimized.
        /// Otherwise a new owned window is created and hooked to ConfigWindow_Closed. The culture
        /// is captured, and the selected dialog's draft reply text is put in Tag so
        /// ConfigWindow_Closed can restore it.
        /// </summary>
        public void OpenConfig()
        {
            if (ConfigChanging)
            {
                _configWindow.Show();
                if (_configWindow.WindowState == WindowState.Minimized)
                {
                    _configWindow.WindowState = WindowState.Normal;
                }
            }
            else
            {
                ConfigChanging = true;
                try
                {
                    var configWindow = new ConfigWindow();
                    configWindow.Owner = this;
                    configWindow.Closed += ConfigWindow_Closed;

                    _configWindow = configWindow;
                    _currentLanguage = Properties.Settings.Copy.Culture;

                    string replyText = null;
                    if (SelectedDialog != null)
                    {
                        replyText = (SelectedDialog.ReplyParameters == null) ? null : SelectedDialog.ReplyParameters.Text;
                    }
                    configWindow.Tag = replyText;

                    configWindow.Show();
                }
                catch
                {
                    ConfigChanging = false;
                    throw;
                }
            }
        }
        #endregion

        #region Authorization
        /// <summary>
        /// The command path reaches here only after ResetAuthorization_CanExecute has seen an
        /// authorized contact, whose name goes into the question. The answer defaults to No.
        /// </summary>
        public void ResetAuthorization()
        {
            var message = string.Format(
                Properties.Resources.Message_ShutdownOperator,
                AppManager.Instance.AuthorizedContact.Name);
            var confirm = Tools.ShowMessage(
                message,
                Tools.AssemblyProduct,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No);
            if (confirm == MessageBoxResult.Yes)
            {
                AppManager.Instance.ResetAuthorization(true, true);
            }
        }
        #endregion

        #region ConfigWindow
        /// <summary>
        /// Сохранение настроек
        /// </summary>
        void ConfigWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribes first so the handler runs once per window. The finally block clears
            // _configWindow and ConfigChanging on every exit path, including the early returns.
            var window = (ConfigWindow)sender;
            window.Closed -= ConfigWindow_Closed;

            try
            {
                // Сохраняем изменения в настройки
                if (!window.IsConfigChanged)
                {
                    return;
                }

                // The panel, filter and sort tied to the current quick-sentences view are undone
                // before the settings are reloaded. The filter and sort are rebuilt afterwards.
                IsQuickSentencesPanelVisible = false;
                IsQuickSentencesFilterEnabled = false;
                ResetQuickSentencesSorting();

                // If the language changed and the operator agrees to restart, nothing more is
                // applied here; the restart takes over.
                if (LanguageHasBeenChanged())
                {
                    if (AskAndRestartApplicationWithLanguageChange())
                    {
                        return;
                    }
                }

                // Reload comes first so InitQuickSentencesFilter builds the new filter over the
                // reloaded QuickSentences collection and delay.
                ApplySettingsChanges();
                if (_quickSentencesFilter != null)
                {
                    _quickSentencesFilter.Stop();
                    _quickSentencesFilter.Dispose();
                    _quickSentencesFilter = null;
                }
                InitQuickSentencesFilter();

                // Tag holds the draft captured by OpenConfig and is null when no dialog was
                // selected or it had no saved reply. The draft is written back and re-filtered
                // against the new sentences.
                if (window.Tag != null)
                {
                    var text = window.Tag.ToString();

                    ReplyMessage = text;
                    FilterQuickSentences(text);
                    ResetQuickSentencesPosition();
                }
                SortQuickSentences();
                FocusToReply();
            }
            finally
            {
                _configWindow = null;
                ConfigChanging = false;
            }
        }
        #endregion

        #region Culture
        bool LanguageHasBeenChanged()
        {
            // Compares the culture captured in OpenConfig with the current one. A change to or
            // from null also counts as a change.
            return _currentLanguage != PeltaFen.OnlineConsultant.Properties.Settings.Copy.Culture;
        }

        /// <summary>
        /// The UI culture is switched to the newly chosen one only to load the restart question in
        /// that language. A null culture falls back to the current formatting culture. If the
        /// operator declines, the previous UI culture is put back and false is returned.
        /// </summary>
        bool AskAndRestartApplicationWithLanguageChange()
        {
            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = (PeltaFen.OnlineConsultant.Properties.Settings.Copy.Culture == null)
                ? Thread.CurrentThread.CurrentCulture
                : CultureInfo.GetCultureInfo(PeltaFen.OnlineConsultant.Properties.Settings.Copy.Culture);
            var message = PeltaFen.OnlineConsultant.Properties.Resources.Message_RestartApplicationWithLanguageChange;
            var confirm = Tools.ShowMessage(
                message,
                Tools.AssemblyProduct,
                MessageBoxButton.YesNo,
                MessageBoxImage.Asterisk,
                MessageBoxResult.None);
            if (confirm == MessageBoxResult.Yes)
            {
                AppManager.Instance.Restart();
                return true;
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = currentCulture;
                return false;
            }
        }
        #endregion

        #region Toggle operator status
        /// <summary>
        /// When the operator goes Away, closing open dialogs on away is enabled and client dialogs
        /// are open, the operator must confirm before the status changes. A No answer aborts
        /// without toggling.
        /// </summary>
        public void ToggleOperatorStatus()
        {
            var dialogs = DialogsManager.Instance.ClientsDialogs
                .Where(item => item.IsOpened && !item.IsClosed);

            if ((AppManager.Instance.AuthorizedContact.Presence == PeltaFen.OnlineConsultant.Communication.ContactPresenceType.Available)
                && (Properties.Settings.Default.CloseOpenedDialogsOnAwayState)
                && (dialogs.Count() > 0))
            {
                var message = PeltaFen.OnlineConsultant.Properties.Resources.Message_AllOpenDialogsWillBeClosed
                    + System.Environment.NewLine + PeltaFen.OnlineConsultant.Properties.Resources.Message_ChangeStatusQuestion;
                var confirm = Tools.ShowMessage(
                    message,
                    Tools.AssemblyProduct,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);
                if (confirm == MessageBoxResult.No)
                {
                    return;
                }

                // The lazy query is copied to an array first, because closing a dialog can change
                // ClientsDialogs while it is being enumerated.
                foreach (var dialog in dialogs.ToArray())
                {
                    AppManager.Instance.CloseDialog(dialog, true);
                }
            }

            AppManager.Instance.ToggleAuthorizedContactStatus();
        }
        #endregion

        #region ContactAliasProvider
        AliasProvider<string> _AliasProvider;

        /// <summary>
        /// The same provider is ignored. Otherwise the old provider is unsubscribed before the new
        /// one is subscribed, so AliasChanged is handled from one provider at a time.
        /// </summary>
        public AliasProvider<string> ContactAliasProvider
        {
            get
            {
                return _AliasProvider;
            }
            set
            {
                if (value == _AliasProvider) return;

                Unsubscribe(_AliasProvider);

                _AliasProvider = value;

                Subscribe(_AliasProvider);
            }
        }

        void Subscribe(AliasProvider<string> provider)
        {
            if (provider != null)
            {
                provider.AliasChanged += ContactAliasProvider_AliasChanged;
            }
        }

        void Unsubscribe(AliasProvider<string> provider)
        {
            if (provider != null)
            {
                provider.AliasChanged -= ContactAliasProvider_AliasChanged;
            }
        }

        /// <summary>
        /// args.Object is the contact id whose alias changed. Only the shown dialog is redrawn, and
        /// only when it belongs to that contact.
        /// </summary>
        void ContactAliasProvider_AliasChanged(object sender, AliasChangedEventArgs<string> args)
        {
            var dialog = SelectedDialog;
            if (dialog == null) return;

            var id = args.Object;
            if (dialog.Contact.Id == id)
            {
                BeginRefreshDialogView(dialog);
            }
        }

        /// <summary>
        /// Animation is turned off and the view frozen now. The rebuild is queued at Background
        /// priority so it runs after pending higher-priority work, and EndRefreshDialogView
        /// re-enables both in a finally block even if the rebuild throws.
        /// </summary>
        void BeginRefreshDialogView(DialogData dialog)
        {
            dialogView.UseAnimationForShowingMessage = false;
            dialogView.BeginUpdateView();
            Dispatcher.BeginInvoke(new Action<DialogData>(EndRefreshDialogView), DispatcherPriority.Background, dialog);
        }

        void EndRefreshDialogView(DialogData dialog)
        {
            try
            {
                dialogView.UpdateView(CollectionViewSource.GetDefaultView(dialog.Messages));
            }
            finally
            {
                dialogView.EndUpdateView();
                dialogView.UseAnimationForShowingMessage = true;
            }
        }
        #endregion

        #region Window size event handlers
        /// <summary>
        /// WindowResizeHelper raises these for any window, so other senders are ignored. Calls from
        /// other threads are re-posted to this window's dispatcher before dialogView is touched.
        /// </summary>
        void Window_SizeChanging(object sender, EventArgs args)
        {
            if (sender != this) return;

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler(Window_SizeChanging), sender, args);
                return;
            }

            dialogView.BeginUpdateView();
        }

        /// <summary>
        /// Ends the update started in Window_SizeChanging, so the view is rebuilt once with the
        /// final size.
        /// </summary>
        void Window_SizeChanged(object sender, EventArgs args)
        {
            if (sender != this) return;

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler(Window_SizeChanged), sender, args);
                return;
            }

            dialogView.EndUpdateView();
        }
        #endregion

        #region Command handlers
        /// <summary>
        /// A left click opens the operators context menu below the button. Each menu item then
        /// raises RedirectDialogToOperator_Click.
        /// </summary>
        private void redirectDialogButton_Click(object sender, RoutedEventArgs e)
        {
            redirectDialogContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            redirectDialogContextMenu.PlacementTarget = (UIElement)sender;
            redirectDialogContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Reuses the block window created during startup. The dialog and owner are set anew and
        /// the comment is cleared, since the same window serves every block.
        /// </summary>
        private void blockClient_Click(object sender, RoutedEventArgs e)
        {
            var blockClientWindow = AppManager.Instance.BlockClientWindow;

            blockClientWindow.Owner = this;
            blockClientWindow.Dialog = SelectedDialog;
            blockClientWindow.Comment = null;
            blockClientWindow.Show();

            return;
        }

        /// <summary>
        /// Does nothing without a selected dialog. Address and comment are cleared because the
        /// window is reused across dialogs.
        /// </summary>
        private void sendDialogToMailButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDialog == null) return;

            var sendDialogMailWindow = AppManager.Instance.SendDialogToMailWindow;

            sendDialogMailWindow.Owner = this;
            sendDialogMailWindow.Dialog = SelectedDialog;
            sendDialogMailWindow.Address = null;
            sendDialogMailWindow.Comment = null;

            sendDialogMailWindow.Show();

            return;
        }

        private void Exit_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Exit is blocked once shutdown has started, so it cannot be requested twice.
            e.CanExecute = !(AppManager.Instance.IsShuttingDown);
            e.Handled = true;
        }

        private void Exit_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AppManager.Instance.AskAndShutdown();

            e.Handled = true;
        }

        /// <summary>
        /// The parameter is the dialog to close. Closing needs a dialog with a contact whose groups
        /// do not forbid closing, and a connected, authorized session.
        /// </summary>
        private void CloseDialog_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var comManager = ComManager.Instance;

            DialogData targetDialog = e.Parameter as DialogData;
            e.CanExecute =
                (targetDialog != null)
                && (targetDialog.Contact != null)
                && !(DialogsManager.Instance.MustDisableCloseDialogFor(targetDialog.Contact.Groups))
                && (comManager.ConnectionState == PeltaFen.OnlineConsultant.Communication.ConnectionStateType.Connected)
                && (comManager.AuthorizationState == PeltaFen.OnlineConsultant.Communication.AuthorizationStateType.Authorized);
            e.Handled = true;
        }

        /// <summary>
        /// A dialog that is already closed is removed without asking, with false passed to
        /// CloseDialog. An open dialog needs a Yes, default No, and is then closed with true.
        /// </summary>
        private void CloseDialog_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var dialog = e.Parameter as DialogData;

            if (dialog == null) return;

            if (dialog.IsClosed)
            {
                AppManager.Instance.CloseDialog(dialog, false);
            }
            else
            {
                var message = string.Format(Properties.Resources.Message_CloseDialogWithClient, dialog.Alias);
                var confirm = Tools.ShowMessage(
                    message,
                    Tools.AssemblyProduct,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No);

                if (confirm == MessageBoxResult.Yes)
                {
                    AppManager.Instance.CloseDialog(dialog, true);
                }
            }

            e.Handled = true;
        }

        private void SendMessage_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var comManager = ComManager.Instance;

            // The trimmed reply must be non-empty, so whitespace-only text cannot be sent.
            e.CanExecute = (SelectedDialog != null)
                && (!string.IsNullOrEmpty(ReplyMessage))
                && (comManager.ConnectionState == PeltaFen.OnlineConsultant.Communication.ConnectionStateType.Connected)
                && (comManager.AuthorizationState == PeltaFen.OnlineConsultant.Communication.AuthorizationStateType.Authorized);
            e.Handled = true;
        }

        /// <summary>
        /// Sends the trimmed text, then closes the dialog's notifications, clears the box, hides
        /// the sentences list and resets the filter and current sentence.
        /// </summary>
        private void SendMessage_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var appManager = AppManager.Instance;

            var dialog = SelectedDialog;
            var message = ReplyMessage;
            appManager.SendMessage(dialog, message);

            appManager.CloseNotifications(dialog, true);

            ReplyMessage = null;
            ShowSentencesList(false);
            // Set after the text is cleared, so Active is the last state written here even if
            // clearing the text raised TextChanged and reported Composing.
            dialog.ChatState = PeltaFen.OnlineConsultant.Communication.ChatStateType.Active;
            IsQuickSentencesFilterEnabled = false;
            ResetQuickSentencesPosition();

            e.Handled = true;
        }

        private void NextDialog_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Only checks that any dialog exists. The move itself starts from SelectedDialog,
            // which may be null.
            e.CanExecute = (DialogsManager.Instance.Dialogs.Count > 0);
            e.Handled = true;
        }

        private void NextDialog_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            NextLocalDialog(SelectedDialog);
            e.Handled = true;
        }

        private void PreviousDialog_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (DialogsManager.Instance.Dialogs.Count > 0);
            e.Handled = true;
        }

        private void PreviousDialog_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            PreviousLocalDialog(SelectedDialog);
            e.Handled = true;
        }

        void NextLocalDialog(DialogData dialog)
        {
            MoveToLocalDialog(dialog, 1);
        }

        void PreviousLocalDialog(DialogData dialog)
        {
            MoveToLocalDialog(dialog, -1);
        }

        /// <summary>
        /// Selects the dialog next to the given one in the list that shows it, wrapping round at
        /// either end. With no dialog the active tab's list is used, from its first or last item.
        /// </summary>
        void MoveToLocalDialog(DialogData dialog, int step)
        {
            var list = (dialog != null)
                ? GetDialogContainer(dialog)
                : ((dialogsTabControl.SelectedItem == clientsTabItem) ? clientsDialogsListBox : operatorsDialogsListBox);
            if ((list == null) || (list.Items.Count == 0)) return;

            var count = list.Items.Count;
            var index = list.Items.IndexOf(dialog);
            index = (index < 0) ? ((step > 0) ? 0 : count - 1) : (index + step + count) % count;

            SelectDialog((DialogData)list.Items[index]);
        }

        /// <summary>
        /// First half of a dialog switch. It reads the new selection, binds the client info panel,
        /// and then either prepares the view and queues EndDialogChanged, or clears the view and
        /// reply when nothing is selected. It runs from tab changes and list selection changes.
        /// </summary>
        void BeginDialogChanged()
        {
            string header = string.Format("{0}.BeginDialogChanged()", GetType().ToString());
            Debug.WriteLine(header);

            DialogData selectedDialog = null;

            ChangeSelectedDialog();

            BindClientInfoWindow();

            selectedDialog = SelectedDialog;

            if (selectedDialog != null)
            {
                dialogView.UseAnimationForShowingMessage = false;
                dialogView.BeginUpdateView();

                string logInfo = string.Format("{0}. Выбран диалог '{1}'", header, selectedDialog.Id);
                Debug.WriteLine(logInfo);

                // Turned off until the operator scrolls to the bottom, so Dialog_EntityAdded does
                // not scroll a view that has not been loaded yet.
                selectedDialog.CanScrollOnNewItem = false;
                dialogView.ResetViewpointFixation();

                // Loading the messages waits for Background priority, so the layout changes below
                // take effect first and the frozen view is rebuilt once.
                Dispatcher.BeginInvoke(new Action<DialogData>(EndDialogChanged), DispatcherPriority.Background, selectedDialog);
            }
            else
            {
                dialogView.UpdateView(null);
                ReplyMessage = null;
            }

            // Visitors are hidden and the dialog panel shown only when a dialog is selected. The
            // client info panel opens only for a client dialog and only if the operator last asked
            // for it.
            ShowVisitors(false);
            ShowSelectedDialog(selectedDialog != null);
            ShowClientInfo((selectedDialog != null) && DialogsManager.IsClientsDialog(selectedDialog) && IsClientInfoShowing);

            IsQuickSentencesFilterEnabled = false;
            IsQuickSentencesPanelVisible = false;
        }

        /// <summary>
        /// Second half of a dialog switch. It works on the dialog captured when it was queued, not
        /// on the current SelectedDialog. It loads the messages, marks the dialog Active, saves
        /// cleared unread counts, focuses the reply box and scrolls to the end before unfreezing
        /// the view.
        /// </summary>
        void EndDialogChanged(DialogData selectedDialog)
        {
            var appManager = AppManager.Instance;

            dialogView.UpdateView(CollectionViewSource.GetDefaultView(selectedDialog.Messages));
            appManager.DialogChatStateManager.UpdateState(selectedDialog, PeltaFen.OnlineConsultant.Communication.ChatStateType.Active);

            // The unread count is cleared only when there is one, and a clone is written through a
            // new data provider so storage matches the cleared count.
            if (selectedDialog.UnreadedMessages > 0)
            {
                selectedDialog.ResetUnreadedMessages();
                DataProviderFactory.Instance.NewProvider().UpdateDialog((DialogData)selectedDialog.Clone());
            }

            // The window is highlighted for unread messages only when no notifications are
            // pending.
            if (appManager.NotificationManager.Notifications.Count() == 0)
            {
                appManager.HighlightWindowIfHasUnreadedMessages(this);
            }
            FocusToReply();
            ScrollDialogToEnd();
            dialogView.EndUpdateView();
            dialogView.UseAnimationForShowingMessage = true;
        }

        private void dialogs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            BeginDialogChanged();
        }

        /// <summary>
        /// A name edited in the client info panel becomes the alias for the contact's id. The
        /// provider's AliasChanged then redraws the dialog through
        /// ContactAliasProvider_AliasChanged.
        /// </summary>
        private void ClientInfo_NameChanged(object sender, EventArgs e)
        {
            var dialog = SelectedDialog;
            if ((dialog == null) || (dialog.Contact == null)) return;

            var contact = dialog.Contact;

            if (string.IsNullOrEmpty(contact.Id) || (dialog.Info == null)) return;
            AppManager.Instance.ContactAliasProvider.SetAlias(contact.Id, dialog.Info.Name);
        }

        private void Dialog_EntityAdding(object sender, EntityCollectionAddedEventArgs e)
        {
            string header = string.Format("{0}.Dialog_EntityAdding({1}, {2})", this, typeof(object), typeof(EntityCollectionAddedEventArgs));
            Debug.WriteLine(header);
            Stopwatch sw = null;

            // Unread counts are kept only for dialogs that are not shown; the shown dialog is
            // being read.
            if (e.Dialog != SelectedDialog)
            {
                var messageTyme = typeof(PeltaFen.OnlineConsultant.Communication.Data.MessageData);
                // Only entities whose runtime type is exactly MessageData and that are incoming
                // are counted, so outgoing messages and other entity types never add to the unread
                // count.
                var messages = e.Entities.Where(item => item.GetType() == messageTyme && item.Direction == PeltaFen.OnlineConsultant.Communication.DirectionType.Incoming);
                var last_message = e.Dialog.LastMessage;
                bool update_needed = true;
                
                var count = messages.Count();
                // With a last message, only entities created after it count, so inserted history
                // is ignored. For example, with the last message at 10:00, new entities from 09:59
                // and 10:05 add 1. Without a last message every incoming one counts, and the
                // update runs even when the count is 0.
                if (last_message != null)
                {
                    count = messages.Where(item => item.Created > last_message.Entity.Created).Count();
                    update_needed = (count > 0);
                }
                
                if (update_needed)
                {
                    e.Dialog.IncreaseUnreadedMessages(count);

                    DataProviderFactory.Instance.NewProvider().UpdateDialog((DialogData)e.Dialog.Clone());
                }
            }

            var sb = new StringBuilder(header);
            if (sw != null)
            {
#pragma warning disable 162
                sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
#pragma warning restore 162
            }
        }

        private void Dialog_EntityAdded(object sender, EntityCollectionAddedEventArgs e)
        {
            string header = string.Format("{0}.Dialog_EntityAdded({1}, {2})", this, typeof(object), typeof(EntityCollectionAddedEventArgs));
            Debug.WriteLine(header);
            Stopwatch sw = null;

            // Auto-scroll happens only for the shown dialog, while the operator is at the bottom
            // and the viewpoint is not pinned by a history load.
            if ((e.Dialog == SelectedDialog) && SelectedDialog.CanScrollOnNewItem && !dialogView.ViewpointFixed)
            {
                ScrollDialogToEnd();
            }

            var sb = new StringBuilder(header);
            if (sw != null)
            {
#pragma warning disable 162
                sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
#pragma warning restore 162
            }
        }

        /// <summary>
        /// A removed contact closes a redirect window open for its dialog; a reset of the contacts
        /// list closes any open redirect window.
        /// </summary>
        private void Contacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        var contact = (ContactData)oldItem;
                        CloseRedirectDialogWindow(contact);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    CloseRedirectDialogWindow();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A removed dialog closes its redirect window, and if it was the shown dialog, the client
        /// info panel is collapsed and the operator's request to show it is forgotten. A reset does
        /// both regardless of selection.
        /// </summary>
        private void Dialogs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        var dialog = (DialogData)oldItem;

                        CloseRedirectDialogWindow(dialog);

                        if (dialog == SelectedDialog)
                        {
                            IsClientInfoShowing = false;
                            ShowClientInfo(false);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    CloseRedirectDialogWindow();
                    IsClientInfoShowing = false;
                    ShowClientInfo(false);
                    break;
                default:
                    break;
            }
        }

        private void RedirectDialogToOperator_Click(object sender, RoutedEventArgs e)
        {
            // The Click comes up from the context menu's items. OriginalSource is the clicked
            // MenuItem, whose DataContext is the target operator; items without a ContactData are
            // ignored.
            var contact = ((MenuItem)e.OriginalSource).DataContext as ContactData;
            if (contact == null) return;


            RedirectDialogTo(contact);
        }

        private void sentencesButton_MenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null)
            {
                // The clicked item's header becomes the reply text as set from code, so it does
                // not re-filter the quick sentences.
                ReplyMessage = menuItem.Header.ToString();
            }
        }

        private void ResetAuthorization_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var manager = AppManager.Instance;

            // Needs a signed-in operator and no shutdown in progress. ResetAuthorization relies on
            // the signed-in contact.
            e.CanExecute = (manager.AuthorizedContact != null) && !(manager.IsShuttingDown);
            e.Handled = true;
        }

        private void ResetAuthorization_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ResetAuthorization();
            e.Handled = true;
        }

        private void SentencesListCloseButton_Click(object sender, RoutedEventArgs e)
        {
            IsQuickSentencesPanelVisible = false;
        }

        private void sentencesListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IsQuickSentencesPanelVisible = false;
        }

        /// <summary>
        /// Switching tabs re-reads the selection from the newly active list. The sites list
        /// auto-updates only while the clients tab is active, and is cleared and reloaded on
        /// entering it when an update is allowed.
        /// </summary>
        private void dialogsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BeginDialogChanged();

            var isClientsTab = (dialogsTabControl.SelectedItem == clientsTabItem);
            
            var sitesViewModel = AppManager.Instance.SitesViewModel;
            sitesViewModel.AutoUpdate = isClientsTab;
            if (isClientsTab)
            {
                if (sitesViewModel.CanUpdate())
                {
                    sitesViewModel.Clear();
                    sitesViewModel.Update();
                }
            }
        }

        private void dialogs_SelectedItemChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BeginDialogChanged();
            // Marking the event handled stops the list's bubbling SelectionChanged from reaching
            // dialogsTabControl_SelectionChanged, which would otherwise run BeginDialogChanged a
            // second time.
            e.Handled = true;
        }

        #region ClientInfoPanelCommands
        /// <summary>
        /// Only records the choice. The width animation itself is started by the EventTrigger on
        /// the same button in XAML.
        /// </summary>
        private void HideClientInfoPanelButton_Click(object sender, RoutedEventArgs e)
        {
            IsClientInfoShowing = false;
        }

        private void ShowClientInfoPanelButton_Click(object sender, RoutedEventArgs e)
        {
            IsClientInfoShowing = true;
        }
        #endregion

        #region AppCommands
        private void HideWindow_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// With collapse-to-tray enabled, the window is hidden and a balloon tip with a 16x16 icon
        /// from the application resources tells the operator it keeps running. Otherwise this acts
        /// as exit and asks before shutting down.
        /// </summary>
        private void HideWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (PeltaFen.OnlineConsultant.Properties.Settings.Default.CollapseToTrayOnCloseMainWindow)
            {
                this.Hide();
                StreamResourceInfo iconStream = System.Windows.Application.GetResourceStream(new Uri("evrolor.ico", UriKind.Relative));

                System.Drawing.Icon icon;
                using (iconStream.Stream)
                {
                    icon = new System.Drawing.Icon(iconStream.Stream, new System.Drawing.Size(16, 16));
                }
                NotifyIcon.ShowNotification(Tools.AssemblyProduct, Properties.Resources.Message_RunApplicationInBackground, H.NotifyIcon.Core.NotificationIcon.None, icon.Handle);
            }
            else
            {
                AppManager.Instance.AskAndShutdown();
            }
        }

        private void ShowWindow_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Showing applies to a hidden window while authorized, or to a minimized window in any
            // case.
            e.CanExecute = ((ComManager.Instance.Authorized) && (Visibility == Visibility.Hidden)) || (this.WindowState == WindowState.Minimized);
            e.Handled = true;
        }

        private void ShowWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // A hidden window is shown again; anything else, meaning a minimized window, is
            // restored to Normal.
            if (ComManager.Instance.Authorized && (Visibility == Visibility.Hidden))
            {
                Show();
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            e.Handled = true;
        }

        private void ShowEventsLog_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // AppManager creates the events-log window on demand, so the log can always be shown.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ShowEventsLog_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AppManager.Instance.EventsLog.Show();
            e.Handled = true;
        }
        #endregion
        #endregion

        #region ReplyMessage navigation with keyboard
        /// <summary>
        /// Enter alone sends through the Send command, so the same CanExecute rules apply as for
        /// the send button. Ctrl+Enter puts a line break in at the caret and moves the caret past
        /// it. Every Enter is marked handled so the combo box never processes it.
        /// </summary>
        private void messageComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    if (Commands.Send.CanExecute(null, (IInputElement)sender))
                    {
                        Commands.Send.Execute(null, (IInputElement)sender);
                    }
                }
                else if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    var textBox = e.KeyboardDevice.Target as System.Windows.Controls.TextBox;
                    if (textBox != null)
                    {
                        var index = textBox.CaretIndex;
                        messageComboBox.Text = messageComboBox.Text.Insert(index, System.Environment.NewLine);
                        textBox.CaretIndex = index + System.Environment.NewLine.Length;
                    }
                }
                e.Handled = true;
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                IsQuickSentencesPanelVisible = false;
            }
            else
            {
                // Escape and Enter do not arm the filter; any other key makes the next TextChanged
                // re-filter the quick sentences.
                _applyQuickSentencesFilter = true;
            }
        }
        #endregion

        /// <summary>
        /// Each text change saves the editor state into the selected dialog's ReplyParameters and
        /// reports Composing. messageComboBox_GotKeyboardFocus restores this state, so every dialog
        /// keeps its own draft.
        /// </summary>
        private void messageComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var dialog = SelectedDialog;

            if (dialog != null)
            {
                dialog.ReplyParameters = EditorTextParameters.GetFrom(e.OriginalSource as TextBox);
                AppManager.Instance.DialogChatStateManager.UpdateState(dialog, PeltaFen.OnlineConsultant.Communication.ChatStateType.Composing);
            }

            if (_applyQuickSentencesFilter)
            {
                _applyQuickSentencesFilter = false;

                // When the typed text currently matches a combo box item, the raw text and caret
                // are saved before filtering and written back afterwards, so the operator's typing
                // survives the filter and position reset.
                if (messageComboBox.SelectedIndex >= 0)
                {
                    var filterValue = RawReplyMessage;

                    int oldCaretIndex = -1;
                    var textBox = e.OriginalSource as TextBox;
                    if (textBox != null)
                    {
                        oldCaretIndex = textBox.CaretIndex;
                    }
                    FilterQuickSentences(filterValue);
                    ResetQuickSentencesPosition();

                    RawReplyMessage = filterValue;
                    if (textBox != null)
                    {
                        textBox.CaretIndex = oldCaretIndex;
                    }
                }
                else
                {
                    FilterQuickSentences(ReplyMessage);
                }
            }
            else
            {
                // For text set from code, such as a chosen sentence, the list is only scrolled to
                // that sentence when it matches one exactly.
                if (Properties.Settings.Default.QuickSentences.Contains(ReplyMessage))
                {
                    sentencesListBox.ScrollIntoView(ReplyMessage);
                }
            }
        }

        /// <summary>
        /// Requests history older than the dialog's first entry in Messages, ending one second
        /// before its creation time, or one second before the dialog began when Messages is empty,
        /// so the earliest entry already shown is not requested again.
        /// </summary>
        private void MessageHistoryLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var dialog = this.SelectedDialog;
            var first_message = (PeltaFen.OnlineConsultant.Communication.Data.EntityData)dialog.Messages.FirstOrDefault();

            DateTime end;
            if (first_message == null)
            {
                end = (dialog.Begin ?? DateTime.Now).AddSeconds(-1);
            }
            else
            {
                end = first_message.Created.AddSeconds(-1);
            }

            dialog.RequestHistoryByAllDialogs(AppManager.Instance.AuthorizedContact, null, end);
        }


        /// <summary>
        /// Maps true to a width of 115 and false to 230.
        /// </summary>
        private object ClientsTabPageWidthConverterKey_Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value ? 115.0 : 230.0);
        }

        private void messageComboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Skipped while FocusToReply has already counted more than one focus arrival;
            // otherwise this arrival is counted.
            if (FocusingToReply) return;
            ReplyGotFocus();

            string info = string.Format("{0}: messageComboBox_GotKeyboardFocus. DialogId={1}", this, (SelectedDialog != null) ? SelectedDialog.Id : null);
            Debug.WriteLine(info);

            if (SelectedDialog == null) return;

            // Focusing the reply box counts as reading the shown dialog, so its notifications are
            // closed.
            AppManager.Instance.CloseNotifications(SelectedDialog, true);

            // The newly focused inner text box gets the shown dialog's saved draft, or is cleared
            // when the dialog has none, so a draft never leaks from one dialog to another.
            var textBox = e.NewFocus as TextBox;
            var parameters = SelectedDialog.ReplyParameters;
            if (textBox != null)
            {
                if (parameters != null)
                {
                    parameters.ApplyTo(textBox);
                }
                else
                {
                    textBox.Clear();
                }
            }
        }

        private void mainWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            CheckDialogChatState(SelectedDialog);
        }

        private void mainWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            CheckDialogChatState(SelectedDialog);
        }

        /// <summary>
        /// Any mouse or key release in the window reaches here. A dialog still in state Undefined
        /// becomes Active; otherwise the chat-state manager is given the current time.
        /// </summary>
        private void CheckDialogChatState(DialogData dialog)
        {
            if (dialog == null) return;

            if (dialog.ChatState == PeltaFen.OnlineConsultant.Communication.ChatStateType.Undefined)
            {
                AppManager.Instance.DialogChatStateManager.UpdateState(dialog, PeltaFen.OnlineConsultant.Communication.ChatStateType.Active);
            }
            else
            {
                AppManager.Instance.DialogChatStateManager.UpdateStateAsync(dialog, DateTime.Now);
            }
        }

        #region Message text context menu
        /// <summary>
        /// The editable part of the reply box checks spelling with the custom dictionaries, as the
        /// TextBoxCheckSpelling boxes do, and opens the box's menu, so the handler below fills it.
        /// </summary>
        private void messageComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)messageComboBox.Template.FindName("PART_EditableTextBox", messageComboBox);
            textBox.ContextMenu = messageComboBox.ContextMenu;
            textBox.SetBinding(TextBoxCheckSpelling.SpellingDictionariesProperty, new Binding("Dictionaries") { Source = DictionaryProvider.Instance });
        }

        /// <summary>
        /// Building the spelling context menu is delegated to AppManager, and a failure is traced
        /// instead of breaking the menu.
        /// </summary>
        private void messageComboBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                AppManager.Instance.TextEditorContextMenuOpeningHandler(sender, e);
            }
            catch (Exception error)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }
        #endregion

        #region Dialog ScrollViewer handlers
        /// <summary>
        /// Only pixel-scrolling changes with an unchanged extent are considered, so growth from new
        /// messages never changes the flag. The operator follows new items only when the offset
        /// sits exactly at the bottom. For example, with extent 1000 and viewport 300, offset 700
        /// gives true and 650 gives false.
        /// </summary>
        private void dialogListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (SelectedDialog == null) return;

            var scrollViewer = (ScrollViewer)e.OriginalSource;
            if (scrollViewer != null && scrollViewer.CanContentScroll
                || e.ExtentHeightChange != 0)
                return;

            SelectedDialog.CanScrollOnNewItem = e.VerticalOffset == e.ExtentHeight - e.ViewportHeight;
        }
        #endregion

        #region Dialog SendFile commands

        private void SendFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var manager = ComManager.Instance;
            // Uploading also needs the selected dialog to be open, unlike sending a text message.
            e.CanExecute = (SelectedDialog != null)
                && SelectedDialog.IsOpened
                && (manager.ConnectionState == PeltaFen.OnlineConsultant.Communication.ConnectionStateType.Connected)
                && (manager.AuthorizationState == PeltaFen.OnlineConsultant.Communication.AuthorizationStateType.Authorized);
            e.Handled = true;
        }

        /// <summary>
        /// Any existing file can be picked. It is checked against the size limit before sending,
        /// and a sending error is traced with the file and dialog and reported as a server access
        /// error.
        /// </summary>
        private void SendFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Title = PeltaFen.OnlineConsultant.Properties.Resources.WindowTitle_UploadFile;
            dialog.Filter = string.Format(
                "{0} (*.*)|*.*", PeltaFen.OnlineConsultant.Properties.Resources.MenuItem_AllFiles);
            dialog.CheckPathExists = true;
            dialog.CheckFileExists = true;
            if (dialog.ShowDialog().Value)
            {
                if (CheckFileSize(dialog.FileName))
                {
                    try
                    {
                        AppManager.Instance.SendFile(dialog.FileName, SelectedDialog);
                    }
                    catch (Exception error)
                    {
                        error.Data["FileName"] = SafeConverterObjectToString.ToString(dialog.FileName);
                        error.Data["SelectedDialog"] = SafeConverterObjectToString.ToString(SelectedDialog);
                        EventTracer.TraceData(TraceEventType.Error, 0, error);
                        Tools.ShowMessage(
                            PeltaFen.OnlineConsultant.Properties.Resources.Message_ErrorAccessingTheServer,
                            Tools.AssemblyProduct,
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand,
                            MessageBoxResult.None);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Compares the file length in bytes with UploadFileMaxSize. The message shows the limit
        /// divided by 1024 twice as megabytes, so 10,485,760 shows as 10.
        /// </summary>
        private bool CheckFileSize(string path)
        {
            if (new FileInfo(path).Length > Properties.Settings.Default.UploadFileMaxSize)
            {
                string message = string.Format(
                    Properties.Resources.Message_CannotTransferTheFile,
                    Path.GetFileName(path),
                    Properties.Settings.Default.UploadFileMaxSize / 1024 / 1024);
                Tools.ShowMessage(
                    message,
                    Tools.AssemblyProduct,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Like a resize, a state change freezes dialogView and turns off message animation.
        /// OnStateChanged undoes both once the new state is in place.
        /// </summary>
        protected override void OnStateChanging(WindowState newState)
        {
            base.OnStateChanging(newState);

            dialogView.UseAnimationForShowingMessage = false;
            dialogView.BeginUpdateView();
        }

        /// <summary>
        /// Records the state for ShowIfInvisible and enables the shadow only in Normal.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            if (WindowState != WindowState.Minimized)
            {
                _lastWindowState = WindowState;
            }
            ShadowEnabled = (WindowState == WindowState.Normal);

            dialogView.EndUpdateView();
            dialogView.UseAnimationForShowingMessage = true;
        }

        #region Dialog view select commands
        private void Copy_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var dialog = SelectedDialog;

            // Copy needs a selected dialog and a non-empty selection in the message document.
            var canExecute = (dialog != null);

            if (canExecute)
            {
                canExecute = !dialogView.Selection.IsEmpty;
            }

            e.CanExecute = canExecute;
        }

        private void Copy_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Tools.CopyToClipboard(dialogView.Selection.Text);
            e.Handled = true;
        }

        private void SelectAll_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            var dialog = SelectedDialog;
            // Select-all needs a selected dialog with at least one message.
            e.CanExecute = (dialog != null) && (dialog.Messages.Count > 0);
        }

        private void SelectAll_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Selects the whole message document from its start to its end.
            dialogView.Selection.Select(dialogView.Document.ContentStart, dialogView.Document.ContentEnd);
        }

        private void UnselectAll_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !dialogView.Selection.IsEmpty;
        }

        private void UnselectAll_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Collapses the selection to the end of the document, which empties it.
            dialogView.Selection.Select(dialogView.Document.ContentEnd, dialogView.Document.ContentEnd);
        }
        #endregion

        private void dialogViewScroller_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // HasFlag also matches Ctrl+Shift+C and other combinations that include Ctrl.
            if (e.Key == Key.C && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
            {
                Commands.Copy.Execute(null, (IInputElement)sender);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Content hosted in a Frame does not inherit the Frame's DataContext, so the new value is
        /// copied onto the hosted element by hand.
        /// </summary>
        private void Frame_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var frame = (Frame)sender;
            var element = (FrameworkElement)frame.Content;

            if (element != null)
            {
                element.DataContext = e.NewValue;
            }
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only single clicks switch to visitors; double clicks are ignored.
            if (e.ClickCount > 1) return;

            // Clearing the selection runs BeginDialogChanged, which hides the visitors.
            // ShowVisitors runs after it, so the visitors grid ends up shown.
            clientsDialogsListBox.SelectedItem = null;
            ShowVisitors();
        }

        /// <summary>
        /// Covers content that was already present when the Frame loaded, before any DataContext
        /// change event.
        /// </summary>
        private void Frame_ContentLoaded(object sender, RoutedEventArgs e)
        {
            var frame = (Frame)sender;
            var element = (FrameworkElement)frame.Content;
            if (element != null)
            {
                element.DataContext = frame.DataContext;
            }
        }

        /// <summary>
        /// Any navigation with a Uri, such as a clicked link, is cancelled in the frame and opened
        /// externally instead. Failures are traced with the Uri, and navigation without a Uri goes
        /// ahead.
        /// </summary>
        private void VisitorsFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri != null)
            {
                e.Cancel = true;
                try
                {
                    Tools.OpenLink(e.Uri.ToString());
                }
                catch (Exception error)
                {
                    if (e != null)
                    {
                        error.Data["Uri"] = SafeConverterObjectToString.ToString(e.Uri);
                    }
                    EventTracer.TraceData(TraceEventType.Error, 0, error);
                }
            }
        }
    }
}
