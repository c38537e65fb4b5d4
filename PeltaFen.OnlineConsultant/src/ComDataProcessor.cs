/*
 * Routes data arriving from the server into the chat client's contact, dialog, notification and
 * storage state, and marks outgoing messages as delivered. ProcessReceivedData first binds every
 * entity that is not command or system data to a contact, a sender and a dialog through
 * ContactsManager and DialogsManager and stores it in that dialog. HandleReceivedData then picks a
 * handler by the entity's exact runtime type. Handlers read and change the shared singletons
 * (ContactsManager, DialogsManager, ComManager, DataProviderFactory) and the AppManager given to
 * the constructor, and several of them queue follow-up commands on background tasks using a clone
 * of the authorized contact. Messages that failed with ExecutionFailed are rebuilt and queued
 * again, and ProcessSentData later flags their container as sent.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Properties;
using PeltaFen.OnlineConsultant.UI.ViewModels;
using PeltaFen.OnlineConsultant.UI.Windows;
using PeltaFen.Media.Notifications;
using ContactData = PeltaFen.OnlineConsultant.Communication.Data.ContactData;


namespace PeltaFen.OnlineConsultant
{    
    /// <summary>
    /// Представление методов обработки входящих и исходящих данных.
    /// </summary>
    internal class ComDataProcessor
    {
        //
        // Внутренние поля ComDataProcessor
        //

        private readonly AppManager _appManager; // ссылка на контроллер приложения


        //
        // Конструкторы ComDataProcessor
        //

        #region ComDataProcessor()...

        /// <summary>
        /// Конструктор представления обработки входящих и исходящих данных, связанный с контроллером приложения.
        /// </summary>
        /// <param name="appManager">Контроллер приложения.</param>
        public ComDataProcessor(AppManager appManager)
        {
            // Every property and most handlers go through _appManager, so a null controller is
            // rejected here rather than failing on first use.
            if (appManager == null) throw new ArgumentNullException();
            _appManager = appManager;
        }

        #endregion // ComDataProcessor()...


        //
        // Свойства ComDataProcessor
        //

        #region Свойства...

        /// <summary>
        /// Получить ссылку на главное окно чата
        /// </summary>
        private MainWindow MainWindow
        {
            // Read through the controller on each access, so handlers always see the controller's
            // current window, notification manager and filter model.
            get { return _appManager.MainWindow; }
        }

        /// <summary>
        /// Получить ссылку на менеджер окон оповещений
        /// </summary>
        private NotificationManager NotificationManager
        {
            get { return _appManager.NotificationManager; }
        }

        /// <summary>
        /// Получить ссылку на модель представления фильтров отображаемых контактов/посетителей
        /// </summary>
        private VisitorsFilterViewModel VisitorsFilterViewModel
        {
            get { return _appManager.VisitorsFilterViewModel; }
        }

        #endregion  // Свойства...


        //
        // Методы ComDataProcessor
        //

        #region Методы...

        /// <summary>
        /// Процессинг данных полученных с сервера ответов на команды и рассылок.
        /// </summary>
        /// <param name="entity">Полученные с сервера данные.</param>
        public void ProcessReceivedData(EntityData entity)
        {
            string prefix = String.Format("{0}.ProcessReceivedData({1})", GetType(), typeof(EntityData));
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(prefix);
            sb.AppendLine("--- Аргументы метода ---");
            sb.Append(entity.ToString());
            Stopwatch sw = null;
            // Command and system data skip contact and dialog binding and go straight to the type
            // dispatch below.
            if (!(entity is CommandData) && !(entity is SystemData))
            {
                DialogsManager dm = DialogsManager.Instance;
                // The && short-circuits: BindSender runs only when BindContact succeeded, and
                // bound is true only when both succeed.
                var bound = ContactsManager.Instance.BindContact(entity)&& ContactsManager.Instance.BindSender(entity); // привязать контакт/отправитель
                if (!bound) Trace.TraceWarning("Данные с идентификатором ID='{0}' не привязаны к контакту", entity.Id);
                DialogData dialog = null;
                if (bound)
                {
                    // A redirect whose result is NotFinished is the opening offer of a
                    // redirection; it is not bound to a dialog here, so dialog stays null and
                    // HandleRedirectDialogDataReceived finds or creates the dialog and adds the
                    // entity itself.
                    var cmd = entity as RedirectDialogData; // попытка интерпретировать данные как переадресацию диалога продолжающегося типа
                    var isBeginRedirectDialog = cmd != null && cmd.Result == CommandResultType.NotFinished;
                    if (!isBeginRedirectDialog)
                    {
                        bound = dm.BindToDialog(entity, out dialog); // привязать диалог
                        if (!bound) Trace.TraceWarning("Данные с идентификатором ID='{0}' не привязаны к диалогу", entity.Id);
                    }
                }
                // Entities with an error are never stored in a dialog; for unbound data dialog is
                // still null when CanAddToDialog decides.
                if (!entity.HasError && DialogsManager.CanAddToDialog(entity, dialog))
                {
                    dm.AddData(dialog, entity, true); // добавить данные в диалог
                }
            }
            // Dispatch runs for every entity, including ones that failed to bind or carry an
            // error, so each handler does its own HasError check.
            HandleReceivedData(entity); // обработать полученные данные

            sb.Clear();
            sb.Append(prefix);
            if (sw != null) sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Обработка данных полученных с сервера ответов на команды и рассылок.
        /// </summary>
        /// <param name="entity">Полученные с сервера данные.</param>
        private void HandleReceivedData(EntityData entity)
        {
            // Matching uses the exact runtime type, so an entity whose type is not listed, or is
            // derived from a listed type, matches no branch and is ignored.
            Type type = entity.GetType();
            if (type == typeof(ClientData))
            {
                HandleClientDataReceived((ClientData)entity);
            }
            else if (type == typeof(MessageData))
            {
                HandleMessageDataReceived((MessageData)entity);
            }
            else if (type == typeof(RedirectDialogData))
            {
                HandleRedirectDialogDataReceived((RedirectDialogData)entity);
            }
            else if (type == typeof(CancelRedirectDialogNotificationData))
            {
                HandleCancelRedirectDialogNotificationDataReceived((CancelRedirectDialogNotificationData)entity);
            }
            else if (type == typeof(PresenceData))
            {
                HandlePresenceData((PresenceData)entity);
            }
            else if (type == typeof (BeginDialogNotificationData))
            {
                // The cast selects the HandleNotificationData overload at compile time; each
                // notification kind has its own overload below.
                HandleNotificationData((BeginDialogNotificationData) entity);
            }
            else if (type == typeof(EndDialogNotificationData))
            {
                HandleNotificationData((EndDialogNotificationData)entity);
            }
            else if (type == typeof(ViewChangedNotificationData))
            {
                HandleNotificationData((ViewChangedNotificationData)entity);
            }
            else if (type == typeof(SiteListData))
            {
                HandleSiteListData((SiteListData)entity);
            }
            else if (type == typeof(ModifyContactListData))
            {
                HandleModifyContactListData((ModifyContactListData)entity);
            }
            else if (type == typeof(ContactListData))
            {
                HandleContactListData((ContactListData)entity);
            }
            else if (type == typeof(IgnoreDialogData))
            {
                HandleIgnoreDialogReceived((IgnoreDialogData)entity);
            }
            else if (type == typeof(DialogsData))
            {
                HandleDialogsDataReceived((DialogsData)entity);
            }
            else if (type == typeof(VisitorListData))
            {
                HandleVisitorListDataReceived((VisitorListData)entity);
            }
            else if (type == typeof(PersonalData))
            {
                HandlePersonalData((PersonalData)entity);
            }
            else if (type == typeof(ChatStateNotificationData))
            {
                HandleNotificationData((ChatStateNotificationData)entity);
            }
            else if (type == typeof(ComposingNotificationData))
            {
                HandleNotificationData((ComposingNotificationData)entity);
            }
        }

        /// <summary>
        /// Обработка данных о профиле текущего оператора.
        /// </summary>
        /// <param name="data">Данные о профиле текущего оператора.</param>
        private void HandlePersonalData(PersonalData data)
        {
            // Profile data is ignored when no operator is logged in.
            if (_appManager.AuthorizedContact == null) return;
            if (data.HasError)
            {
                // Only ExecutionFailed is retried; any other error is dropped without a new
                // request.
                if (data.Error.Type == ErrorType.ExecutionFailed)
                {
                    // The retry waits Request_RepeateInterval on a background task, and the
                    // contact clone taken now is passed as the task state for building the new
                    // request.
                    Task.Factory.StartNew(s =>
                    {
                        Thread.Sleep(Settings.Default.Request_RepeateInterval);
                        ComManager.Instance.AddToQueue(CommandBuilder.PersonalDataRequest((ContactData)s));
                    }, (ContactData)_appManager.AuthorizedContact.Clone());
                }
            }
            else if (data.Contact.Id == _appManager.AuthorizedContact.Id)
            {
                // Only the nickname from the operator's own profile is applied; profile data for
                // any other contact id is ignored.
                _appManager.AuthorizedContact.Name = data.Nickname;
            }
        }

        /// <summary>
        /// Обработка данных используемых для обновления контактов с указанными коды, или добавления если контакты не существуют.
        /// </summary>
        /// <param name="data">Данные используемые для обновления контактов с указанными коды, или добавления если контакты не существуют.</param>
        private void HandleContactListData(ContactListData data)
        {
            if (data.HasError)
            {
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, data, data.ErrorMsg);
                return;
            }

            var contactsManager = ContactsManager.Instance;
            // Items whose Id already exists in the contact list (compared with ComparerById) are
            // updated. Example: incoming ids 1, 2, 3 with only 1 known gives one update for 1 and
            // an add for 2 and 3.
            var exists = data.Items.Where(item => contactsManager.Contacts.Contains(item, ContactData.ComparerById.Instance)).ToArray();
            if (exists.Length > 0)
            {
                contactsManager.UpdateContact(exists);
            }
            // This query checks the list again after the update above, and picks the items that
            // are still not present.
            var added = data.Items.Where(item => !contactsManager.Contacts.Contains(item, ContactData.ComparerById.Instance)).ToArray();
            if (added.Length > 0)
            {
                contactsManager.AddContact(added);
            }

            // Once the list is processed, the operator's current presence is sent to the server
            // again on a background task, if an operator is logged in.
            if (_appManager.AuthorizedContact != null)
            {
                var presence = _appManager.AuthorizedContact.Presence;
                Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(
                    CommandBuilder.UpdatePresenceCommand(presence, (ContactData) s)),
                    (ContactData)_appManager.AuthorizedContact.Clone());
            }
        }

        /// <summary>
        /// Обработка данных по добавлению, обновлению и удалению контактов в списке контактов пользователя.
        /// </summary>
        /// <param name="data">Данные по добавлению, обновлению и удалению контактов в списке контактов пользователя.</param>
        private void HandleModifyContactListData(ModifyContactListData data)
        {
            if (data.HasError)
            {
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, data, data.ErrorMsg);
                return;
            }

            var contactsManager = ContactsManager.Instance;
            // Action values other than the three handled cases change nothing.
            switch (data.Action)
            {
                case ContactListActionType.AddItems:
                    foreach (ContactListItemData info in data.Items)
                    {
                        contactsManager.AddContact(info);
                    }
                    break;
                case  ContactListActionType.UpdateItems:
                    foreach (var info in data.Items)
                    {
                        // Updates are treated as upserts: an id that is not yet in the contact
                        // list is added instead.
                        if (contactsManager.Contains(info.Id)) contactsManager.UpdateContact(info);
                        else contactsManager.AddContact(info);
                    }
                    break;
                case ContactListActionType.DeleteItems:
                    foreach (var info in data.Items)
                    {
                        // Contacts whose groups forbid closing dialogs are skipped completely:
                        // their dialogs stay open and the contact stays in the list.
                        var isLocked = DialogsManager.Instance.MustDisableCloseDialogFor(info.Groups);
                        if (isLocked) continue;

                        var hasClosedDialog = false;
                        // ToArray fixes the list of dialogs before any of them is closed inside
                        // the loop.
                        var dialogs = DialogsManager.Instance.FindDialogsForContact(info.Id).ToArray();
                        foreach (var dialog in dialogs)
                        {
                            if (!dialog.IsClosed)
                            {
                                _appManager.CloseDialog(dialog, false);
                            }
                            else hasClosedDialog = true;
                        }
                        // The contact is removed only when none of its dialogs was already closed.
                        // Example: dialogs [open, open] are both closed and the contact is
                        // removed; with [open, closed] the open one is closed but the contact is
                        // kept.
                        if (!hasClosedDialog) contactsManager.RemoveContact(info.Id);
                    }
                    break;
            }
    
        }

        /// <summary>
        /// Обработка данных уведомления о начале диалога.
        /// </summary>
        /// <param name="entity">Данные уведомления о начале диалога.</param>
        private void HandleNotificationData(BeginDialogNotificationData entity)
        {
            DialogData dialog = DialogsManager.Instance.FindDialogById(entity.DialogId);
            // Notifications for unknown dialogs, or for dialogs that are already opened, are
            // ignored.
            if (dialog == null || dialog.IsOpened) return;
            if (entity.HasError)
            {
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                // Only a session error ends the dialog, through CloseDialogAbnormal; other errors
                // leave it unchanged.
                if (entity.Error.Type == ErrorType.Session) CloseDialogAbnormal(dialog);
            }
            else
            {
                // A dialog counts as redirected when any of its messages has the exact type
                // RedirectDialogData.
                var redirected = dialog.Messages.Where(item => item.Entity.GetType() == typeof(RedirectDialogData));
                var isRedirected = redirected.FirstOrDefault() != null;
                // The start time is stored, persisted through a new data provider, and then shown
                // by refreshing the dialogs view.
                dialog.Begin = entity.Created;
                DataProviderFactory.Instance.NewProvider().UpdateDialog(dialog);
                DialogsManager.Instance.UpdateDialogsView();
                // Only a redirected dialog requests the history of this dialog and the history
                // info for all dialogs at this point.
                if (isRedirected)
                {
                    dialog.RequestHistoryForThisDialog(_appManager.AuthorizedContact);
                    dialog.RequestHistoryInfoByAllDialogs(_appManager.AuthorizedContact);
                }
            }
        }

        /// <summary>
        /// Обработка данных уведомления о окончании диалога.
        /// </summary>
        /// <param name="entity">Данные уведомления о окончании диалога.</param>
        private void HandleNotificationData(EndDialogNotificationData entity)
        {
            DialogData dialog = DialogsManager.Instance.FindDialogById(entity.DialogId);
            // End notifications for unknown dialogs are dropped.
            if (dialog == null) return;
            if (entity.HasError)
            {
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                // Only a session error closes the dialog abnormally; other errors keep it as it
                // is.
                if (entity.Error.Type == ErrorType.Session) CloseDialogAbnormal(dialog);
            }
            else
            {
                if (!dialog.IsOpened)
                {
                    // A dialog that was never opened, such as a pending invitation, loses its
                    // unread count and is closed at once.
                    dialog.UnreadedMessages = 0;
                    _appManager.CloseDialog(dialog, false);
                }
                else if (Settings.Default.AutoHideClosedDialogTimeout == TimeSpan.Zero)
                {
                    // A zero auto-hide timeout means an opened dialog is closed immediately.
                    _appManager.CloseDialog(dialog, false);
                }
                else
                {
                    // Otherwise the close is scheduled after the timeout, so the finished dialog
                    // stays visible for a while. Example: a 30-second setting keeps it shown for
                    // 30 seconds.
                    _appManager.CloseDialogPending(dialog, Settings.Default.AutoHideClosedDialogTimeout, false);
                }
            }
        }
        /// <summary>
        /// Обработка данных уведомления о просмотре сайта.
        /// </summary>
        /// <param name="entity">Данные уведомления о просмотре сайта.</param>
        private void HandleNotificationData(ViewChangedNotificationData entity)
        {
            DialogData dialog = DialogsManager.Instance.FindDialogById(entity.DialogId);
            // Page updates for unknown dialogs are dropped.
            if (dialog == null) return;
            dialog.Info.PageName = entity.Page; // обновить информацию о последнем просмотренном сайте
            dialog.Info.PageUri = entity.Source;
            DataProviderFactory.Instance.NewProvider().UpdateDialog(dialog); // обновить в БД
        }
        /// <summary>
        /// Распознавание переадресации диалога.
        /// </summary>
        /// <param name="entity">Запрос переадресации диалога.</param>
        private void HandleRedirectDialogDataReceived(RedirectDialogData entity)
        {
            // Presence is read from AuthorizedContact without a null check, so this handler
            // expects a logged-in operator; while that operator is Unavailable, redirect offers
            // are dropped.
            if (_appManager.AuthorizedContact.Presence == ContactPresenceType.Unavailable) return;
            if (!ContactsManager.Instance.Contains(entity.Contact.Id)) // убедиться, что контакт-обработчик в папке контактов
            {
                lock (EventTracer.SyncRoot)
                {
                    Trace.TraceWarning("{0}: Контакт '{1}' ассоциированный с командой '{2}' отсутствует в папке контактов и не обрабатывается",
                        this, entity.Contact, entity);
                }
                return;
            }

            // Only an error-free NotFinished result is an active redirect offer; any other result
            // or any error is only traced.
            if (entity.HasError || entity.Result != CommandResultType.NotFinished)
            {
                var msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                Trace.TraceError(msg);
            }
            else
            {
                DialogsManager dm = DialogsManager.Instance;
                DialogData dialog = dm.FindDialogById(entity.DialogId);
                if (dialog != null)
                {
                    if (!dialog.IsOpened && !dialog.IsClosed) // если в ожидании
                    {
                        // For a dialog that is still pending, only the invitation is shown again;
                        // the contact and alias steps below are skipped.
                        ShowRedirectDialogInvitation(entity, dialog);
                        return;
                    }
                    if (dialog.IsClosed)
                    {
                        // A closed dialog with the same id has its pending close cancelled and is
                        // closed now; setting it to null makes a fresh dialog be created below.
                        _appManager.CancelCloseDialogPending(dialog);
                        _appManager.CloseDialog(dialog, false);
                        dialog = null;
                    }
                }
                // Without client contact data no dialog is created, and the call at the end then
                // shows no new window.
                if (entity.Client != null && entity.Client.Contact != null)
                {
                    var contactId = entity.Client.Contact.Id;
                    // An alias already stored for the client is kept; only a missing one is set
                    // from the client's info name.
                    if (!_appManager.ContactAliasProvider.AliasExist(contactId))
                    {
                        _appManager.ContactAliasProvider.SetAlias(contactId, entity.Client.Info.Name);
                    }
                    var cm = ContactsManager.Instance;
                    if (cm.Contains(contactId))
                    {
                        // An existing contact object replaces the incoming one, so the dialog
                        // refers to the instance held by ContactsManager.
                        entity.Client.Contact = cm[contactId];
                    }
                    else
                    {
                        // An unknown client is added as a new contact in the groups listed in the
                        // ClientGroups setting.
                        var item = ContactsManager.NewContact(entity.Client.Contact.Id, entity.Client.Info.Name,
                            Settings.Default.ClientGroups.Cast<string>());
                        cm.AddContact(item);
                        entity.Client.Contact = item;
                    }
                    if (dialog == null)
                    {
                        dialog = DialogsManager.NewDialog(entity.Client, true);
                        var contact = dialog.Contact;
                        // The dialog alias is the stored alias when one exists, otherwise the
                        // contact name.
                        dialog.Alias = AppManager.Instance.ContactAliasProvider.AliasExist(contact.Id) ? AppManager.Instance.ContactAliasProvider[contact.Id] : contact.Name;
                        dm.AddDialog(dialog);
                        dialog.ChatState = ChatStateType.Active;
                    }
                    // The redirect entity is added here because ProcessReceivedData did not bind
                    // NotFinished redirects to a dialog.
                    dm.AddData(entity);
                }
                ShowRedirectDialogInvitation(entity, dialog);
            }
        }

        /// <summary>
        /// Распознавание отказа о переадресации диалога.
        /// </summary>
        /// <param name="entity">Запрос переадресации диалога.</param>
        private void HandleCancelRedirectDialogNotificationDataReceived(CancelRedirectDialogNotificationData entity)
        {
            if (entity.HasError)
            {
                var msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                Trace.TraceError(msg);
                return;
            }
            // Refusals tied to a contact that is not in the contact list are traced and ignored.
            if (!ContactsManager.Instance.Contains(entity.Contact.Id)) // убедиться, что контакт-обработчик в папке контактов
            {
                lock (EventTracer.SyncRoot)
                {
                    Trace.TraceWarning("{0}: Контакт '{1}' ассоциированный с командой '{2}' отсутствует в папке контактов и не обрабатывается",
                        this, entity.Contact, entity);
                }
                return;
            }
            //
            // обработать полученный отказа о переадресации диалога
            //
            DialogsManager dm = DialogsManager.Instance;
            DialogData dialog = dm.FindDialogById(entity.DialogId);
            // The refused dialog is closed at once, whatever its state; an unknown dialog id
            // changes nothing.
            if (dialog != null) _appManager.CloseDialog(dialog, false);
        }

        /// <summary>
        /// Распознавание сообщения.
        /// </summary>
        /// <param name="entity">Сообщение.</param>
        private void HandleMessageDataReceived(MessageData entity)
        {
            var dialog = DialogsManager.Instance.FindDialogById(entity.DialogId);
            // Messages for unknown or already closed dialogs are dropped.
            if (dialog == null || dialog.IsClosed) return;
            if (entity.HasError)
            {
                // An ExecutionFailed message is resent by HandleDiscardedMessage and returns
                // early, so it never reaches the session check below.
                if (HandleDiscardedMessage(entity)) return;
                
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                // A session error ends the dialog abnormally; other errors only skip notification.
                if (entity.Error.Type == ErrorType.Session) CloseDialogAbnormal(dialog);
            }
            else
            {
                // The contact's chat state becomes Active before the presence check, so it is
                // updated even while the operator is Unavailable.
                dialog.ContactChatState = ChatStateType.Active;
                if (_appManager.AuthorizedContact.Presence == ContactPresenceType.Unavailable) return;
                // No notification is raised when the dialog is selected in the main window and
                // that window is visible, not minimized, active and holding keyboard focus.
                if (dialog == MainWindow.SelectedDialog &&
                    MainWindow.WindowState != WindowState.Minimized && MainWindow.IsVisible &&
                    MainWindow.IsActive && MainWindow.IsKeyboardFocusWithin) return;
                // Windows are matched by dialog id, so at most one message notification window is
                // created per dialog.
                var notifications = _appManager.NotificationsViewer.Windows.Where(wnd => DialogData.ComparerById.Equals(wnd.Dialog, dialog));
                var notification = notifications.FirstOrDefault();
                if (notification == null)
                {
                    // ShowMessagesAt is the message's creation time.
                    var wnd = new DialogWindow { Dialog = dialog, ShowMessagesAt = entity.Created };
                    _appManager.InitNotificationWindow(wnd);
                    // The notification is keyed by the contact's first group, or null when it has
                    // none; the returned id is stored so Notification_Closed can stop it.
                    dialog.NotificationId = NotificationManager.Notify(dialog.Contact.HasGroups ? dialog.Contact.Groups.First() : null);
                    wnd.Closed += Notification_Closed;
                    _appManager.NotificationsViewer.AddWindowBeforeActive(wnd);
                }
            }
        }

        /// <summary>
        /// Распознавание сообщения-приглашения.
        /// </summary>
        /// <param name="entity">Сообщение-приглашения.</param>
        private void HandleClientDataReceived(ClientData entity)
        {
            // Invitations are dropped while the operator is Unavailable; a dialog id that already
            // exists gets no second invitation.
            if (_appManager.AuthorizedContact.Presence == ContactPresenceType.Unavailable) return;
            var dm = DialogsManager.Instance;
            var dialog = dm.FindDialogById(entity.DialogId);
            if (dialog == null)
            {
                dialog = BeginDialog(entity);
                ShowDialodInvitation(dialog, false);
            }
        }

        /// <summary>
        /// Updates the operator's own presence when the data is about them, then applies it to the
        /// contact list, and tells the server the chat state of that contact's dialog when
        /// ChatStateManager says a notification is needed.
        /// </summary>
        private void HandlePresenceData(PresenceData entity)
        {
            if (_appManager.AuthorizedContact != null &&
                entity.Contact.Id == _appManager.AuthorizedContact.Id)
            {
                _appManager.AuthorizedContact.Presence = entity.State;
            }
            ContactsManager.Instance.UpdateContact(entity);
            var dialog = DialogsManager.Instance.FindDialogForContact(entity.Contact.Id);
            if (ChatStateManager.NotificationNeeded(dialog))
            {
                // The id, a contact clone and the chat state are copied into locals before the
                // task starts, so the queued command uses values taken now rather than reading the
                // dialog later.
                var dialog_id = dialog.Id;
                var contact = (ContactData) dialog.Contact.Clone();
                var state = dialog.ChatState;
                Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(CommandBuilder.ChangeChatStateCommand(
                    dialog_id, contact, state, (ContactData)s)),
                    (ContactData)_appManager.AuthorizedContact.Clone());
            }
        }

        private void HandleSiteListData(SiteListData entity)
        {
            if (entity.HasError)
            {
                var msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                Trace.TraceError(msg);
                return;
            }
            else
            {
                var dp = DataProviderFactory.Instance.NewProvider();
                var siteIds = entity.Sites.Select(item => item.Id);
                // With at least one site and a logged-in operator, stored visitors are cleared and
                // one VisitorListRequest per site id is queued. Example: site ids 5 and 7 give two
                // requests, each with a one-element id array.
                if (siteIds.Count() > 0 && _appManager.AuthorizedContact != null)
                {
                    dp.ClearVisitors();
                    // A single contact clone is shared by all the requests queued in this loop.
                    var contact = (ContactData) _appManager.AuthorizedContact.Clone();
                    foreach (var id in siteIds)
                        ComManager.Instance.AddToQueue(CommandBuilder.VisitorListRequest(contact, new[] {id}));
                }
                if (VisitorsFilterViewModel.UpdateFilterRulesNeeded(entity.Sites))
                {
                    // The finally block makes sure EndUpdate runs even if UpdateFilterRules
                    // throws.
                    VisitorsFilterViewModel.BeginUpdate();
                    try { VisitorsFilterViewModel.UpdateFilterRules(entity.Sites); }
                    finally { VisitorsFilterViewModel.EndUpdate(); }
                }

                // The received site list is saved in every error-free case, including when it is
                // empty.
                dp.Save(entity.Sites);
            }
        }

        private void HandleIgnoreDialogReceived(IgnoreDialogData entity)
        {
            DialogData dialog = DialogsManager.Instance.FindDialogById(entity.DialogId);
            if (dialog == null) return;
            if (entity.HasError)
            {
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                Trace.TraceError(msg);
                if (entity.Error.Type == ErrorType.Session) CloseDialogAbnormal(dialog);
            }
            else
            {
                // An already opened dialog is left alone.
                if (dialog.IsOpened) return; // предположительно, диалог открыт с другого источника
                else if (!String.IsNullOrEmpty(entity.ErrorMsg))
                {
                    // An error text without HasError set makes the ignore request be sent again at
                    // once, with no delay.
                    var dialog_id = dialog.Id;
                    var contact = (ContactData) dialog.Contact.Clone();
                    Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(
                        CommandBuilder.IgnoreDialogRequest(dialog_id, contact, (ContactData)s)), 
                        (ContactData)_appManager.AuthorizedContact.Clone());
                }
                else
                {
                    switch (entity.Result)
                    {
                        case CommandResultType.Ok:
                            // A successful ignore closes the dialog.
                            _appManager.CloseDialog(dialog, false);
                            break;
                        case CommandResultType.NotSupported:
                            // When ignoring is not supported, an invitation window is shown in
                            // forced mode unless any window for this dialog (compared by
                            // reference) is already shown.
                            var notifications = _appManager.NotificationsViewer.Windows.Where(item => item.Dialog == dialog);
                            var notification = notifications.FirstOrDefault();
                            if (notification == null) ShowDialodInvitation(dialog, true);
                            break;
                        case CommandResultType.NotFinished:
                            // NotFinished sends the ignore request again; result values not listed
                            // here change nothing.
                            var dialog_id = dialog.Id;
                            var contact = (ContactData) dialog.Contact.Clone();
                            Task.Factory.StartNew(s => ComManager.Instance.AddToQueue(
                                CommandBuilder.IgnoreDialogRequest(dialog_id, contact, (ContactData)s)),
                                (ContactData)_appManager.AuthorizedContact.Clone());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Обработка данных о списке открытых диалогов.
        /// </summary>
        /// <param name="entity">Данные о списке открытых диалогов.</param>
        private void HandleDialogsDataReceived(DialogsData entity)
        {
            var contact = AppManager.Instance.AuthorizedContact;
            // Read from AppManager.Instance; without a logged-in operator the list is ignored.
            if (contact == null) return;
            // Any error ends processing; only ExecutionFailed first schedules a retry after
            // Request_RepeateInterval.
            if (entity.Error != null)
            {
                if (entity.Error.Type == ErrorType.ExecutionFailed)
                {
                    Task.Factory.StartNew(s => 
                    {
                        Thread.Sleep(Settings.Default.Request_RepeateInterval);
                        ComManager.Instance.AddToQueue(CommandBuilder.OpenDialogsRequest((ContactData)s));
                    }, (ContactData)_appManager.AuthorizedContact.Clone());
                }
                return;
            }
            // Dialogs the operator already had open are created with open set to true, so their
            // Begin is set, and they get no invitation; ids already known are skipped.
            foreach (var container in entity.OpenDialogs)
            {
                var dialog = DialogsManager.Instance.FindDialogById(container.DialogId); // найти диалог
                if (dialog == null)
                {
                    dialog = BeginDialog(container, true);

                    // сохранить информацию последней операции в истории для оператора
                    dialog.RequestHistoryForThisDialog(_appManager.AuthorizedContact);

                    // сохранить ид диалогов последней операции для последующего сравнения
                    dialog.RequestHistoryInfoByAllDialogs(_appManager.AuthorizedContact);
                }
            }
            // New dialogs are created without a begin time, request only their own history, and
            // each gets an invitation window; ids already known are skipped.
            foreach (var container in entity.NewDialogs)
            {
                var dialog = DialogsManager.Instance.FindDialogById(container.DialogId); // найти диалог
                if (dialog == null)
                {
                    dialog = BeginDialog(container, false);

                    // сохранить информацию последней операции в истории для оператора
                    dialog.RequestHistoryForThisDialog(_appManager.AuthorizedContact);

                    ShowDialodInvitation(dialog, false); // показать новое сообщение-приглашение
                }
            }
        }

        /// <summary>
        /// Обработка данных уведомления о наборе сообщения клиентом.
        /// </summary>
        /// <param name="entity">Данные уведомления о наборе сообщения клиентом.</param>
        private void HandleNotificationData(ChatStateNotificationData entity)
        {
            var dialog = DialogsManager.Instance.FindDialogById(entity.DialogId); // найти диалог
            if (dialog == null) return;
            if (entity.HasError) return;
            // The composing item is read before the state changes, so null here means no composing
            // item existed before this notification.
            var prev_composing = dialog.ContactComposingMessage;
            dialog.ContactChatState = entity.State;
            switch (dialog.ContactChatState)
            {
                case ChatStateType.Composing:
                case ChatStateType.Paused:
                    // The dialog scrolls to its end only when no composing item existed before,
                    // the dialog is selected in the main window, and it allows scrolling on new
                    // items.
                    if (prev_composing == null && MainWindow.SelectedDialog == dialog && MainWindow.SelectedDialog.CanScrollOnNewItem)
                    {
                        MainWindow.ScrollDialogToEnd();
                    }
                    break;
            }
        }

        /// <summary>
        /// Обработка данных уведомления о наборе сообщения.
        /// </summary>
        /// <param name="entity">Данные уведомления о наборе сообщения.</param>
        private void HandleNotificationData(ComposingNotificationData entity)
        {
            var dialog = DialogsManager.Instance.FindDialogById(entity.DialogId); // найти диалог
            if (dialog == null) return;
            if (entity.HasError) return;
            var composing_entity = dialog.ContactComposingMessage;
            // Text arrives only for a composing item that already exists; without one the update
            // is dropped. The cast expects that item's entity to be ComposingMessageData.
            if (composing_entity != null)
            {
                ((ComposingMessageData)composing_entity.Entity).Text = entity.Text;
            }
        }

        private void HandleVisitorListDataReceived(VisitorListData entity)
        {
            if (entity.HasError)
            {
                string msg = String.Format("{0}: Полученные данные '{1}' не обработаны, т.к. содержат ошибку '{2}'",
                    this, entity, entity.ErrorMsg);
                return;
            }
            // An empty visitor list is not saved.
            if (entity.Visitors.Any()) { DataProviderFactory.Instance.NewProvider().Save(entity.Visitors); }
        }

        /// <summary>
        /// Returns true when the failure was handled here (ExecutionFailed): the contact's presence
        /// becomes Unknown and the message is queued again. Any other error type returns false so
        /// the caller carries on.
        /// </summary>
        private bool HandleDiscardedMessage(MessageData entity)
        {
            if (entity.Error.Type == ErrorType.ExecutionFailed)
            {
                MakeContactPresenceUnknown(entity.Contact);
                RepeatMessage(entity);
                return true;
            }
            
            return false;
        }

        private void MakeContactPresenceUnknown(ContactData contact)
        {
            // A PresenceData with a cloned contact and state Unknown is built and passed through
            // the same UpdateContact path that server presence data takes.
            var data = new PresenceData();
            data.Contact = (ContactData) contact.Clone();
            data.State = ContactPresenceType.Unknown;
            ContactsManager.Instance.UpdateContact(data);
        }

        private void RepeatMessage(MessageData entity)
        {
            // Resends only when the dialog and the original message container are found; the
            // prepared entity replaces the failed one, is stored with the flag false and queued.
            if (PrepareRepeatMessage(ref entity))
            {
                var dp = DataProviderFactory.Instance.NewProvider();
                dp.UpdateData(entity, false);
                ComManager.Instance.AddToQueue(entity);
            }
        }

        private bool PrepareRepeatMessage(ref MessageData entity)
        {
            var dialogId = entity.DialogId;
            var entityId = entity.Id;
            // The dialog is found by scanning DialogsManager.Dialogs for a matching id.
            var dialog =
                DialogsManager.Instance.Dialogs.FirstOrDefault(
                    e => e.Id == dialogId);

            if (dialog == null)
            {
                return false;
            }

            var messageEntitiy = dialog.Messages.FirstOrDefault(e => e.Entity.Id == entityId);
            // Without the original message container there is nothing to resend, and the caller's
            // entity stays unchanged.
            if (messageEntitiy == null)
            {
                return false;
            }

            // The new outgoing message reuses the failed entity's id, so ProcessSentData can later
            // find the same container by that id.
            var newEntitiy = CommandBuilder.OutgoingMessage(dialog.Id, (Data.ContactData)entity.Contact.Clone(), entity.Text, (Data.ContactData)entity.Sender.Clone(), entityId);
            // The original creation time is kept, so the resent message keeps the time of the
            // original.
            newEntitiy.Created = messageEntitiy.Entity.Created;
            // The container counts as unsent until ProcessSentData sets Sent again for this id.
            messageEntitiy.Sent = false;

            // Through ref the caller's variable now points to the rebuilt message, which is the
            // one stored and queued.
            entity = newEntitiy;

            return true;
        }

        /// <summary>
        /// Обработка исходящих данных с сервера присланных на команды.
        /// </summary>
        /// <param name="entity">Полученные с сервера данные.</param>
        public void ProcessSentData(EntityData entity)
        {
            string prefix = String.Format("{0}.ProcessSentData({1})", GetType(), typeof(EntityData));
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(prefix);
            sb.AppendLine("--- Аргументы метода ---");
            sb.Append(entity.ToString());
            Stopwatch sw = null;

            var dm = DialogsManager.Instance;
            // Sent data for an unknown dialog is ignored.
            var dialog = dm.FindDialogById(entity.DialogId);
            if (dialog == null) return;
            // The first container holding an entity with the same id is the one marked sent; if
            // none matches, nothing is stored.
            var containers = dialog.Messages.Where(item => item.Entity.Id == entity.Id);
            var container = containers.FirstOrDefault();
            
            if (container != null)
            {
                container.Sent = true;
                DataProviderFactory.Instance.NewProvider().UpdateData(entity, true);
            }

            sb.Clear();
            sb.Append(prefix);
            if (sw != null) sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
        }

        private void CloseDialogAbnormal(DialogData dialog)
        {
            // Marks the contact as gone and adds an incoming end notification built here, as if
            // the contact had ended the dialog, when DialogsManager allows adding it.
            dialog.ContactChatState = ChatStateType.Gone;
            var abnormal = new EndDialogNotificationData();
            abnormal.DialogId = dialog.Id;
            abnormal.Contact = dialog.Contact;
            abnormal.Sender = dialog.Contact;
            abnormal.Direction = DirectionType.Incoming;
            if (DialogsManager.CanAddToDialog(abnormal, dialog)) DialogsManager.Instance.AddData(abnormal);
            // Closing follows the same rule as a normal end notification: delayed by
            // AutoHideClosedDialogTimeout when it is not zero, immediate otherwise.
            if (Settings.Default.AutoHideClosedDialogTimeout != TimeSpan.Zero)
            {
                _appManager.CloseDialogPending(dialog, Settings.Default.AutoHideClosedDialogTimeout, false);
            }
            else
            {
                _appManager.CloseDialog(dialog, false);
            }
        }

        /// <summary>
        /// Показать сообщение-приглашение.
        /// </summary>
        /// <param name="dialog">Диалог.</param>
        private void ShowDialodInvitation(DialogData dialog, bool forced = false)
        {
            NotificationWindow wnd = null;
            // forced chooses DialogInvitationAbsoluteWindow; the ignore handler passes true when
            // ignoring is not supported, while the other callers pass false.
            if (!forced)
                wnd = new DialogInvitationWindow {Dialog = dialog};
            else wnd = new DialogInvitationAbsoluteWindow {Dialog = dialog};
            _appManager.InitNotificationWindow(wnd);
            lock (EventTracer.SyncRoot)
            {
                // A contact with no groups still gets an invitation; only a warning is traced,
                // under the lock on EventTracer.SyncRoot.
                if (!dialog.Contact.HasGroups)
                    Trace.TraceWarning("{0}: У контакта '{1}' нет групп, поэтому имя контакта приветствия будет отображаться по умолчанию", this, dialog.Contact);
            }
            dialog.NotificationId = NotificationManager.Notify(dialog.Contact.HasGroups ? dialog.Contact.Groups.First() : null);
            // The Closed handler stops the notification started just above.
            wnd.Closed += Notification_Closed;
            _appManager.NotificationsViewer.AddWindowBeforeActive(wnd);
        }

        /// <summary>
        /// Показать приглашение-переадресацию диалога.
        /// </summary>
        /// <param name="entity">Данные о запросе переадресации.</param>
        /// <param name="dialog">Диалог.</param>
        private void ShowRedirectDialogInvitation(RedirectDialogData entity, DialogData dialog)
        {
            // Only a redirect invitation already shown for this dialog counts: one in End mode is
            // closed and replaced, and any other leaves things as they are.
            var shownWindows = _appManager.NotificationsViewer.Windows.Where(
                wnd => wnd.Dialog == dialog && wnd is RedirectInvitationWindow);
            var shownWindow = shownWindows.FirstOrDefault();
 
            // закрыть окно отказа
            if (shownWindow != null && shownWindow.Mode == NotificationWindowMode.End) shownWindow.Close();
            else if (shownWindow != null) return;
 
            // отобразить приглашение
            if (dialog != null)
            {
                // A new window is added only for a known dialog; with a null dialog nothing is
                // shown.
                var wnd = new RedirectInvitationWindow { Dialog = dialog, Command = entity };
                _appManager.InitNotificationWindow(wnd);
                _appManager.NotificationsViewer.AddWindowBeforeActive(wnd);
            }
        }

        /// <summary>
        /// Обработчик события закрытия окна оповещений.
        /// </summary>
        /// <param name="sender">Объект отправитель события.</param>
        /// <param name="e">Аргументы.</param>
        private void Notification_Closed(object sender, EventArgs e)
        {
            NotificationWindow wnd = (NotificationWindow) sender;
            // The id is cleared after stopping, so another window closed for the same dialog does
            // not stop it a second time.
            if (wnd.Dialog.NotificationId != null)
            {
                NotificationManager.StopNotification((int) wnd.Dialog.NotificationId);
                wnd.Dialog.NotificationId = null;
            }
            // The handler unsubscribes itself, so each window runs it at most once.
            wnd.Closed -= Notification_Closed;
        }

        /// <summary>
        /// Начать диалог.
        /// </summary>
        /// <param name="entity">Данные от клиента.</param>
        /// <param name="open">Признак указывающий, что диалог был открыт оператором до поступления клиентом.</param>
        /// <returns>Новый диалог.</returns>
        private DialogData BeginDialog(ClientData entity, bool open = false)
        {
            ContactsManager cm = ContactsManager.Instance;

            // The client's contact becomes the dialog's contact and is registered or persisted
            // below.
            var dialog = DialogsManager.NewDialog(entity, true);

            var contact = dialog.Contact;

            // A stored alias takes priority over the client's info name.
            dialog.Alias = _appManager.ContactAliasProvider.AliasExist(contact.Id) ? _appManager.ContactAliasProvider[contact.Id] : entity.Info.Name;
            dialog.Info = entity.Info;
            // Begin is set only when open is true; otherwise it stays unset until a begin
            // notification arrives.
            if (open) dialog.Begin = entity.Created;
            
            // An unknown contact is added to ContactsManager; a known one is only written through
            // a new data provider.
            if (!cm.Contains(contact.Id))
            {
                cm.AddContact(contact);
            }
            else
            {
                var dp = DataProviderFactory.Instance.NewProvider();
                dp.UpdateContact(contact);
            }
            // The dialog is registered with DialogsManager last, after its alias, info and contact
            // are set.
            DialogsManager.Instance.AddDialog(dialog);
            return dialog;
        }

        #endregion  // Методы...
    }
}
