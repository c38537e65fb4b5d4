#pragma warning disable 1591

namespace PeltaFen.OnlineConsultant
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Timers;
    using System.Net.Cache;
    using System.Data.SqlClient;
    using System.Data.SqlServerCe;
    using SqlCeConnection = System.Data.SQLite.SQLiteConnection;
    using System.Data.Entity;

    using PelsaVo.Shared;
    using Evrolor.OnlineConsultant.Common;

    using PeltaFen.Updater;
    using PeltaFen.Media;
    using PeltaFen.Media.Notifications;

	using PeltaFen.OnlineConsultant.Filters;
	using PeltaFen.OnlineConsultant.Data;
	using PeltaFen.OnlineConsultant.Data.Provider;
	using PeltaFen.OnlineConsultant.Media;
	using PeltaFen.OnlineConsultant.Events;
	using PeltaFen.OnlineConsultant.Properties;
	using PeltaFen.OnlineConsultant.UI;
	using PeltaFen.OnlineConsultant.UI.Windows;
    using PeltaFen.OnlineConsultant.Db;
    using PeltaFen.OnlineConsultant.Db.Model;
    using PeltaFen.OnlineConsultant.Db.Model.Converters;
    using PeltaFen.OnlineConsultant.Communication;
    using PeltaFen.OnlineConsultant.Communication.Data;
    using PeltaFen.OnlineConsultant.Communication.Events;
    using PeltaFen.OnlineConsultant.UI.ViewModels;
    using PeltaFen.OnlineConsultant.Spelling;

    using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;
    using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;
    using WindowNotificator = PeltaFen.Media.Notifications.WindowNotificator;
    using Timer = System.Timers.Timer;

	/// <summary>
	/// Singleton hub for the application. It raises PropertyChanging and PropertyChanged for its
	/// window and contact properties, and it owns timers, players and the update controller that
	/// Dispose releases.
	/// </summary>
	internal sealed class AppManager : DisposableObject, INotifyPropertyChanging, INotifyPropertyChanged
	{
        /// <summary>
        /// Native call that fills tagLASTINPUTINFO with the tick count of the most recent keyboard
        /// or mouse input in the session. CheckIdleTimer_Elapsed compares that count with
        /// Environment.TickCount to measure how long the operator has been idle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetLastInputInfo(ref tagLASTINPUTINFO plii);

        /// <summary>
        /// Mirrors the native structure field for field, in the same order. cbSize must be set to
        /// the structure size before the call, and dwTime receives the tick count of the last
        /// input.
        /// </summary>
        public struct tagLASTINPUTINFO
        {
            public uint cbSize;
            public int dwTime;
        }
        #region Fields

        /// <summary>
        /// Captured once in the constructor. A null context here would make every Post and Send
        /// call in this class throw, so the instance must first be touched from a thread that has a
        /// WPF context.
        /// </summary>
        private SynchronizationContext _syncContext;
        /// <summary>
        /// Windows hidden by ShowAllWindows(false). ShowAllWindows(true) shows them again and then
        /// empties the list, so only windows that were visible at hide time come back.
        /// </summary>
        private LinkedList<Window> _hided_windows = new LinkedList<Window>();

		/// <summary>
		/// Receives every entity that ComManager reports as received or sent, but only while the
		/// application is not shutting down.
		/// </summary>
		private ComDataProcessor _communicationDataProcessor;

		/// <summary>
		/// Null while no operator is logged in. PureLogin sets it and ComManager_Logout clears it.
		/// Background tasks are handed Clone() results of it, never the live object.
		/// </summary>
		private ContactData _AuthorizedContact = null;
        private ContactData _SystemContact = new ContactData("system@consultant.example");

        /// <summary>
        /// Static, so InitWindowNotificator runs only on the first visibility change of the main
        /// window in the process, whichever direction that change goes.
        /// </summary>
        static private bool _mainWindowFirstShow = true;
        private NotificationsViewerWindow _NotificationsViewer = null;
        private BlockClientWindow _BlockClientWindow = null;
        private RedirectDialogWindow _RedirectDialogWindow = null;
        private SendDialogToMailWindow _SendDialogToMailWindow = null;
        private TaskManager _DbTaskManager;
        private EventsLogWindow _EventsLog = null;
        private Stopwatch _shutingDownStopWatch = new Stopwatch();
        private ChatStateManager _DialogChatStateManager;
        private ServerContactAliasProvider _ContactAliasProvider;

        /// <summary>
        /// One-shot timer with a one-second interval. Every check re-arms it from the UI thread, so
        /// the checks form a chain and never overlap.
        /// </summary>
        private Timer _checkIdleTimer;
        /// <summary>
        /// Set from settings in LoadSettings and by ToggleAuthorizedContactStatus. When false,
        /// pending idle callbacks leave the presence untouched.
        /// </summary>
        private bool _ChangeOperatorStatusOnIdle = false;
        private TimeSpan _ChangeOperatorStatusOnIdleTimeout = TimeSpan.Zero;
        /// <summary>
        /// Guards the idle flag, the idle timeout and presence changes, which the timer thread and
        /// the UI thread both touch. Monitor locks are re-entrant, so ToggleAuthorizedContactStatus
        /// can call the setters that take this same lock.
        /// </summary>
        private object _checkIdleLock = new object();
        /// <summary>
        /// Names of properties whose PropertyChanged was held back while the main window was
        /// hidden. _MainWindow_IsVisibleChanged replays them in order and then empties the list, so
        /// duplicates are replayed as many times as they were added.
        /// </summary>
        private List<string> _changedPropertyNames = new List<string>();

        /// <summary>
        /// A zero interval turns off site-list polling completely, both the timer and the initial
        /// request in CommonLoginActions.
        /// </summary>
        private TimeSpan _RequestSiteListInterval = TimeSpan.Zero;
        /// <summary>
        /// Exists only while polling is enabled and the interval is non-zero. StartRequestSiteList
        /// replaces or disposes it whenever either setting changes.
        /// </summary>
        private Timer _requestSiteListTimer = null;
        private bool _RequestSiteListIsEnabled = false;

        /// <summary>
        /// The three view models are created lazily by their properties and configured from
        /// settings when first read.
        /// </summary>
        private SitesViewModel _SitesViewModel = null;
        private VisitorsViewModel _VisitorsViewModel = null;
        private VisitorsFilterViewModel _VisitorsFilterViewModel = null;

        #endregion Fields

        #region Methods

	    /// <summary>
	    /// Connects all six ComManager events to this instance. The constructor calls it once,
	    /// right after ComDataProcessor has been created, so received data always has a processor.
	    /// </summary>
	    private void SubscribeFor(ComManager comManager)
	    {
            comManager.AuthorizationChanged += ComManager_AuthorizationChanged;
            comManager.ConnectionChanged += ComManager_ConnectionChanged;

            comManager.Login += ComManager_Login;
            comManager.Logout += ComManager_Logout;

            comManager.Received += ComManager_Received;
            comManager.Sent += ComManager_Sent;
        }

        /// <summary>
        /// Raised by ComManager. The sender is cast back to ComManager so the handler reads the
        /// connection state from the object that raised the event.
        /// </summary>
        private void ComManager_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            CheckDisposed();
            ConnectionChanged((ComManager)sender);
        }

        private void ComManager_AuthorizationChanged(object sender, AuthorizationChangedEventArgs e)
        {
            CheckDisposed();
            AuthorizationChanged((ComManager)sender);
        }

        /// <summary>
        /// On Disconnected it hides every window and, unless the application is shutting down,
        /// marks all contacts Unknown and brings back the authorization window. On Connected, the
        /// windows are restored only if the session is also Authorized. Intermediate states leave
        /// the UI as it is.
        /// </summary>
        private void ConnectionChanged(ComManager comManager)
        {
	        var state = comManager.ConnectionState;
            var auth_state = comManager.AuthorizationState;
            if (ConnectionStateType.Disconnected == state)
            {
                ShowAllWindows(false);

                if (!IsShuttingDown)
                {
                    // Presence is reset locally because no presence updates arrive while
                    // disconnected, and the roster would otherwise keep showing the last known
                    // states.
                    var contacts = ContactsManager.Instance.Contacts;
                    foreach (ContactData contact in contacts)
                    {
                        contact.Presence = ContactPresenceType.Unknown;
                    }

                    Window window = null;
                    // ShowInfoMessage opens a window only for the test-period and payment
                    // rejections. In those cases the authorization window is hidden until the info
                    // box closes. Then the outgoing queue is cleared and the authorization window
                    // is shown again.
                    if (ShowInfoMessage(ComManager.Instance.ConnectionRejection, out window))
                    {
                        if (AuthorizationWindow.IsVisible)
                        {
                            ShowAuthorizationWindow(false);
                        }

                        window.Closed += (wnd, args) =>
                        {
                            ComManager.Instance.ClearQueue();
                            ShowAuthorizationWindow(true);
                        };
                    }
                    else
                    {
                        ShowAuthorizationWindow(true);
                    }
                }
            }
            else
            if ((ConnectionStateType.Connected == state) && (AuthorizationStateType.Authorized == auth_state))
            {
                ShowAuthorizationWindow(false);
                ShowAllWindows(true);
            }
        }

        /// <summary>
        /// Mirrors ConnectionChanged for authorization: losing authorization hides the windows,
        /// resets presence and shows the authorization window, without a rejection message.
        /// Becoming Authorized restores the windows.
        /// </summary>
        private void AuthorizationChanged(ComManager comManager)
        {
            var auth_state = comManager.AuthorizationState;
            if (auth_state == AuthorizationStateType.Unauthorized)
            {
                ShowAllWindows(false);

                if (!IsShuttingDown)
                {
                    var contacts = ContactsManager.Instance.Contacts;
                    foreach (ContactData contact in contacts)
                    {
                        contact.Presence = ContactPresenceType.Unknown;
                    }

                    ShowAuthorizationWindow(true);
                }
            }
            else
            if (auth_state == AuthorizationStateType.Authorized)
            {
                ShowAuthorizationWindow(false);
                ShowAllWindows(true);
            }
        }

        /// <summary>
        /// Cleans up after a logout. Pending DB tasks are cancelled, dialogs, contacts and
        /// notifications are cleared, and AuthorizedContact is nulled, but only if someone was
        /// logged in. The site-list polling, updater, visitors, sites and alias provider are reset
        /// in every case, including a logout that follows a failed login.
        /// </summary>
        void ComManager_Logout(object sender, LoginEventArgs e)
        {
            CheckDisposed();

            var authorized_contact = AuthorizedContact;
            var db = DataProviderFactory.Instance.NewProvider();
            
            if (authorized_contact != null)
            {
                DbTaskManager.CancelTasks();
                DialogsManager.Instance.Clear(!IsShuttingDown);
                ContactsManager.Instance.Clear(!IsShuttingDown);

                if (!IsShuttingDown)
                {
                    // The operator's row is kept during shutdown; ShuttingDown deletes the whole
                    // database afterwards through DeleteDatabase.
                    db.DeleteContact(authorized_contact.Id);
                }

                CloseNotifications();
                AuthorizedContact = null;
            }

            // Setting false goes through the property setter, which stops and disposes the polling
            // timer in StartRequestSiteList.
            RequestSiteListIsEnabled = false;
            this.AppUpdateController.Deactivate();
            VisitorsViewModel.Clear();
            db.ClearVisitors();
            SitesViewModel.Clear();
            db.ClearSites();

            _ContactAliasProvider.AuthorizedContact = null;
            _ContactAliasProvider.Clear();
        }

        /// <summary>
        /// AuthorizedContact tells the two cases apart. After a logout it is null, so the login is
        /// a fresh one. If the connection was lost without a logout, it is still set and Relogin
        /// keeps the loaded dialogs and contacts. The alias provider gets the contact at the end,
        /// after either path has set it.
        /// </summary>
        void ComManager_Login(object sender, LoginEventArgs e)
        {
            CheckDisposed();

            if (Settings.Default.ErrorReportAutoSend)
            {
                EventTracer.TrySendReport(true, e.UserId);
            }

            if (AuthorizedContact == null)
            {
                PureLogin(e.UserId);
            }
            else
            {
                Relogin();
            }

            if(Settings.Default.CheckApplicationUpdate)
            {
                AppUpdateController.Activate();
            }

            // The alias provider receives a clone and not the instance that presence changes are
            // later written to.
            _ContactAliasProvider.AuthorizedContact = (ContactData) AuthorizedContact.Clone();
        }

        /// <summary>
        /// Creates the operator contact as Available with the localized operator name. If the local
        /// database already has a row for this id, the stored contacts and dialogs are loaded.
        /// Otherwise the database is wiped and the new contact inserted, so data left by another
        /// user id does not survive. Any failure gets the user id attached to Exception.Data and is
        /// rethrown to ComManager.
        /// </summary>
        private void PureLogin(string userId)
        {
            try
            {
                AuthorizedContact = new ContactData(userId)
                {
                    Name = Properties.Resources.UI_Operator,
                    Presence = ContactPresenceType.Available,
                };
                // The database provider works on a clone, so writes to it do not reach the live
                // AuthorizedContact.
                var contact = (ContactData)AuthorizedContact.Clone();
                var db = DataProviderFactory.Instance.NewProvider();
                if (db.ExistContact(contact.Id))
                {
                    InitDataManagers();
                }
                else
                {
                    db.ClearDb();
                    db.InsertContact(contact);
                }

                CommonLoginActions();
            }
            catch(Exception ex)
            {
                ex.Data["UserId"] = userId;
                throw;
            }                                          
        }

        /// <summary>
        /// Used when the connection comes back while AuthorizedContact is still set. The
        /// unaccepted-invitation check is posted and runs after this handler returns. The start-up
        /// requests are queued, every message still marked unsent is resent, and the history of
        /// each opened dialog is reloaded.
        /// </summary>
        private void Relogin()
        {
            _syncContext.Post(state =>
                                  {
                                      try
                                      {
                                          using (var db = new DatabaseContext())
                                          {
                                              CheckUnacceptedDialods(db);
                                          }
                                      }
                                      catch (Exception ex)
                                      {
                                          EventTracer.TraceData(TraceEventType.Error, 0, ex);
                                      }
                                  }, null);

            CommonLoginActions();

            var dialogs = DialogsManager.Instance.Dialogs;
            SendWaitingMessages(dialogs);

            foreach (DialogData dialog in from e in dialogs where e.IsOpened select e)
            {
                dialog.RefreshHistory(AuthorizedContact);
            }
        }

        /// <summary>
        /// Posting defers the loading until the current event handler is done. Contacts are loaded
        /// before dialogs and before the invitation check, because CheckUnacceptedDialods looks up
        /// each dialog's contact by id and rethrows when it is absent. Errors are traced and not
        /// shown to the user.
        /// </summary>
        private void InitDataManagers()
        {
            _syncContext.Post(state => 
                                  {
                                      try
                                      {
                                          using (var db = new DatabaseContext())
                                          {
                                              InitContactsManager(db);
                                              InitDialogsManager(db);
                                              CheckUnacceptedDialods(db);
                                          }
                                      }
                                      catch(Exception ex)
                                      {
                                          EventTracer.TraceData(TraceEventType.Error, 0, ex);
                                      }  
                                  }, 
                              null);
        }

        /// <summary>
        /// Enables site-list polling, then queues, in order: personal data, roster, open dialogs,
        /// an optional site list, and the current presence. The presence is read before the task
        /// starts and the task gets a clone as its state, so a status change made meanwhile does
        /// not alter what this task sends.
        /// </summary>
        private void CommonLoginActions()
        {
            RequestSiteListIsEnabled = true;
            ContactPresenceType presence = AuthorizedContact.Presence;

            Task.Factory.StartNew(s =>
                                      {
                                          var contact = (ContactData)s;
                                          ComManager.Instance.AddToQueue(CommandBuilder.PersonalDataRequest(contact));
                                          ComManager.Instance.AddToQueue(CommandBuilder.RosterRequest(contact));
                                          ComManager.Instance.AddToQueue(CommandBuilder.OpenDialogsRequest(contact));

                                          // The initial site-list request is skipped when the
                                          // interval is zero. In that case StartRequestSiteList
                                          // creates no timer either, so no site list is requested
                                          // at all.
                                          if (RequestSiteListIsEnabled && (RequestSiteListInterval != TimeSpan.Zero))
                                          {
                                              ComManager.Instance.AddToQueue(CommandBuilder.SiteListRequest(contact));
                                          }

                                          ComManager.Instance.AddToQueue(CommandBuilder.UpdatePresenceCommand(presence, contact));
                                      }, AuthorizedContact.Clone());
        }

        private void InitContactsManager(DatabaseContext db)
        {
            ContactsManager.Instance.LoadFrom(db, AuthorizedContact);
        }

        private void InitDialogsManager(DatabaseContext db)
        {
            DialogsManager.Instance.LoadFrom(db, AuthorizedContact);
        }

        /// <summary>
        /// Dialogs whose Begin is null are invitations the operator has not accepted. Each one is
        /// matched to its contact in ContactsManager. Only client contacts get an invitation
        /// window, while count includes every unaccepted row. A contact absent from the manager
        /// aborts the whole loop with the enriched KeyNotFoundException.
        /// </summary>
        private void CheckUnacceptedDialods(DatabaseContext db)
        {
            Stopwatch stopwatch = null;
            var unaccepted_dialogs = from e in db.Dialogs where (e.Begin == null) select e;
            int count = 0;
            foreach (var dbItem in unaccepted_dialogs)
            {
                ContactData contact = null;
                try
                {
                    contact = ContactsManager.Instance[dbItem.Contact.Id];
                }
                catch (KeyNotFoundException exception)
                {
                    // Produces a list such as "a, b, " with a trailing separator. It is attached
                    // only to the exception data for diagnostics.
                    StringBuilder contactIds = new StringBuilder();
                    foreach (ContactData item in ContactsManager.Instance.Contacts)
                    {
                        contactIds.Append(item.Id);
                        contactIds.Append(", ");
                    }
                    exception.Data["Искомый контакт"] = SafeConverterObjectToString.ToString(dbItem.Contact);
                    exception.Data["Менеджер контактов содержит"] = SafeConverterObjectToString.ToString(contactIds);
                    throw;
                }

                if (ContactsManager.IsClient(contact))
                {
                    // The dialog converted from the database row is rebound to the ContactsManager
                    // instance of the contact, both on the dialog and in its messages, so the UI
                    // shows one shared contact object.
                    var dialog = DialogDataConverter.ConvertBack(dbItem);
                    dialog.SetContact(contact);
                    DialogsManager.Instance.ReplaceContact(dialog.Messages, contact.Id, contact);
                    ShowDialodInvitation(dialog);
                }
                count++;
            }
            string text = string.Format("Чтение данных о приглашениях к диалогам из БД ...{0} мсек. Прочитано: {1} записей", stopwatch != null ? stopwatch.ElapsedMilliseconds.ToString() : "?", count);
        }

        /// <summary>
        /// Received entities are processed directly on the thread that raised the event, unlike
        /// sent ones, which are posted. Exceptions are traced together with the event arguments and
        /// never propagate back into ComManager.
        /// </summary>
        private void ComManager_Received(object sender, EntityEventArgs e)
        {
            try
            {
                CheckDisposed();

                if (!IsShuttingDown)
                {
                    _communicationDataProcessor.ProcessReceivedData(e.Entity);
                }
            }
            catch (Exception error)
            {
                error.Data["Arguments"] = SafeConverterObjectToString.ToString(e);
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        /// <summary>
        /// Sent entities are handled on the UI thread through Post, with the event arguments passed
        /// as the callback state. The disposal and shutdown checks run when the callback executes,
        /// not when the event fires.
        /// </summary>
        private void ComManager_Sent(object sender, EntityEventArgs e)
        {
            _syncContext.Post(state =>
                                  {
                                      var arg = (EntityEventArgs)state;
                                      try
                                      {
                                          CheckDisposed();

                                          if (!IsShuttingDown)
                                          {
                                              _communicationDataProcessor.ProcessSentData(arg.Entity);
                                          }
                                      }
                                      catch (Exception error)
                                      {
                                          error.Data["Arguments"] = SafeConverterObjectToString.ToString(arg);
                                          EventTracer.TraceData(TraceEventType.Error, 0, error);
                                      }

                                  },
                              e);
        }

        /// <summary>
        /// forced selects the DialogInvitationAbsoluteWindow type instead of the ordinary
        /// invitation window. The notification category is the contact's first group, or null when
        /// it has none. The returned id is stored on the dialog so Notification_Closed can stop the
        /// matching notification when the window closes.
        /// </summary>
        public void ShowDialodInvitation(DialogData dialog, bool forced = false)
        {
            NotificationWindow wnd = null;

            if (!forced)
            {
                wnd = new DialogInvitationWindow
                          {
                              Dialog = dialog,
                          };
            }
            else
            {
                wnd = new DialogInvitationAbsoluteWindow()
                {
                    Dialog = dialog,
                };
            }

            InitNotificationWindow(wnd);

            if (!dialog.Contact.HasGroups)
            {
                lock (EventTracer.SyncRoot)
                {
                }
            }

            // показ сообщения о приглашении дать ответ 
            dialog.NotificationId = NotificationManager.Notify(dialog.Contact.HasGroups
                       ? dialog.Contact.Groups.First()
                       : null
                                                           );
            wnd.Closed += Notification_Closed;
            NotificationsViewer.AddWindowBeforeActive(wnd);
        }

        /// <summary>
        /// Stops the dialog's notification, if any, and clears the id so a second stop is not
        /// issued. The handler then detaches itself, so it runs once per window.
        /// </summary>
        private void Notification_Closed(object sender, EventArgs e)
        {
            var wnd = (NotificationWindow)sender;
            if (wnd.Dialog.NotificationId != null)
            {
                NotificationManager.StopNotification(wnd.Dialog.NotificationId.Value);
                wnd.Dialog.NotificationId = null;
            }

            wnd.Closed -= Notification_Closed;
        }

        /// <summary>
        /// Rebuilds the spelling part of a text box context menu each time it opens. Items from the
        /// previous opening are recognized by their MenuItemMarker tag and removed. When the caret
        /// is on a misspelling, new items go in at the top through menu_index. For example, with
        /// two suggestions they are placed at 0 and 1, a separator at 2, Add to dictionary at 3,
        /// Skip at 4 and a closing separator at 5.
        /// </summary>
        public void TextEditorContextMenuOpeningHandler(object sender, ContextMenuEventArgs e)
        {
            var menu = ((Control) sender).ContextMenu;
            var textbox = FindTextBox(e.OriginalSource as FrameworkElement);
            if (textbox == null) return;
            RemoveTempItems(menu);

            int index = textbox.CaretIndex;
            int menu_index = 0;

            SpellingError error = textbox.GetSpellingError(index);
            if (error != null)
            {
                bool has_suggestions = false;

                foreach (string suggestion in error.Suggestions)
                {
                    var item = new MenuItem();
                    item.Header = suggestion;
                    item.FontWeight = FontWeights.Bold;
                    item.Command = EditingCommands.CorrectSpellingError;
                    item.CommandParameter = suggestion;
                    item.CommandTarget = textbox;
                    item.Tag = new MenuItemMarker();
                    menu.Items.Insert(menu_index++, item);
                    has_suggestions = true;
                }
                // The separator after the suggestions appears only when at least one suggestion
                // was added, so an error without suggestions starts directly with the dictionary
                // item.
                if (has_suggestions)
                {
                    var splitter = new Separator();
                    splitter.Tag = new MenuItemMarker();
                    menu.Items.Insert(menu_index++, splitter);
                }

                // A negative start means the error's extent could not be found. In that case the
                // word is not selected and no Add to dictionary item is offered.
                var start = textbox.GetSpellingErrorStart(index);
                if (start >= 0)
                {
                    // Selecting the misspelled word makes SelectedText hold exactly that word. It
                    // is stored in the marker's Tag, where AddToDictionaryMenuItem_Click reads it
                    // back.
                    textbox.SelectionStart = start;
                    textbox.SelectionLength = textbox.GetSpellingErrorLength(index);

                    MenuItem addToDictionary = new MenuItem();
                    // The item has both a Click handler and the IgnoreSpellingError command. The
                    // word is saved to the custom dictionary and the current occurrence stops
                    // being flagged.
                    addToDictionary.Click += new RoutedEventHandler(AddToDictionaryMenuItem_Click);

                    addToDictionary.Command = EditingCommands.IgnoreSpellingError;
                    addToDictionary.Header = Properties.Resources.UI_AddToDictionary;
                    addToDictionary.CommandTarget = textbox;
                    addToDictionary.Tag = new MenuItemMarker {Tag = textbox.SelectedText};
                    menu.Items.Insert(menu_index++, addToDictionary);
                }
                MenuItem miSkip = new MenuItem();
                miSkip.Command = EditingCommands.IgnoreSpellingError;
                miSkip.CommandTarget = textbox;
                miSkip.Tag = new MenuItemMarker();
                miSkip.Header = Properties.Resources.UI_Skip;
                menu.Items.Insert(menu_index++, miSkip);

                var lastSplitter = new Separator();
                lastSplitter.Tag = new MenuItemMarker();
                menu.Items.Insert(menu_index++, lastSplitter);
            }
        }

        /// <summary>
        /// Resolves the default custom dictionary for the current UI culture and adds the word
        /// captured when the menu was built. UpdateDictionaries runs after the save so the text
        /// boxes pick up the new word.
        /// </summary>
        private void AddToDictionaryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var dictProvider = DictionaryProvider.Instance;
            Uri dictUri = dictProvider.GetDefaultCustomDictionaryForCurrentUICulture();
            SpellingDictionary dictionary = dictProvider.GetDictionary(dictUri);
            string word = ((MenuItemMarker) ((MenuItem) sender).Tag).Tag.ToString();
            AddToDictionary(dictionary, word);
            dictProvider.UpdateDictionaries();
        }

        /// <summary>
        /// On any failure the dictionary and the word are attached to the exception, which is
        /// traced. The user sees an error message containing the word and the exception text, and
        /// nothing is rethrown to the menu handler.
        /// </summary>
        private void AddToDictionary(SpellingDictionary dictionary, string word)
        {
            try
            {
                // The words already in the file are loaded first, so saving keeps them.
                var file = dictionary as FileSpellingDictionary;
                if (file != null && File.Exists(file.FilePath))
                {
                    dictionary.Load();
                }
                dictionary.Add(word);
                dictionary.Save();
            }
            catch (Exception ex)
            {
                ex.Data["Dictionary"] = SafeConverterObjectToString.ToString(dictionary);
                ex.Data["Word"] = SafeConverterObjectToString.ToString(word);
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
                string message = String.Format(Properties.Resources.Message_FailedToAddTheWordInDictionary, word,
                                                ex.Message);
                Tools.ShowMessage(message, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
        }

        // remove temp items from menu
        private void RemoveTempItems(ContextMenu menu)
        {
            // The matching items are collected first and removed in a second loop, because
            // removing from Items while enumerating it would throw InvalidOperationException.
            var temp_controls = new LinkedList<Control>();
            Control dstItem;
            foreach (object item in menu.Items)
            {
                dstItem = (Control)item;
                if (dstItem.Tag != null && dstItem.Tag is MenuItemMarker)
                {
                    temp_controls.AddLast(dstItem);
                }
            }
            foreach (Control ctrl in temp_controls)
            {
                dstItem = ctrl;
                menu.Items.Remove(dstItem);
            }
        }

        /// <summary>
        /// Walks up the logical tree through Parent until it finds an element whose TemplatedParent
        /// is a TextBox, which happens for parts inside a TextBox template. It returns null when
        /// the root is reached without a match.
        /// </summary>
        private TextBox FindTextBox(FrameworkElement control)
        {
            while (control != null)
            {
                var text_box = control.TemplatedParent as TextBox;
                if (text_box != null)
                {
                    return text_box;
                }
                else
                {
                    control = control.Parent as FrameworkElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Throws ArgumentException for an empty path or a null dialog. The upload is tagged with
        /// the operator id, the dialog's contact id and the dialog id, so the completion handler
        /// can find the dialog again through DialogsManager.
        /// </summary>
        public void SendFile(string file_path, DialogData dialog)
        {
            if (string.IsNullOrEmpty(file_path) || (dialog == null))
            {
                throw new ArgumentException();
            }

            var uploader = new HttpUploader
                               {
                                   UserName = AuthorizedContact.Id,
                                   ContactName = ((Communication.Data.ContactData) dialog.Contact).Id,
                                   DialogId = dialog.Id,
                                   UploadUri = Settings.Default.UploadFileUri,
                                   FilePath = file_path,
                               };
            uploader.UploadCompleted += _uploader_UploadCompleted;
            uploader.Upload();
        }

        /// <summary>
        /// The completion may be raised off the UI thread. Send blocks the raising thread until the
        /// UI thread has handled it.
        /// </summary>
        void _uploader_UploadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _syncContext.Send(state => uploader_UploadCompleted(sender, e), null);
        }

        /// <summary>
        /// Detaches the handler, then finds the dialog by the uploader's DialogId. A failed upload
        /// is traced as a warning and reported with the contact's name. A cancelled one is dropped
        /// silently. A successful one sends the uploader's UserState, converted to a string, as a
        /// chat message in the dialog.
        /// </summary>
        void uploader_UploadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                var uploader = (HttpUploader)sender;
                uploader.UploadCompleted -= _uploader_UploadCompleted;
                var dialog = DialogsManager.Instance.FindDialogById(uploader.DialogId);

                if (e.Error != null)
                {
                    EventTracer.TraceData(TraceEventType.Warning, 0, e.Error);
                    Tools.ShowMessage(String.Format(Properties.Resources.Message_UnableSendFileToUser, ((Communication.Data.ContactData)dialog.Contact).Name, e.Error.Message),
                                      Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                }
                else
                {
                    if (e.Cancelled)
                        return;
                    EntityData entity = SendMessage(dialog, e.UserState.ToString());
                }
            }
            catch (Exception ex)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Assigned once by the static constructor; the private setter keeps it from being
        /// replaced.
        /// </summary>
        static public AppManager Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs on the first access to AppManager. The thread it runs on decides which
        /// SynchronizationContext the instance captures.
        /// </summary>
        static AppManager()
        {
            Instance = new AppManager();
        }

        /// <summary>
        /// Order matters. The idle timer is configured but not started; LoadSettings starts it.
        /// Initialize runs last because LoadSettings uses NotificationManager, SoundNotificator,
        /// DialogChatStateManager and NotificationsViewer, which all have to exist by then.
        /// </summary>
        private AppManager()
        {
            lock (EventTracer.SyncRoot)
            {
            }

            _syncContext = SynchronizationContext.Current;
            _checkIdleTimer = new Timer();
            // With AutoReset off the timer fires once per Start. CheckIdleTimer_Elapsed re-arms it
            // only after its posted callback has run.
            _checkIdleTimer.AutoReset = false;
            _checkIdleTimer.Elapsed += CheckIdleTimer_Elapsed;
            _checkIdleTimer.Interval = 1000;

            NotificationsPlayer = new SimpleMediaPlayer();
            NotificationsPlayer.MediaFailed += NotificationPlayerMediaFailedHandler;
            SyncRoot = new object();
            _AuthorizedContact = null;

            // Settings reloads re-apply every setting-derived value through LoadSettings.
            Settings.Default.SettingsLoaded += (sender, args) => LoadSettings((Settings)sender);

            _communicationDataProcessor = new ComDataProcessor(this);
            var comManager = ComManager.Instance;
            SubscribeFor(comManager);
            Application.Current.Exit += Application_Exit;

            AuthorizationWindow = null;
            // MainWindow is null until Application.Current.MainWindow is set to a MainWindow. In
            // that case the visibility hook is not attached here, and WindowNotificator stays
            // null.
            if (MainWindow != null)
            {
                MainWindow.IsVisibleChanged += MainWindow_IsVisibleChanged;
                BlockClientWindow = null;
                RedirectDialogWindow = null;
                SendDialogToMailWindow = null;
            }

            NotificationManager = new NotificationManager();
            var soundPlayer = new SimpleMediaPlayer();
            soundPlayer.MediaFailed += NotificationPlayerMediaFailedHandler;
            SoundNotificator = new SoundNotificator(soundPlayer);
            // Sound playback failures reported by the notificator are traced. Failures of the
            // player itself go to NotificationPlayerMediaFailedHandler.
            SoundNotificator.NotificationFailed += (s, e) => EventTracer.TraceData(TraceEventType.Error, 0, e.Error);
            NotificationManager.Notificators.Add(SoundNotificator);

            // NoCacheNoStore makes every update check fetch the update information from the server
            // instead of from a local HTTP cache.
            var httpClient = new HttpClient
                                 {
                                     CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore),
                                 };
            var packageUpdater = new DownloadPackageUpdater(httpClient);
            packageUpdater.DestinationDirectory = Deployment.TempDirectory;
            // The update info address is ApplicationInfoUrl resolved against ApplicationUrl under
            // the usual relative Uri rules.
            packageUpdater.UpdateInfoUri = new Uri(Settings.Default.ApplicationUrl, Settings.Default.ApplicationInfoUrl);
            packageUpdater.AttemptCount = Settings.Default.AttemptCountOfUpdateDownloads;
            packageUpdater.CurrentVersion = new Version(Tools.AssemblyVersion);
            packageUpdater.ReportsUpdateProgress = true;
            packageUpdater.CheckInterval = Settings.Default.CheckApplicationUpdateInterval;
            IUpdater<WhatsNewUpdateInfo> updater = packageUpdater;
            // Reading NotificationsViewer here creates the notifications window if it does not
            // exist yet, because the update controller shows its notices there.
            this.AppUpdateController = new AppUpdateController(updater, NotificationsViewer);
            this.AppUpdateController.UpdateCompleted += AppUpdateController_UpdateCompleted;

            _DialogChatStateManager = new ChatStateManager();
            // Keeps the chat state manager's dialog set equal to DialogsManager's. See
            // DialogsManager_CollectionChanged.
            DialogsManager.Instance.CollectionChanged += DialogsManager_CollectionChanged;

            // One alias provider instance is shared by the dialogs manager, the contacts manager
            // and this class. Login and logout set and clear its AuthorizedContact.
            _ContactAliasProvider = new ServerContactAliasProvider(comManager);
            DialogsManager.Instance.ContactAliasProvider = _ContactAliasProvider;
            ContactsManager.Instance.AliasProvider = _ContactAliasProvider;

            Initialize();

            lock (EventTracer.SyncRoot)
            {
                string message = string.Format("{0}.AppManager()", this);
            }
        }

        public AppUpdateController AppUpdateController
        {
            get;
            private set;
        }

        /// <summary>
        /// Высокоуровневые классы для работы с локальной БД
        /// </summary>
        public TaskManager DbTaskManager
        {
            get
            {
                if (_DbTaskManager == null)
                {
                    // Resolved on first read and then cached. The cast throws InvalidCastException
                    // when the factory is not an AsyncDataProviderFactory.
                    _DbTaskManager = ((AsyncDataProviderFactory) DataProviderFactory.Instance).AsyncTaskManager;
                }
                return _DbTaskManager;
            }
        }

        // NotificationsPlayer

        /// <summary>
        /// Mediaplayer для воспроизведения звуковых оповещений
        /// </summary>
        public SimpleMediaPlayer NotificationsPlayer
        {
            get;
            private set;
        }

        private bool _isShuttingDown;
        /// <summary>
        /// Set by BeginShutdown and by Application.Exit. Each assignment recomputes whether update
        /// invitations may be shown.
        /// </summary>
        public bool IsShuttingDown
        {
            get { return _isShuttingDown; }
            private set
            {
                _isShuttingDown = value;
                UpdateNotificationShowing();
            }
        }

        /// <summary>
        /// Update invitations are allowed only while an operator is logged in and the application
        /// is not shutting down. The call is skipped while AppUpdateController has not been created
        /// yet.
        /// </summary>
        private void UpdateNotificationShowing()
        {
            if (AppUpdateController != null)
            {
                AppUpdateController.AllowShowUpdateInvintation = (AuthorizedContact != null) && !IsShuttingDown;
            }
        }

        /// <summary>
        /// A successful update download sets ReadyToUpdate and saves it. Shutdown and Restart check
        /// this flag to decide whether to apply the update on exit.
        /// </summary>
        private void AppUpdateController_UpdateCompleted(object sender, CompletedEventArgs args)
        {
            if (args.Status == CompletionStatus.Success)
            {
                Settings.Default.ReadyToUpdate = true;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Assigning the current value does nothing. Any real change rebuilds or removes the
        /// polling timer through StartRequestSiteList.
        /// </summary>
        public bool RequestSiteListIsEnabled
        {
            get
            {
                return _RequestSiteListIsEnabled;
            }
            set
            {
                if (value == _RequestSiteListIsEnabled)
                {
                    return;
                }

                _RequestSiteListIsEnabled = value;
                StartRequestSiteList();
            }
        }

        public TimeSpan RequestSiteListInterval
        {
            get
            {
                return _RequestSiteListInterval;
            }
            set
            {
                if (value == _RequestSiteListInterval)
                {
                    return;
                }

                _RequestSiteListInterval = value;
                StartRequestSiteList();
            }
        }

        /// <summary>
        /// Removes the timer when the interval is zero or polling is disabled. Otherwise any
        /// existing timer is replaced by a new repeating one. For example, enabled with a 30-second
        /// interval gives Timer(30000) with AutoReset set, firing every 30 s until the next change.
        /// </summary>
        private void StartRequestSiteList()
        {
            if ((_RequestSiteListInterval == TimeSpan.Zero) || !_RequestSiteListIsEnabled)
            {
                if (_requestSiteListTimer != null)
                {
                    _requestSiteListTimer.Stop();
                    _requestSiteListTimer.Dispose();
                    _requestSiteListTimer = null;
                }
                return;
            }

            if (_requestSiteListTimer != null)
            {
                _requestSiteListTimer.Stop();
                _requestSiteListTimer.Dispose();
            }

            _requestSiteListTimer = new System.Timers.Timer(_RequestSiteListInterval.TotalMilliseconds);
            _requestSiteListTimer.AutoReset = true;
            _requestSiteListTimer.Elapsed += RequestSiteListTimer_Elapsed;
            _requestSiteListTimer.Start();
        }   

        /// <summary>
        /// Runs on a pool thread. A new request is queued only when the outgoing queue holds no
        /// entry whose exact type is SiteListData, so slow delivery does not let requests pile up.
        /// Nothing is queued while nobody is logged in.
        /// </summary>
        private void RequestSiteListTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var request_site_list_cmds = from cmd in ComManager.Instance.OutgoingQueue where (cmd.GetType() == typeof(SiteListData)) select cmd;
            if (request_site_list_cmds.Count() == 0)
            {
                var authorized_contact = AuthorizedContact;
                if (authorized_contact != null)
                {
                    ComManager.Instance.AddToQueue(CommandBuilder.SiteListRequest((ContactData)authorized_contact.Clone()));
                }
            }
        }

        /// <summary>
        /// Created on first read. Auto-update is off, and the batch size and refresh interval come
        /// from settings read at that moment, not on later reloads.
        /// </summary>
        public SitesViewModel SitesViewModel
        {
            get
            {
                if (_SitesViewModel == null)
                {
	                _SitesViewModel = new UI.ViewModels.SitesViewModel();
                    InitViewModel(_SitesViewModel);
                }
                return _SitesViewModel;
            }
        }

        private void InitViewModel(SitesViewModel viewModel)
        {
            viewModel.BatchSize = Settings.Default.QueryBatchSize;
            viewModel.AutoUpdate = false;
            viewModel.UpdateInterval = Settings.Default.Interface_RefreshInterval_Sites;
        }

        public VisitorsViewModel VisitorsViewModel
        {
            get
            {
                if (_VisitorsViewModel == null)
                {
	                _VisitorsViewModel = new UI.ViewModels.VisitorsViewModel();
                    InitViewModel(_VisitorsViewModel);
                }
                return _VisitorsViewModel;
            }
        }

        private void InitViewModel(VisitorsViewModel viewModel)
        {
            viewModel.BatchSize = Settings.Default.QueryBatchSize;
            viewModel.AutoUpdate = false;
            viewModel.UpdateInterval = Settings.Default.Interface_RefreshInterval_Visitors;
        }

        /// <summary>
        /// Creating the filter view model also sets VisitorsViewModel.DataFilter to the same filter
        /// object, creating the visitors view model if needed. Filter changes therefore act
        /// directly on the visitor query.
        /// </summary>
        public VisitorsFilterViewModel VisitorsFilterViewModel
        {
            get
            {
                if (_VisitorsFilterViewModel == null)
                {
	                _VisitorsFilterViewModel = new UI.ViewModels.VisitorsFilterViewModel();
                    InitViewModel(_VisitorsFilterViewModel);
                    VisitorsViewModel.DataFilter = _VisitorsFilterViewModel.Filter;
                }
                return _VisitorsFilterViewModel;
            }
        }

        /// <summary>
        /// The rule collections are rebuilt between BeginUpdate and EndUpdate, and EndUpdate sits
        /// in finally so it runs even if building a rule throws. The first visitor rule is made
        /// current, and the site rules start from an empty site array until real sites arrive.
        /// </summary>
        private void InitViewModel(VisitorsFilterViewModel viewModel)
        {
            viewModel.Filter = new VisitorsQueryFilter();
            viewModel.ApplyFindingStringTimeout = TimeSpan.FromSeconds(3);

            viewModel.BeginUpdate();
            viewModel.VisitorFilterRules.Clear();
            try
            {
                foreach (var rule in CreateVisitorFilterRules())
                {
                    viewModel.VisitorFilterRules.Add(rule);
                }

                viewModel.VisitorFilterRulesView.MoveCurrentToFirst();

                viewModel.UpdateFilterRules(new SiteData[0]);
                viewModel.SiteFilterRulesView.MoveCurrentToFirst();
            }
            finally
            {
                viewModel.EndUpdate();
            }
        }

        /// <summary>
        /// Returns six rules in display order: all visitors, first visit, returning visitors, and
        /// one rule for each of three visitor statuses. The first entry is the default, because
        /// InitViewModel moves to the first rule.
        /// </summary>
        private IEnumerable<VisitorsFilterRule> CreateVisitorFilterRules()
        {
            var rules = new LinkedList<VisitorsFilterRule>();
            rules.AddLast(new VisitorsFilterRule { Description = Properties.Resources.UI_AllVisitors });
            rules.AddLast(new VisitorsFilterRule { Description = Properties.Resources.UI_NewVisitors, FirstVisit = true });
            rules.AddLast(new VisitorsFilterRule { Description = Properties.Resources.UI_VisitorsWhoCameAgain, FirstVisit = false });
            rules.AddLast(new VisitorsFilterRule { Description = Properties.Resources.UI_InDialogNow, VisitorStatuses = new[] { VisitorStatusType.Dialogue } });
            rules.AddLast(new VisitorsFilterRule { Description = Properties.Resources.UI_InvitationToDialog, VisitorStatuses = new[] { VisitorStatusType.InvitedToDialogue } });
            rules.AddLast(new VisitorsFilterRule { Description = Properties.Resources.UI_AbandomDialog, VisitorStatuses = new[] { VisitorStatusType.DialogueCancelled } });
            
            return rules;
        }

        #endregion Properties

        /// <summary>
        /// Null until the window is first shown. AuthWindow_Closed nulls it again, so each new
        /// session builds a new window.
        /// </summary>
        public AuthorizationWindow AuthorizationWindow
        {
            get;
            private set;
        }

        /// <summary>
        /// The three window properties raise Changing and Changed only when the value actually
        /// changes. Their setters are internal, so the windows register themselves.
        /// </summary>
        public BlockClientWindow BlockClientWindow
        {
            get
            {
                return _BlockClientWindow;
            }
            internal set
            {
                if (value == _BlockClientWindow)
                {
                    return;
                }

                RaisePropertyChangingEvent("BlockClientWindow");
                _BlockClientWindow = value;
                RaisePropertyChangedEvent("BlockClientWindow");
            }
        }

        public RedirectDialogWindow RedirectDialogWindow
        {
            get
            {
                return _RedirectDialogWindow;
            }
            internal set
            {
                if (value == _RedirectDialogWindow)
                {
                    return;
                }

                RaisePropertyChangingEvent("RedirectDialogWindow");
                _RedirectDialogWindow = value;
                RaisePropertyChangedEvent("RedirectDialogWindow");
            }
        }

        public SendDialogToMailWindow SendDialogToMailWindow
        {
            get
            {
                return _SendDialogToMailWindow;
            }
            internal set
            {
                if (value == _SendDialogToMailWindow)
                {
                    return;
                }

                RaisePropertyChangingEvent("SendDialogToMailWindow");
                _SendDialogToMailWindow = value;
                RaisePropertyChangedEvent("SendDialogToMailWindow");
            }
        }

        /// <summary>
        /// Created on demand. Closing the window clears the field, so the next read builds a new
        /// one.
        /// </summary>
        public EventsLogWindow EventsLog
        {
            get
            {
                if (_EventsLog == null)
                {
                    // WPF refuses an owner that has never been shown, as the main window is before the first sign-in.
                    _EventsLog = new EventsLogWindow { Owner = MainWindow.IsLoaded ? MainWindow : null };
                    // The lambda nulls the field of this instance, so a closed log window is not
                    // reused.
                    _EventsLog.Closed += (sender, e) => _EventsLog = null;
                }
                return _EventsLog;
            }
        }

        /// <summary>
        /// Менеджер оповещений
        /// </summary>
        public NotificationManager NotificationManager { get; private set;}

        /// <summary>
        /// SoundNotificator is created in the constructor. WindowNotificator stays null until the
        /// main window first changes visibility, which is why LoadSettings checks it for null.
        /// </summary>
        private SoundNotificator SoundNotificator { get; set; }
        private WindowNotificator WindowNotificator { get; set; }

        /// <summary>
        /// Уведомления
        /// </summary>
        public NotificationsViewerWindow NotificationsViewer
        {
            // Created on first read and docked according to settings. LoadSettings updates the
            // dock again on each settings load.
            get
            {
                if (_NotificationsViewer == null)
                {
	                _NotificationsViewer = new UI.Windows.NotificationsViewerWindow();
                    _NotificationsViewer.Dock = Settings.Default.NotificationsDock;
                }

                return _NotificationsViewer;
            }


        }

        public ChatStateManager DialogChatStateManager
        {
            get
            {
                return _DialogChatStateManager;
            }
        }

        /// <summary>
        /// Главное окно приложения
        /// </summary>
        public MainWindow MainWindow
        {
            // Read on every access, so it returns null until the application's main window is a
            // MainWindow.
            get { return Application.Current.MainWindow as MainWindow; }
        }

        /// <summary>
        /// Under the idle lock, the timer is stopped, the value stored and the timer restarted.
        /// StartCheckIdleTimer runs it only when the flag is on and the timeout is positive.
        /// </summary>
        public bool ChangeOperatorStatusOnIdle
        {
            get
            {
                return _ChangeOperatorStatusOnIdle;
            }
            set
            {
                if (value == _ChangeOperatorStatusOnIdle)
                {
                   return;
                }

                lock (_checkIdleLock)
                {
                    StopCheckIdleTimer();
                    _ChangeOperatorStatusOnIdle = value;
                    StartCheckIdleTimer();
                }
            }
        }

        /// <summary>
        /// Same stop, store and restart sequence as the flag, so a new timeout takes effect on the
        /// next one-second check.
        /// </summary>
        public TimeSpan ChangeOperatorStatusOnIdleTimeout
        {
            get
            {
                return _ChangeOperatorStatusOnIdleTimeout;
            }
            set
            {
                if (value == _ChangeOperatorStatusOnIdleTimeout)
                {
                    return;
                }

                lock (_checkIdleLock)
                {
                    StopCheckIdleTimer();
                    _ChangeOperatorStatusOnIdleTimeout = value;
                    StartCheckIdleTimer();
                }
            }
        }

        /// <summary>
        /// Leaves the timer stopped when it has been disposed (null), when idle switching is off,
        /// or when the timeout is zero or negative.
        /// </summary>
        private void StartCheckIdleTimer()
        {
            if ((_checkIdleTimer == null) || !_ChangeOperatorStatusOnIdle || (_ChangeOperatorStatusOnIdleTimeout <= TimeSpan.Zero))
            {
                return;
            }

            _checkIdleTimer.Start();
        }

        private void StopCheckIdleTimer()
        {
            if (_checkIdleTimer == null)
            {
                return;
            }

            _checkIdleTimer.Stop();
        }

        /// <summary>
        /// Runs on a pool thread. The idle time is the difference between two 32-bit millisecond
        /// counters, which stays correct across wrap-around in unchecked int arithmetic. For
        /// example, TickCount 125000 and dwTime 5000 give 120000 ms; with a one-minute timeout that
        /// selects Away. The decision runs on the UI thread, and the timer is re-armed there.
        /// </summary>
        private void CheckIdleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var lii = new tagLASTINPUTINFO();
            // The native call requires cbSize to hold the structure's marshalled size before the
            // structure is passed.
            lii.cbSize = (uint)Marshal.SizeOf(lii);

            if (GetLastInputInfo(ref lii))
            {
                var idleMilliseconds = Environment.TickCount - lii.dwTime;
                lock (_checkIdleLock)
                {
                    if (TimeSpan.FromMilliseconds(idleMilliseconds) > _ChangeOperatorStatusOnIdleTimeout)
                    {
                        _syncContext.Post(state =>
                             {
                                 // The flag is checked again on the UI thread because it may have
                                 // changed between the timer check and this callback, for example
                                 // through ToggleAuthorizedContactStatus.
                                 if (ChangeOperatorStatusOnIdle)
                                 {
                                     ChangeAuthorizedContactStatus(ContactPresenceType.Away);

                                     // With CloseOpenedDialogsOnAwayState on, every client dialog
                                     // without an End time is closed with notification as soon as
                                     // the idle switch to Away happens.
                                     if (Settings.Default.CloseOpenedDialogsOnAwayState)
                                     {
                                         // ToArray takes a snapshot first, because CloseDialog
                                         // removes each dialog from DialogsManager while the loop
                                         // is running.
                                         var clientsDialogs = DialogsManager.Instance.ClientsDialogs.Where(item => !item.End.HasValue);
                                         foreach (var item in clientsDialogs.ToArray())
                                         {
                                             CloseDialog(item, true);
                                         }
                                     }
                                 }
                                 StartCheckIdleTimer();
                             }, null);
                    }
                    else
                    {
                        // Recent input switches the status back to Available.
                        // ChangeAuthorizedContactStatus does nothing when the status is already
                        // Available, so these per-second checks queue no repeated presence
                        // commands.
                        _syncContext.Post(state =>
                                              {
                                                  if (ChangeOperatorStatusOnIdle)
                                                  {
                                                      ChangeAuthorizedContactStatus(ContactPresenceType.Available);
                                                  }
                                                  StartCheckIdleTimer();
                                              }, null);
                    }
                }
            }
        }

        #region INotifyPropertyChanging Members

        /// <summary>
        /// The Changing event is raised only while the main window is visible. When it is hidden,
        /// nothing is raised now, and _MainWindow_IsVisibleChanged raises it later together with
        /// Changed.
        /// </summary>
        private void PreparePropertyChangingEvent(string property_name)
        {
            if (MainWindow.IsVisible)
            {
                RaisePropertyChangingEvent(property_name);
            }
        }

        /// <summary>
        /// Raised by the window property setters directly, and by AuthorizedContact only while the
        /// main window is visible.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Exceptions thrown by subscribers are traced with the property name and not rethrown, so
        /// a bad handler cannot break the setter that raised the event.
        /// </summary>
        private void RaisePropertyChangingEvent(string propertyName)
        {
            if (PropertyChanging != null)
            {
                try
                {
                    PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
                }
                catch (Exception ex)
                {
                    ex.Data["PropertyName"] = SafeConverterObjectToString.ToString(propertyName);
                    EventTracer.TraceData(TraceEventType.Error, 0, ex);
                }
            }
        }

        #endregion INotifyPropertyChanging Members

        #region INotifyPropertyChanged Members

        /// <summary>
        /// While the main window is hidden the name is queued instead of raised, and it is
        /// delivered when the window becomes visible again.
        /// </summary>
        private void PreparePropertyChangedEvent(string property_name)
        {
            if (!MainWindow.IsVisible)
            {
                _changedPropertyNames.Add(property_name);
            }
            else
            {
                RaisePropertyChangedEvent(property_name);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same exception handling as RaisePropertyChangingEvent: subscriber failures are traced
        /// with the property name and swallowed.
        /// </summary>
        private void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch(Exception ex)
                {
                    ex.Data["PropertyName"] = SafeConverterObjectToString.ToString(propertyName);
                    EventTracer.TraceData(TraceEventType.Error, 0, ex);
                }
                
            }
        }

        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// Returns early once IsDisposed is true. Timers are stopped and disposed, and the
        /// notification, chat-state and update objects are disposed whether or not disposing is
        /// true. References are nulled only when disposing, and base.Dispose runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            StopCheckIdleTimer();
            if (_checkIdleTimer != null)
            {
                _checkIdleTimer.Dispose();
            }
            if (_requestSiteListTimer != null)
            {
                _requestSiteListTimer.Stop();
                _requestSiteListTimer.Dispose();
            }
            NotificationManager.Dispose();
            _DialogChatStateManager.Dispose();
            AppUpdateController.Dispose();

            if (disposing)
            {
                {
                    _DialogChatStateManager = null;
                    _DbTaskManager = null;
                    _changedPropertyNames = null;
                    NotificationsPlayer = null;
                    NotificationManager = null;
                    SoundNotificator = null;
                    WindowNotificator = null;
                    _NotificationsViewer = null;
                    AuthorizationWindow = null;
                    AppUpdateController = null;
                    _AuthorizedContact = null;
                    _hided_windows = null;
                    _requestSiteListTimer = null;
                    _checkIdleTimer = null;
                    _checkIdleLock = null;
                    _syncContext = null;
                    SyncRoot = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns off every sound notification and saves the setting.
        /// </summary>
        private void DisableSoundNotifications()
        {
            Settings.Default.UseSoundNotifications = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// Turns off only the categories whose configured sound is the failed file. An absolute Uri
        /// is compared by LocalPath, a relative one by its string. For example, if the clients' and
        /// operators' sounds both point to the same local file, both flags are cleared. A relative
        /// settings Uri never matches, because both checks require IsAbsoluteUri.
        /// </summary>
        private void DisableSoundNotification(Uri soundUri)
        {
            string soundPath = soundUri.IsAbsoluteUri ? soundUri.LocalPath : soundUri.ToString();
            Uri clientsSoundUri = Settings.Default.SoundUriClientsMessages;
            Uri operatorsSoundUri = Settings.Default.SoundUriOperatorsMessages;

            if (clientsSoundUri.IsAbsoluteUri && clientsSoundUri.LocalPath == soundPath)
            {
                Settings.Default.NotifyOnClientsMessages = false;
            }

            if (operatorsSoundUri.IsAbsoluteUri && operatorsSoundUri.LocalPath == soundPath)
            {
                Settings.Default.NotifyOnOperatorsMessages = false;
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// When sound is already off in both Settings.Default and Settings.Copy, it returns false
        /// without a message, so repeated failures do not produce repeated dialogs. Otherwise it
        /// disables all sounds, or only the categories using soundUri, shows the message and
        /// returns true.
        /// </summary>
        private bool TryDisableSoundNotificationsAdnShowMessage(string message, Uri soundUri = null)
        {
            if (!Settings.Default.UseSoundNotifications && !Settings.Copy.UseSoundNotifications)
            {
                return false;
            }

            if (soundUri == null)
            {
                DisableSoundNotifications();
            }
            else
            {
                DisableSoundNotification(soundUri);
            }

            Tools.ShowMessage(message, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            return true;
        }

        /// <summary>
        /// The three overloads are selected by the exception type that
        /// NotificationPlayerMediaFailedHandler casts to. This one disables all sounds with the
        /// unsupported-player message.
        /// </summary>
        private void HandleMediaPlayerException(MediaPlayer mediaPlayer, InvalidWmpVersionException exception)
        {
            TryDisableSoundNotificationsAdnShowMessage(Properties.Resources.Message_UnsupportedMediaPlayerVersion_NotificationsDisabled);
        }

        /// <summary>
        /// A missing sound file disables only the categories using that file, and the message names
        /// the file.
        /// </summary>
        private void HandleMediaPlayerException(MediaPlayer mediaPlayer, FileNotFoundException exception)
        {
            Uri soundUri = mediaPlayer.Source;
            string message = string.Format(Properties.Resources.Message_PlaySoundFileError_NotificationDisabled,
                                           Path.GetFileName(soundUri.ToString()));
            TryDisableSoundNotificationsAdnShowMessage(message, soundUri);
        }

        private void HandleMediaPlayerException(MediaPlayer mediaPlayer, COMException exception)
        {
            string message;
            // ErrorCode is cast to uint so it can be compared with the hexadecimal literals, which
            // exceed int.MaxValue. The first code is handled like a bad sound file and disables
            // only that file's categories. The next two disable all sounds, each with its own
            // message. Any other code is only traced.
            switch ((uint)exception.ErrorCode)
            {
                case 0xC00D11B1:
                    Uri soundUri = mediaPlayer.Source;
                    message = string.Format(Properties.Resources.Message_PlaySoundFileError_NotificationDisabled,
                                            Path.GetFileName(soundUri.ToString()));
                    TryDisableSoundNotificationsAdnShowMessage(message, soundUri);
                    break;

                case 0xC00D11BA:
                    message = Properties.Resources.Message_SoundCardNotFound_NotificationsDisabled;
                    TryDisableSoundNotificationsAdnShowMessage(message);
                    break;

                case 0xC00D11E5:
                    message = Properties.Resources.Message_AudioPlaybackIsNotPossible;
                    TryDisableSoundNotificationsAdnShowMessage(message);
                    break;

                default:
                    EventTracer.TraceData(TraceEventType.Error, 0, exception);
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the error to the matching overload. Errors of any
        /// other type are only traced, and sound stays enabled.
        /// </summary>
        private void NotificationPlayerMediaFailedHandler(object sender, PeltaFen.Media.ExceptionEventArgs e)
        {
            var mediaPlayer = (MediaPlayer)sender;
            if (e.Error is InvalidWmpVersionException)
            {
                HandleMediaPlayerException(mediaPlayer, (InvalidWmpVersionException)e.Error);
            }
            else if (e.Error is FileNotFoundException)
            {
                HandleMediaPlayerException(mediaPlayer, (FileNotFoundException)e.Error);
            }
            else if (e.Error is COMException)
            {
                HandleMediaPlayerException(mediaPlayer, (COMException)e.Error);
            }
            else
            {
                EventTracer.TraceData(TraceEventType.Error, 0, e.Error);
            }
        }

        /// <summary>
        /// Applies each change of DialogsManager's collection to the chat state manager. On
        /// Replace, the old items are removed before the new ones are added. Reset clears it and
        /// re-adds every current dialog. Move needs no action because membership does not change.
        /// </summary>
        private void DialogsManager_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DialogData dialog in e.NewItems)
                    {
                        DialogChatStateManager.AddDialog(dialog);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (DialogData dialog in e.OldItems)
                    {
                        DialogChatStateManager.RemoveDialog(dialog);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (DialogData dialog in e.OldItems)
                    {
                        DialogChatStateManager.RemoveDialog(dialog);
                    }
                    foreach (DialogData dialog in e.NewItems)
                    {
                        DialogChatStateManager.AddDialog(dialog);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    DialogChatStateManager.Clear();
                    foreach (DialogData dialog in DialogsManager.Instance.Dialogs)
                    {
                        DialogChatStateManager.AddDialog(dialog);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the test-period and payment rejections produce a window. Their RTF text comes from
        /// resources, and hyperlink navigation failures are traced as warnings. The info box is
        /// shown non-modally and returned through window, so the caller can act when it closes. Any
        /// other code returns false with window set to null.
        /// </summary>
        private bool ShowInfoMessage(ConnectionRejectionType code, out Window window)
        {
            FlowDocument document;
            switch (code)
            {
                case ConnectionRejectionType.EndOfTestPeriod:
                    document = new FlowDocument();
                    FlowDocumentExtension.LoadFromRtfFormat(document, Properties.Resources.Message_EndOfTestPeriod);
                    break;

                case ConnectionRejectionType.EndOfPayment:
                    document = new FlowDocument();
                    FlowDocumentExtension.LoadFromRtfFormat(document, Properties.Resources.Message_EndOfPayment);
                    break;

                default:
                    document = null;
                    break;
            }

            if (document == null)
            {
                window = null;
                return false;
            }

            var navigationService = new FlowDocumentHyperlinkNavigationService(document);
            navigationService.NavigatingFailed += (s, args) =>
                {
                    args.Exception.Data["Link"] = SafeConverterObjectToString.ToString(args.Uri);
                    EventTracer.TraceData(TraceEventType.Warning, 0, args.Exception);
                };

            var infoBox = new InfoBoxWindow();
            infoBox.Document = document;
            infoBox.Show();
            window = infoBox;
            return true;
        }

        /// <summary>
        /// The first visibility change in either direction sets up the window notificator, once per
        /// process. Each time the window becomes visible, the deferred property notifications are
        /// replayed at Background priority, after the dispatcher's pending higher-priority work.
        /// </summary>
        void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_mainWindowFirstShow)
            {
                InitWindowNotificator();
                _mainWindowFirstShow = false;
            }

            if ((bool) e.NewValue)
            {
                ((DependencyObject)sender).Dispatcher.BeginInvoke(new Action(_MainWindow_IsVisibleChanged), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The notificator needs the main window's native handle. It is registered with the
        /// notification manager and configured from the current settings.
        /// </summary>
        private void InitWindowNotificator()
        {
            var helper = new WindowInteropHelper(MainWindow);
            WindowNotificator = new WindowNotificator(helper.Handle);
            WindowNotificator.EndNotification += WindowNotificator_EndNotification;
            Media.WindowNotificator.LoadSettings(WindowNotificator, Settings.Default);
            NotificationManager.Notificators.Add(WindowNotificator);
        }

        void WindowNotificator_EndNotification(object sender, NotificationEventArgs e)
        {
            // When the last notification ends, the window is checked for unread messages. The
            // manager still holds the ending notification while this event runs.
            if (NotificationManager.Notifications.All(n => n.Id == e.Id))
            {
                HighlightWindowIfHasUnreadedMessages(MainWindow);
            }
        }

        /// <summary>
        /// Maps the Disconnected and Connecting categories, keyed by the enum names, to a tray icon
        /// and a tooltip message. Both categories use the same icon here.
        /// </summary>
        public void InitTaskbarIconTooltipNotificator()
        {
            var notify = new TaskbarIconTooltipNotificator();
            notify.TaskbarIcon = MainWindow.NotifyIcon;
            notify.Title = Tools.AssemblyProduct;
            notify.Icons.Add(TaskbarNotificationCategory.Disconnected.ToString(),
                             new Uri("evrolor_16x16.ico", UriKind.Relative));
            notify.Icons.Add(TaskbarNotificationCategory.Connecting.ToString(), 
                             new Uri("evrolor_16x16.ico", UriKind.Relative));
            notify.Messages.Add(TaskbarNotificationCategory.Disconnected.ToString(), 
                                Properties.Resources.Message_LostConnectionToServer);
            notify.Messages.Add(TaskbarNotificationCategory.Connecting.ToString(),
                                Properties.Resources.Message_ConnectionToTheServer);
            Instance.NotificationManager.Notificators.Add(notify);
        }

        /// <summary>
        /// Adds a tray icon notificator whose default icon is loaded at 16×16, with separate icons
        /// for the Disconnected and Connecting categories, keyed by the enum names.
        /// </summary>
        public void InitTaskbarIconNotificator()
        {
            var notify = new TaskbarIconNotificator();
            notify.TaskbarIcon = MainWindow.NotifyIcon;
            notify.DefaultIcon = TaskbarIconNotificator.NewIcon(
                new Uri("evrolor.ico", UriKind.Relative),                                 new System.Drawing.Size(16, 16));
            notify.Icons.Add(TaskbarNotificationCategory.Disconnected.ToString(),
                             new Uri("evrolor_disconnected.ico", UriKind.Relative));
            notify.Icons.Add(TaskbarNotificationCategory.Connecting.ToString(),
                             new Uri("evrolor_connecting.ico", UriKind.Relative));
            Instance.NotificationManager.Notificators.Add(notify);
        }

        /// <summary>
        /// Flashes the window when any client or operator dialog has unread messages.
        /// WindowNotificator_EndNotification calls it when the last notification ends.
        /// </summary>
        public void HighlightWindowIfHasUnreadedMessages(Window window)
        {
            var unreadedClientsDialogs = from item in DialogsManager.Instance.ClientsDialogs where item.UnreadedMessages > 0 select item;
            var unreadedOperatorsDialogs = from item in DialogsManager.Instance.OperatorsDialogs where item.UnreadedMessages > 0 select item;
            if (unreadedClientsDialogs.Count() > 0 || unreadedOperatorsDialogs.Count() > 0)
            {
                var wnd = new WindowInteropHelper(window);
                FlashWindow.Flash(wnd.Handle);
            }
        }

        /// <summary>
        /// Подготовка и показ отложеных сообщений об изменении свойств
        /// </summary>
        private void _MainWindow_IsVisibleChanged()
        {
            // Each deferred name raises Changing and then Changed. For example, two changes of
            // AuthorizedContact while the window was hidden replay both events twice. The list is
            // emptied afterwards.
            foreach (var property_name in _changedPropertyNames)
            {
                RaisePropertyChangingEvent(property_name);
                RaisePropertyChangedEvent(property_name);
            }

            _changedPropertyNames.Clear();
        }

        /// <summary>
        /// When the database does not exist, the create, modify and init scripts from the
        /// application resources are joined in that order, each followed by a newline, and run in
        /// one CreateDb call. It returns true only when it created the database. The connection
        /// cast uses the SqlCeConnection alias declared above, which names SQLiteConnection.
        /// </summary>
        private bool CreateIfNotExists(DbContext context, SqlCeDbHelper sqlDbHelper)
        {
            if (!sqlDbHelper.ExistsDb(context))
            {
                // Создание БД
                var packUri = new Uri("pack://application:,,,/Db/Model/DbModel.Create.sqlce");
                var streamSource = Application.GetResourceStream(packUri);
                var sb = new StringBuilder();
                using (var reader = new StreamReader(streamSource.Stream))
                {
                    sb.AppendLine(reader.ReadToEnd());
                }

                // Обновление БД
                {
                    packUri = new Uri("pack://application:,,,/Db/Model/DbModel.Modify.sqlce");
                    streamSource = Application.GetResourceStream(packUri);
                    using (var reader = new StreamReader(streamSource.Stream))
                    {
                        sb.AppendLine(reader.ReadToEnd());
                    }
                }

                // Инициализация БД
                {
                    packUri = new Uri("pack://application:,,,/Db/Model/DbModel.Init.sqlce");
                    streamSource = Application.GetResourceStream(packUri);
                    using (var reader = new StreamReader(streamSource.Stream))
                    {
                        sb.AppendLine(reader.ReadToEnd());
                    }
                }
                
                sqlDbHelper.CreateDb((SqlCeConnection)context.Database.Connection, sb.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs at start-up. A new database is created when none exists. An existing one whose
        /// version is not 1.3.2, or whose version cannot be read at all, is deleted and built again
        /// from the scripts. Any failure is traced and start-up continues.
        /// </summary>
        private void CheckDatabase()
        {
            try
            {
                using (var dbContext = new DatabaseContext())
                {
                    // Создание и инициализация БД пользователя
                    var sqlDbHelper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                    if (!(CreateIfNotExists(dbContext, sqlDbHelper)))
                    {
                        bool recreateDb;
                        try
                        {
                            recreateDb = sqlDbHelper.GetDbVersion(dbContext) != new Version(1, 3, 2);
                        }
                        catch
                        {
                            recreateDb = true;
                        }

                        if (recreateDb)
                        {
                            // The context's connection is closed before the file is deleted, so
                            // this context does not hold the database open while DeleteDb runs.
                            dbContext.Database.Connection.Close();
                            sqlDbHelper.DeleteDb(dbContext);
                            CreateIfNotExists(dbContext, sqlDbHelper);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, exception);
            }
        }

        /// <summary>
        /// Called at the end of shutdown, so the local database does not outlive the session.
        /// Failures are only traced.
        /// </summary>
        private void DeleteDatabase()
        {
            try
            {
                using (var context = new DatabaseContext())
                {
                    new SqlCeDbHelper().DeleteDb(context);
                }
            }
            catch (Exception exception)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, exception);
            }
        }

        /// <summary>
        /// Marks shutdown on application exit, so later Disconnected or Unauthorized events hide
        /// windows without bringing the authorization window back.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            IsShuttingDown = true;
        }

        /// <summary>
        /// A hide request is ignored when no authorization window exists. User name and password
        /// are pre-filled only when the window is created here. If a window already exists, both
        /// arguments are ignored.
        /// </summary>
        public void ShowAuthorizationWindow(bool show, string user_name = null, string password = null)
        {
            if (AuthorizationWindow == null)
            {
                if (!show)
                {
                    return;
                }

                AuthorizationWindow = new AuthorizationWindow();
                if (!string.IsNullOrEmpty(user_name))
                {
                    AuthorizationWindow.Login = user_name;
                }
                if (!string.IsNullOrEmpty(password))
                {
                    AuthorizationWindow.Password = password;
                }
                AuthorizationWindow.Closed += AuthWindow_Closed;
            }

            if (show)
            {
                AuthorizationWindow.Show();
            }
            else
            {
                AuthorizationWindow.Hide();
            }
        }

        /// <summary>
        /// Clears the reference so the next ShowAuthorizationWindow(true) builds a new window.
        /// </summary>
        void AuthWindow_Closed(object sender, EventArgs e)
        {
            AuthorizationWindow.Closed -= AuthWindow_Closed;
            AuthorizationWindow = null;
        }

        public void InitNotificationWindow(NotificationWindow window)
        {
            window.AutoCloseTimeout = Settings.Default.AutoCloseNotificationTimeout;
        }

        /// <summary>
        /// Makes the main window visible before navigating to the dialog. It then scrolls to the
        /// end when the dialog allows it and moves focus to the reply box unless the box already
        /// has focus.
        /// </summary>
        public void ShowDialog(DialogData dialog)
        {
            MainWindow.ShowIfInvisible();
            MainWindow.GoToDialog(dialog);

            if (dialog.CanScrollOnNewItem)
            {
                MainWindow.ScrollDialogToEnd();
            }

            if (!MainWindow.IsReplyFocused)
            {
                MainWindow.FocusToReply();
            }
		}

        /// <summary>
        /// Скрывает или отображает все окна приложения
        /// </summary>
        /// <param name="show">Если true - окна отображаются, в противном случае - скрываются</param>
        private void ShowAllWindows(bool show)
        {
            // The saved windows are shown through Post, and the list is cleared right away; each
            // posted call holds its own window. The main window is shown if it is not visible,
            // even when it was not in the list. When hiding, the authorization window is skipped,
            // and windows the user had already hidden are not recorded, so they stay hidden after
            // a restore.
            if (show)
            {
                foreach (var wnd in _hided_windows)
                {
                    _syncContext.Post(o => wnd.Show(), null);
                }

                _hided_windows.Clear();
                var main_wnd = Application.Current.MainWindow;
                if ((main_wnd != null) && (main_wnd.Visibility != Visibility.Visible))
                {
                    _syncContext.Post(o => main_wnd.Show(), null);
                }
            }
            else
            {
                foreach (Window wnd in Application.Current.Windows)
                {
                    if (wnd == AuthorizationWindow)
                    {
                        continue;
                    }

                    // сохраняем видимые окна
                    if (wnd.Visibility == Visibility.Visible)
                    {
                        _hided_windows.AddLast(wnd);
                        wnd.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Ends the current session. When close_dialogs is true, every dialog is prepared for
        /// closing, and client dialogs get an end-dialog command. The authorization window's
        /// credentials are wiped and the personal cabinet is closed. When clear_auth_data is true,
        /// the saved credentials are removed from settings, and a failed save is only traced.
        /// Finally the reconnection timer is stopped, the connection's authorization reset, the
        /// queue cleared and the connection dropped.
        /// </summary>
        public void ResetAuthorization(bool clear_auth_data = true, bool close_dialogs = true)
        {
            if (close_dialogs)
            {
                PrepareDialogsClosing();
            }

            if (AuthorizationWindow != null)
            {
                AuthorizationWindow.Login = null;
                AuthorizationWindow.Password = null;
            }

            if (PersonalCabinet != null)
            {
                PersonalCabinet.Close();
                Unsubscribe(PersonalCabinet);
                PersonalCabinet = null;
            }

            if (clear_auth_data)
            {
                Settings.Default.SaveAuthorizationData = false;
				Settings.Default.AuthorizationData_UserName = null;
				Settings.Default.AuthorizationData_Password = null;
				try
				{
					Settings.Default.Save();
				}
				catch (Exception ex)
				{
					EventTracer.TraceData(TraceEventType.Error, 0, ex);
				}
            }

            var instance = ComManager.Instance;
            instance.StopReconnectionTimer();
            instance.ResetAuthorization();
            instance.ClearQueue();
            instance.Disconnect(null);
        }

        private void Subscribe(PersonalCabinet cabinet)
        {
            cabinet.StateChanged += PersonalCabinetStateChangedHandler;
        }

        private void Unsubscribe(PersonalCabinet cabinet)
        {
            cabinet.StateChanged -= PersonalCabinetStateChangedHandler;
        }

        /// <summary>
        /// Reports an error to the user when the personal cabinet reaches the Error state. Other
        /// states are ignored.
        /// </summary>
        private void PersonalCabinetStateChangedHandler(object sender, EventArgs e)
        {
            if (PersonalCabinet.State == PersonalCabinet.StateType.Error)
            {
                Tools.ShowMessage(
                    Properties.Resources.Message_ErrorOpenPersonalCabinet, 
                    Tools.AssemblyProduct, 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error, 
                    MessageBoxResult.None);
            }
        }

        /// <summary>
        /// Изменить статус на противоположный
        /// </summary>
        /// <returns>Возвращает true в случае, если статус изменен</returns>
        public bool ToggleAuthorizedContactStatus()
        {
            var contact = AuthorizedContact;
            if (contact == null)
            {
                return false;
            }

            ContactPresenceType status;
            switch (contact.Presence)
            {
                case ContactPresenceType.Available:
                    status = ContactPresenceType.Away;
                    break;

                case ContactPresenceType.Away:
                    status = ContactPresenceType.Available;
                    break;

                default:
                    status = ContactPresenceType.Unknown;
                    break;
            }

            lock (_checkIdleLock)
            {
                if (ChangeAuthorizedContactStatus(status))
                {
                    ChangeOperatorStatusOnIdle = (status == ContactPresenceType.Available);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns false when nobody is logged in or the status is unchanged. Otherwise the new
        /// presence is stored and an update command is queued on a task that receives a clone of
        /// the contact. Exceptions are traced with the status and reported as false.
        /// </summary>
        public bool ChangeAuthorizedContactStatus(ContactPresenceType status)
        {
            try
            {
                lock (_checkIdleLock)
                {
                    if ((AuthorizedContact != null) && (AuthorizedContact.Presence != status))
                    {
                        AuthorizedContact.Presence = status;
                        Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(CommandBuilder.UpdatePresenceCommand(
                            status, (ContactData)s)), AuthorizedContact.Clone());
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                ex.Data["Status"] = status.ToString();
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
                return false;
            }
        }

        #region Properties

        /// <summary>
        /// False while LoadSettings is running and true once it finishes, even when it throws.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Runs only once per instance. It restores the spelling dictionaries (a failure there is
        /// only traced), makes sure the local database is usable, then applies the settings.
        /// LoadSettings sets Initialized in its finally block.
        /// </summary>
        public void Initialize()
        {
			lock (EventTracer.SyncRoot)
		    {
            }

            try
            {
                if (Initialized)
                {
                    return;
                }

                try
                {
                    var spellingCultures = DictionaryProvider.SpellingCultures;
                    var helper = new DictionariesBackupRestoreHelper(DictionariesStorage.Default);
                    helper.RestoreSpellingDictionaries(spellingCultures);
                }
                catch (Exception ex)
                {
                    EventTracer.TraceData(TraceEventType.Error, 0, ex);
                }

                CheckDatabase();

                LoadSettings(Settings.Default);
            }
            finally
            {
                lock (EventTracer.SyncRoot)
                {
                    string message = string.Format("{0}.Initialize()", this);
                }
            }
        }

        /// <summary>
        /// Stops active notifications, then rebuilds the sound map and the category filter from the
        /// groups in settings. For example, with client groups a and b, operator group c, sounds
        /// on, client sounds on and operator sounds off, the map is a and b to the client sound and
        /// c to the operator sound, and the filter holds only a and b.
        /// </summary>
        internal void LoadSettings(Settings settings)
        {
            string message = string.Format("{0}: Инициализация свойств объекта значениями из настроек приложения", this);

            Initialized = false;
            try
            {
                NotificationManager.StopAllNotifications();
                SoundNotificator.Sounds.Clear();
                foreach (var clientGroup in Settings.Default.ClientGroups)
                {
                    SoundNotificator.Sounds.Add(clientGroup, Settings.Default.SoundUriClientsMessages);
                }
                foreach (var operatorGroup in Settings.Default.OperatorGroups)
                {
                    SoundNotificator.Sounds.Add(operatorGroup, Settings.Default.SoundUriOperatorsMessages);
                }

                var filter = new CategoryFilter();
                
                if (Settings.Default.UseSoundNotifications)
                {
                    if (Settings.Default.NotifyOnClientsMessages)
                    {
                        foreach (var clientGroup in Settings.Default.ClientGroups)
                        {
                            filter.Categories.Add(clientGroup);
                        }
                    }
                    if (Settings.Default.NotifyOnOperatorsMessages)
                    {
                        foreach (var operatorGroup in Settings.Default.OperatorGroups)
                        {
                            filter.Categories.Add(operatorGroup);
                        }
                    }
                }

                SoundNotificator.Filter = filter;

                if (WindowNotificator != null)
                {
                    Media.WindowNotificator.LoadSettings(WindowNotificator, Settings.Default);
                }

                // The timeout is assigned before the flag, so when the flag's setter restarts the
                // idle timer the new timeout is already in place. The idle switch is on exactly
                // when the timeout is positive.
                ChangeOperatorStatusOnIdleTimeout = settings.ChangeOperatorStatusOnIdleTimeout;
                ChangeOperatorStatusOnIdle = settings.ChangeOperatorStatusOnIdleTimeout > TimeSpan.Zero;
                RequestSiteListInterval = settings.RequestSiteListInterval;

                DialogChatStateManager.StatePausedTimeout = settings.ChatStatePausedTimeout;
                DialogChatStateManager.StateActiveTimeout = settings.ChatStateActiveTimeout;
                DialogChatStateManager.StateInactiveTimeout = settings.ChatStateInactiveTimeout;

                NotificationsViewer.Dock = settings.NotificationsDock;
            }
            finally
            {
                Initialized = true;
            }
        }

        public object SyncRoot { get; set; }

        /// <summary>
        /// Change events for this property are deferred while the main window is hidden, and every
        /// change recomputes whether update invitations may be shown.
        /// </summary>
        public ContactData AuthorizedContact
        {
            get { return _AuthorizedContact; }
            private set
            {
                if (value == _AuthorizedContact)
                    return;

                PreparePropertyChangingEvent("AuthorizedContact");
                _AuthorizedContact = value;
                PreparePropertyChangedEvent("AuthorizedContact");

                UpdateNotificationShowing();
            }
        }

        public ContactData SystemContact
        {
            get { return _SystemContact; }
        }

        public AliasProvider<string> ContactAliasProvider
        {
            get { return _ContactAliasProvider; }
        }
        #endregion Properties

        #region Dialog Methods

        /// <summary>
        /// Закрыть все уведомления для заданного диалога
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="force"></param>
        public void CloseNotifications(DialogData dialog, bool force = false)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException("dialog");
            }

            var wnds = from wnd in NotificationsViewer.Windows where (wnd.Dialog == dialog) select wnd;
            foreach (var wnd in wnds)
            {
                if (force)
                {
                    wnd.Close();
                }
                else
                {
                    wnd.Mode = NotificationWindowMode.End;
                }
            }
        }

        /// <summary>
        /// Closes every notification window, whichever dialog it belongs to. Logout calls it.
        /// </summary>
        public void CloseNotifications()
        {
            var wnds = from wnd in NotificationsViewer.Windows select wnd;
            foreach (var wnd in wnds)
            {
                wnd.Close();
            }
        }

        /// <summary>
        /// Prepares the dialog for closing without forcing its notifications shut, and saves a
        /// clone of it. A pool thread then waits for the timeout. For example, with a 30-second
        /// timeout the thread sleeps 30 s. If cancellation was requested by then, the task ends by
        /// throwing TaskCanceledException. Otherwise the dialog's notifications are closed and the
        /// dialog is removed on the UI thread. The returned task is also stored on the dialog.
        /// </summary>
        public Task CloseDialogPending(DialogData dialog, TimeSpan timeout, bool notify = true)
        {
            PrepareDialogClosing(dialog, notify, false);
            DataProviderFactory.Instance.NewProvider().UpdateDialog((DialogData)dialog.Clone());
            dialog.ClosePendingCancellation = false;

           return dialog.ClosePendingTask = Task.Factory.StartNew( state =>
                 {
                     Thread.Sleep((int)timeout.TotalMilliseconds);
                     if (((DialogData)state).ClosePendingCancellation)
                     {
                         throw new TaskCanceledException();
                     }
                     _syncContext.Post(s =>
                         {
                             var stateDialog = (DialogData) s;
                             CloseNotifications(stateDialog, true);
                             DialogsManager.Instance.RemoveDialog(stateDialog);
                         }, state);
                 }, dialog);
        }

        /// <summary>
        /// Sets the cancellation flag when a pending close task exists and is not already
        /// cancelled, and returns true in that case. The flag is read only when the sleep ends, and
        /// the End time set while preparing the close is not cleared.
        /// </summary>
        public bool CancelCloseDialogPending(DialogData dialog)
        {
            if (dialog.ClosePendingTask != null && !dialog.ClosePendingTask.IsCanceled)
            {
                return dialog.ClosePendingCancellation = true;
            }

            return false;
        }

        /// <summary>
        /// Prepares the dialog with forced notification closing and removes it from DialogsManager
        /// at once. Throws ArgumentNullException for a null dialog.
        /// </summary>
        public void CloseDialog(DialogData dialog, bool notify = true)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException("dialog");
            }

            PrepareDialogClosing(dialog, notify, true);
            DialogsManager.Instance.RemoveDialog(dialog);
        }

        /// <summary>
        /// Подготавливает клиентский диалог к закрытию. Закрывает уведомления, прекращает обработку истории сообщений диалога,
        /// отправляет данные о завершении диалога и др.
        /// Не вызывает закрытие диалога
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="notify"></param>
        /// <param name="force_close_notifications"></param>
        private void PrepareDialogClosing(DialogData dialog, bool notify, bool force_close_notifications)
        {
            // Order: notifications first, then any running history download, then End is stamped
            // with local time. The dialog id and a contact clone are taken before the task starts,
            // so the end command refers to the dialog as it was at closing time.
            CloseNotifications(dialog, force_close_notifications);
            CancelDialogHistoryReceiving(dialog);
            dialog.End = DateTime.Now;
            if (notify)
            {
                var dialog_id = dialog.Id;
                var contact = (Communication.Data.ContactData) ((Communication.Data.ContactData) dialog.Contact).Clone();
                Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(CommandBuilder.EndDialogCommand(dialog_id,
                                                              contact,
                                                              (Communication.Data.ContactData) s))
                                          , AuthorizedContact.Clone());
            }
        }

        private void CancelDialogHistoryReceiving(DialogData dialog)
        {
            if (dialog.HistoryReceiving)
            {
                dialog.CancelHistoryReceiving();
            }
        }

        /// <summary>
        /// Prepares every dialog for closing. Only client dialogs queue an end-dialog command; the
        /// others are closed locally.
        /// </summary>
        private void PrepareDialogsClosing()
        {
            foreach (DialogData dialog in DialogsManager.Instance.Dialogs)
            {
                var is_client = ContactsManager.IsClient(dialog.Contact);
                PrepareDialogClosing(dialog, is_client, true);
            }
        }

        #endregion Closing Methods

        #region Shutdown Methods

        /// <summary>
        /// Adds a warning about open dialogs when any dialog is opened and not closed. The default
        /// button is No. Returns true only when the operator confirmed and shutdown has begun.
        /// </summary>
        public bool AskAndShutdown()
        {
            string message = Properties.Resources.Message_ShutdownApplicationQuestion;
            if (DialogsManager.Instance.Dialogs.Any(e => e.IsOpened && !e.IsClosed))
            {
                message += Environment.NewLine + Properties.Resources.Message_AllOpenDialogsWillBeClosed;
            }

            var result = Tools.ShowMessage(message, Tools.AssemblyProduct, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (result != MessageBoxResult.Yes)
            {
                return false;
            }

            Shutdown();

            return true;
        }

        /// <summary>
        /// Ignored when shutdown is already running. A downloaded update is applied, with false,
        /// before the shutdown sequence starts.
        /// </summary>
        public void Shutdown()
        {
            if (IsShuttingDown)
            {
                return;
            }

            if (Settings.Default.ReadyToUpdate)
            {
                AppUpdateController.ApplyUpdate(false);
            }

            BeginShutdown(true);
        }

        /// <summary>
        /// Sets the flag, hides the windows and cancels DB tasks on the calling thread. The rest
        /// runs on a pool thread, because ShuttingDown uses Send to run work on the UI thread, and
        /// that would block if the UI thread were the one waiting.
        /// </summary>
        private void BeginShutdown(bool close_dialogs)
        {
            IsShuttingDown = true;
            ShowAllWindows(false);

            DbTaskManager.CancelTasks();

            Task.Factory.StartNew(() => ShuttingDown(close_dialogs));
        }

        /// <summary>
        /// Shuts down step by step. The updater is deactivated first. If authorized, the session is
        /// reset on the UI thread, keeping the saved credentials, and the loop below polls every
        /// 250 ms until authorization ends. Then pending outgoing data is flushed, the connection
        /// dropped, DB tasks awaited, the database deleted and the dictionaries backed up. The
        /// final step runs on the UI thread.
        /// </summary>
        private void ShuttingDown(bool close_dialogs)
        {
            try
            {
                AppUpdateController.Deactivate();
            }
            catch(Exception ex)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
            }

            if (ComManager.Instance.Authorized)
            {
                _syncContext.Send(state =>
                                  {
                                      ResetAuthorization(false, close_dialogs);
                                      ComManager.Instance.Block();
                                  }, null);

                // The loop has no timeout: it ends only when ComManager reports that it is no
                // longer authorized.
                while (ComManager.Instance.Authorized)
                {
                    Thread.Sleep(250);
                }
            }

            // отправка несохраненных в модуле конечного автомата данных
            ComManager.Instance.WaitForSendAll();

            ComManager.Instance.Disconnect(null);

            Stopwatch stopwatch = null;
            Instance.DbTaskManager.WaitAllTasks();
            string message = string.Format("Ожидание завершения всех задач, выполняющих запрос к БД...{0} мсек", stopwatch != null ? stopwatch.ElapsedMilliseconds.ToString() : "?");
            DeleteDatabase();

            try
            {
                var spellingCultures = DictionaryProvider.SpellingCultures;
                var helper = new DictionariesBackupRestoreHelper(DictionariesStorage.Default);
                helper.BackupSpellingDictionaries(spellingCultures);
            }
            catch (Exception ex)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
            }
            _syncContext.Send(state => DoShutdown(), null);
        }

        /// <summary>
        /// Releases the data provider factory and the dictionary provider before the application
        /// exits. The dictionaries were already backed up in ShuttingDown.
        /// </summary>
        private void DoShutdown()
        {
            // освобождение ресурсов менеджера БД
            DataProviderFactory.Instance.Dispose();

            // освобождение ресурсов словарей
            DictionaryProvider.Instance.Dispose();

            // завершение работы приложения
            string message = string.Format("Подготовка к завершению работы приложения завершена. Продолжительность составила: {0} мсек", _shutingDownStopWatch != null ? _shutingDownStopWatch.ElapsedMilliseconds.ToString() : "?");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Applies a downloaded update with true when one is ready. Otherwise a new process is
        /// started from the executing assembly's location. Shutdown then begins with close_dialogs
        /// false.
        /// </summary>
        public void Restart()
        {
            if (Settings.Default.ReadyToUpdate)
            {
                AppUpdateController.ApplyUpdate(true);
            }
            else
            {
                Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }

            BeginShutdown(false);
        }

        #endregion Shutdown Methods

        #region Message processing

        /// <summary>
        /// Builds the outgoing entity from clones of the contact and the operator and queues it on
        /// a task. When DialogsManager accepts it, the entity is also added to the dialog locally,
        /// with its last message marked not sent, and the contact's composing indicator is moved to
        /// the end. The entity is returned in every case.
        /// </summary>
        public EntityData SendMessage(DialogData dialog, string text)
        {
            var entity = CommandBuilder.OutgoingMessage(dialog.Id,
                                                (Communication.Data.ContactData) ((Communication.Data.ContactData) dialog.Contact).Clone(),
                                                text, 
                                                (ContactData) AuthorizedContact.Clone()
                                                );

            // отправляем все данные, которые уже есть в очереди, с самого начала (а только потом - сообщение диалога)
            Task.Factory.StartNew(() => ComManager.Instance.AddToQueue(entity));

            if (DialogsManager.CanAddToDialog(entity, dialog))
            {
                DialogsManager.Instance.AddData(dialog, entity);
                dialog.Messages.Last().Sent = false;
                dialog.MakeContactComposingMessageLast();
            }
            return entity;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null dialog and otherwise delegates to the collection
        /// overload with a one-element array.
        /// </summary>
        public void SendWaitingMessages(DialogData dialog)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException();
            }

            SendWaitingMessages(new[] { dialog });
        }

        /// <summary>
        /// For each dialog, the entities of messages still marked not sent are cloned on the
        /// calling thread. One task per dialog then queues them in message order. Throws
        /// ArgumentNullException when the collection is null.
        /// </summary>
        public void SendWaitingMessages(IEnumerable<DialogData> dialogs)
        {
            if (dialogs == null)
            {
                throw new ArgumentNullException();
            }

            foreach (DialogData dialog in dialogs)
            {
                var messages = from item in dialog.Messages where (item.Sent == false) select item.Entity;
                var queueEntities = new List<EntityData>();
                foreach (var msg in messages)
                {
                    queueEntities.Add((EntityData)msg.Clone());
                }

                Task.Factory.StartNew(s =>
                {
                    var comManager = ComManager.Instance;
                    var entities = (List<EntityData>) s;
                    foreach(var entityData in entities)
                    {
                        comManager.AddToQueue(entityData);
                    }
                }, queueEntities);
            }
        }

        #endregion Message processing

        #region Personal Cabinet

        public PersonalCabinet PersonalCabinet { get; private set; }

        /// <summary>
        /// The cabinet is created and subscribed once. While it is still in the Created state it
        /// takes the login and password from the authorization window, so that window must exist at
        /// that point. Every call then opens it.
        /// </summary>
        public void OpenPersonalCabinet()
        {
            if (PersonalCabinet == null)
            {
                PersonalCabinet = CreatePersonalCabinet();
                Subscribe(PersonalCabinet);
            }
            
            if (PersonalCabinet.State == PersonalCabinet.StateType.Created)
            {
                PersonalCabinet.UserName = AuthorizationWindow.Login;
                PersonalCabinet.Password = AuthorizationWindow.Password;
            }
            
            PersonalCabinet.Open();
        }

        /// <summary>
        /// The cabinet opens in the default browser at the address given in settings.
        /// </summary>
        private PersonalCabinet CreatePersonalCabinet()
        {
            return new DefaultBrowserPersonalCabinet
                       {
                           Uri = Settings.Default.PersonalCabinetUri,
                       };
        }

        #endregion Personal Cabinet

    }
}
