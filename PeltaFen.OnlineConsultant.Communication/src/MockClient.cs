/*
 * Simulates a chat connection entirely in memory: four timers raise made-up visitor requests,
 * visitor messages and dialog redirects through Received, but only while State is Authorized.
 * Connect and Disconnect change State on short-lived worker threads after a delay, and
 * StateChanged fires on every change. Send reports an outgoing packet and the entity, then a
 * worker thread answers one second later through EmulateReceived and DoReceived. Dialogs opened by
 * the caller are kept in _Dialogs so later visitor messages can target them. Packet numbers and
 * all generated ids come from static counters that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using PeltaFen.OnlineConsultant.Communication.Events;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Communication
{
    /// <summary>
    /// Заменитель реального контроллера связи.
    /// Предоставляет набор методов для тестирования интерфейса пользователя
    /// без установки соединения с сервером.
    /// </summary>
    public class MockClient: PelsaVo.Shared.DisposableObject, ICommunicationClient
    {
        /// <summary>
        /// A dialog opened by the caller through a BeginDialogNotificationData, kept so that
        /// NewMessageEmulation can address a new incoming message to it.
        /// </summary>
        class DialogInfo
        {
            public ContactData Contact;

            public string DialogId;
        }

        #region Константы

        /// <summary>
        /// Интервал для генерации одиночного события отклонения аутентификации при подключении к серверу.
        /// </summary>
        private const int BAD_AUTH_TEST_INTERVAL = 10 * 60 * 1000;

        /// <summary>
        /// Интервал генерации событий начала диалога.
        /// </summary>
        private const int DIALOG_INVITATION_INTERVAL = 45 * 1000;

        /// <summary>
        /// Интервал генерации событий получения нового сообщения в диалоге.
        /// </summary>
        private const int NEW_MESSAGE_INTERVAL = 30 * 1000;

        /// <summary>
        /// Интервал генерации событий переадресации диалога клиента.
        /// </summary>
        private const int REDIRECT_INVITATION_INTERVAL = 60 * 1000;

        #endregion


        #region Методы (управление соединением)

        /// <summary>
        /// Производит эмуляцию отклонения попытки подключения с неверными учетными данными.
        /// </summary>
        /// <param name="state"></param>
        private void BadAuthEmulation(Object state)
        {
            // The timer is created one-shot (period Timeout.Infinite), so re-arming it here makes
            // it fire every ten minutes, and a new firing can't start while this one runs.
            _bad_auth_timer.Change(BAD_AUTH_TEST_INTERVAL, Timeout.Infinite);  //перезапуск генератора
        }

        /// <summary>
        /// Производит эмуляцию переадресации диалога.
        /// </summary>
        /// <param name="state"></param>
        private void RedirectDialogEmulation(Object state)
        {
            // Timer callbacks run on thread-pool threads from construction onward, so this gate
            // keeps generated traffic away until the client reports Authorized.
            if (State != CommunicationStateType.Authorized)
                return;

            //генерируем запрос начала диалога на базе данных выдуманного клиента
            ContactData visitor = new ContactData(NewContactId());
            visitor.Name = visitor.Id.ToString();
            // NewClientData draws its own dialog id, so the redirect and its Client carry
            // different ones. For example, the redirect gets Dialog_5 and the nested ClientData
            // gets Dialog_6.
            RedirectDialogData redirect = new RedirectDialogData(NewEntityId());
            redirect.Contact = visitor;
            redirect.DialogId = NewDialogId();
            redirect.Direction = DirectionType.Incoming;
            redirect.Client = NewClientData();
            redirect.Comment = "Прими, пожалуйста, диалог с этим клиентом";

            // Raised on the timer's pool thread, so handlers must marshal to the UI themselves.
            if (Received != null) Received(this, new EntityEventArgs(redirect));
        }

        /// <summary>
        /// Производит непрерывную эмуляцию входящих сообщений в диалогах.
        /// </summary>
        /// <param name="state"></param>
        private void NewMessageEmulation(Object state)
        {
            if (State != CommunicationStateType.Authorized)
                return;

            // Without this guard Random.Next(0) returns 0 and indexing the empty list would throw.
            if (_Dialogs.Count < 1)
                return;

            // Next(n) yields 0 to n-1. With three recorded dialogs the message goes to index 0, 1
            // or 2, so older dialogs keep receiving messages.
            int id = _num_genegator.Next(_Dialogs.Count);

            DialogInfo dlg = _Dialogs[id];

            //генерируем входящее сообщение
            MessageData message = new MessageData(NewEntityId());
            message.Contact = dlg.Contact;
            message.DialogId = dlg.DialogId;
            message.Direction = DirectionType.Incoming;
            message.Text = "Снова я... Есть вопрос:";
            if (Received != null) Received(this, new EntityEventArgs(message));
        }

        /// <summary>
        /// Производит непрерывную эмуляцию приглашений к работе на соединении.
        /// </summary>
        /// <param name="state"></param>
        private void NewDialogEmulation(Object state)
        {
            if (State != CommunicationStateType.Authorized)
                return;

            //сначало генерируем запрос начала диалога на базе данных выдуманного клиента
            ClientData client = NewClientData();
            if (Received != null) Received(this, new EntityEventArgs(client));

            // The pause blocks this pool thread for half a second. It keeps the invitation ahead
            // of its first message, so the dialog exists before text arrives for it.
            Thread.Sleep(500);

            //а после генерируем обычное сообщением от клиента
            MessageData message = new MessageData(NewEntityId());
            // The message is built from the invitation via Copy before its own text is set.
            message.Copy(client);
            message.Text = "Здравствуйте. Нужна ваша помощь...";
            if (Received != null) Received(this, new EntityEventArgs(message));
        }

        /// <summary>
        /// Builds an incoming dialog request from a new visitor whose Name equals its contact id.
        /// The request gets a fresh entity and dialog id, a subject holding the current local time,
        /// and fixed visitor details with the loopback address as IP.
        /// </summary>
        private ClientData NewClientData()
        {
            string contactId = NewContactId();
            ContactData visitor = new ContactData(contactId);
            visitor.Name = contactId;
            DateTime now = DateTime.Now;
            ClientData client = new ClientData(NewEntityId(), now);
            client.DialogId = NewDialogId();
            client.Direction = DirectionType.Incoming;
            client.Contact = visitor;

            client.Subject = String.Format("Диалог начат {0}", now);
            client.Text = String.Format("Клиент {0} приглашает к диалогу", visitor.Name);

            client.Info = new ClientInfo();
            client.Info.IpAddress = IPAddress.Loopback.ToString();
            client.Info.Location = "Россия";
            client.Info.Name = null;
            client.Info.Organization = "ООО Ростелеком";
            client.Info.StartPageName = "Главная страница";
            client.Info.Provider = "Ростелеком";
            client.Info.StartPageUri = "http://shop.example";
            client.Info.Source = "Прямой переход с сайта";
            return client;
        }

        private string NewContactId()
        {
            // Post-increment on a static counter that starts at 0, so the first call returns
            // "Contact_0". Every instance of the class shares the sequence.
            return String.Format("Contact_{0}", _ContactId++);
        }

        private string NewEntityId()
        {
            return String.Format("Entity_{0}", _EntityId++);
        }

        private string NewDialogId()
        {
            return String.Format("Dialog_{0}", _DialogId++);
        }

        #endregion


        #region Переменные

        private Timer _bad_auth_timer;
        private Timer _dialog_invitation_timer;
        private Timer _new_message_timer;
        private Timer _redirect_invitation_timer;

        #endregion


        /// <summary>
        /// All four generators start at construction, before any Connect. Each fires first after
        /// one full interval: 45 s for invitations, 30 s for messages and 60 s for redirects.
        /// </summary>
        public MockClient()
        {
            _bad_auth_timer = new Timer(this.BadAuthEmulation, null, BAD_AUTH_TEST_INTERVAL, Timeout.Infinite);
            _dialog_invitation_timer = new Timer(this.NewDialogEmulation, null, DIALOG_INVITATION_INTERVAL, DIALOG_INVITATION_INTERVAL);
            _new_message_timer = new Timer(this.NewMessageEmulation, null, NEW_MESSAGE_INTERVAL, NEW_MESSAGE_INTERVAL);
            _redirect_invitation_timer = new Timer(this.RedirectDialogEmulation, null, REDIRECT_INVITATION_INTERVAL, REDIRECT_INVITATION_INTERVAL);
        }

        #region ICommunicationClient Members

        /// <summary>
        /// Возникает при любом изменении состояния контроллера связи.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Возникает при ошибке соединения с сервером.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ConnectionError;

        public event EventHandler<EntityEventArgs> Received;

        public event EventHandler<EntityEventArgs> Sent;

        public event EventHandler<MessageEventArgs> SentData;

        public event EventHandler<MessageEventArgs> ReceivedData;

        public event EventHandler<LoginEventArgs> Login;

        /// <summary>
        /// Возвращает значение, характеризующее состояние контроллера связи.
        /// </summary>
        public CommunicationStateType State
        {
            get { return _State; }
            // StateChanged is raised on every assignment, even when the value is unchanged, and on
            // whichever thread assigns it.
            private set
            { 
                _State = value;
                if (StateChanged != null)
                    StateChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Starts Disconnected, and only Connect and Disconnect change it.
        /// </summary>
        private CommunicationStateType _State = CommunicationStateType.Disconnected;

        /// <summary>
        /// Возвращает или устанавливает логин аутентификации на сервере.
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Возвращает или устанавливает пароль аутентификации на сервере.
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// Возвращает или устанавливает имя хоста сервера.
        /// </summary>
        public string Host
        {
            get;
            set;
        }

        /// <summary>
        /// Возвращает или устанавливает порт подключения к серверу.
        /// </summary>
        public int Port
        {
            get;
            set;
        }

        public TimeSpan ConnectionTimeout
        {
            get;
            set;
        }

        public void Connect()
        {
            // The field is non-null while any connect or disconnect thread is pending. A Connect
            // during a pending Disconnect is therefore ignored.
            if (_connection_thread != null)
                return;

            _connection_thread = new Thread ( () => 
                {
                    // Walks Connecting, then Connected after two seconds, then Authorized with a
                    // Login for UserName, as a server accepting the login would. Clearing the field
                    // afterwards lets the next Connect start again.
                    State = CommunicationStateType.Connecting;
                    Thread.Sleep(2000);
                    State = CommunicationStateType.Connected;
                    State = CommunicationStateType.Authorized;
                    if (Login != null) Login(this, new LoginEventArgs(UserName));
                    _connection_thread = null;
                    return;
                } ); 
            _connection_thread.Start ();
        }
        private Thread _connection_thread;


        public void Disconnect()
        {
            if (_connection_thread != null)
            {
                // Aborting the pending thread keeps a late Connected from overwriting the
                // Disconnected set below.
                _connection_thread.Abort();
                _connection_thread = null;
            }

            _connection_thread = new Thread ( () => 
                {
                    Thread.Sleep(500);
                    State = CommunicationStateType.Disconnected;
                    _connection_thread = null;
                    return;
                } ); 
            _connection_thread.Start();
        }

        #endregion //управление соединением

        /// <summary>
        /// One counter numbers both sent and received packets. A first Send shows as #0 and its
        /// echo as #1, unless other traffic comes in between.
        /// </summary>
        private static int _data_count;

        private static int _ContactId;
        private static int _EntityId;
        private static int _DialogId;

        /// <summary>
        /// Seeded with the current millisecond, 0 to 999, so runs usually differ.
        /// </summary>
        private Random _num_genegator = new Random(DateTime.Now.Millisecond);

        List<DialogInfo> _Dialogs = new List<DialogInfo> ();

        #region ICommunicationClient Members

        public void Send(EntityData entity)
        {
            // SentData gets only a numbered label, not a serialized form of the entity.
            if (SentData != null)
            {
                String serializeData = String.Format("<Заменитель контроллера связи. Пакет данных #{0}>", _data_count++);
                SentData(this, new MessageEventArgs(serializeData));
            }

            if (Sent != null) Sent(this, new EntityEventArgs(entity));

            //запускаем в отдельном потоке имитацию обработки запроса с подробностями 
            if (entity is NotificationData)
            {
                NotificationData notification = (NotificationData)entity;

                if (notification is BeginDialogNotificationData)
                {
                    // Recorded synchronously, before the reply thread starts, so the timer-driven
                    // message generator can target the dialog right away.
                    _Dialogs.Add ( new DialogInfo () { Contact = notification.Contact, DialogId = notification.DialogId } );
                }
            }
            // The reply comes one second later on its own thread, so Received and ReceivedData
            // fire off the caller's thread.
            Thread emulator = new Thread((object data) =>
                {
                    Thread.Sleep(1000);
                    EmulateReceived(data);
                });
            emulator.Start(entity);
        }


        //вариант посимпатичнее, вовращающий в ответном потоке разобранные сущности
        private void EmulateReceived(object state)
        {
            EntityData entity = (EntityData)state;
            EntityData reply = null;
            // Exact type comparison, so subclasses of MessageData skip the echo and fall to the
            // final branch. The echo keeps the sent message's Id.
            if (entity.GetType() == typeof(MessageData))
            {
                //для входящих сообщений генерим эхо-сообщение
                reply = new MessageData(entity.Id);
                reply.Direction = DirectionType.Incoming;
                reply.Contact = entity.Contact;
                reply.DialogId = entity.DialogId;
                ((MessageData)reply).Text = "<Заменитель контроллера связи> Автоматический ответ на исходящее сообщение";
            }
            else if (entity.GetType() == typeof(ContactListData))
            {
                // A second one-second delay, so the operator list arrives about two seconds after
                // Send.
                Thread emulator = new Thread((object data) =>
                    {
                        Thread.Sleep(1000);
                        EmulateGetContact(data);
                    });
                //для сообщения контакт-листа генерим список операторов
                emulator.Start(entity);
                return;
            }
            else if (entity.GetType() == typeof(RedirectDialogData))
            {
                // Redirects get no reply at all.
                return;
            }
            else
            {
                // The same object the caller passed to Send is returned, so its Direction changes
                // to Incoming for the caller too.
                reply = entity;
                reply.Direction = DirectionType.Incoming;
            }

            DoReceived(reply);
        }

        private void DoReceived(EntityData reply)
        {
            // ReceivedData always fires before Received, mirroring a packet that arrives before it
            // is parsed.
            if (ReceivedData != null)
            {
                String deserializeData = String.Format("<Заменитель контроллера связи. Пакет данных #{0}>", _data_count++);
                ReceivedData(this, new MessageEventArgs(deserializeData));
            }
            if (Received != null) Received(this, new EntityEventArgs(reply));
        }

        /// <summary>
        /// Answers a contact-list request with a two-operator list tied to the request's contact
        /// and dialog. It then sends one presence update per operator: the first Available, the
        /// second Away. Each update carries a new dialog id.
        /// </summary>
        private void EmulateGetContact(object state)
        {
            EntityData entity = (EntityData)state;
            EntityData reply = null;

            List<ContactListItemData> list = CreateDemoContactList();
            reply = new ContactListData(NewEntityId());
            reply.Contact = entity.Contact;
            reply.DialogId = entity.DialogId;
            reply.Direction = DirectionType.Incoming;
            ((ContactListData)reply).Items = list;
            DoReceived(reply);

            //посылаем еще пару статусов
            reply = new PresenceData(NewEntityId());
            // list[0] and list[1] exist because CreateDemoContactList always adds exactly two
            // entries.
            reply.Contact = list[0];
            reply.DialogId = NewDialogId();
            reply.Direction = DirectionType.Incoming;
            ((PresenceData)reply).State = ContactPresenceType.Available;
            DoReceived(reply);

            reply = new PresenceData(NewEntityId());
            reply.Contact = list[1];
            reply.DialogId = NewDialogId();
            reply.Direction = DirectionType.Incoming;
            ((PresenceData)reply).State = ContactPresenceType.Away;
            DoReceived(reply);
        }

        /// <summary>
        /// Each call draws new contact ids, so repeated list requests return the same two names
        /// under different ids.
        /// </summary>
        private List<ContactListItemData> CreateDemoContactList()
        {
            List<ContactListItemData> list = new List<ContactListItemData>(2);

            //первый оператор
            ContactListItemData contact = new ContactListItemData(NewContactId());
            contact.Name = "Анастасия";
            contact.Groups = new List<string>() { "Operators" };
            list.Add(contact);

            //второй оператор
            contact = new ContactListItemData(NewContactId());
            contact.Name = "Игорь";
            contact.Groups = new List<string>() { "Operators" };
            list.Add(contact);

            return list;
        }
        
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (IsDisposed)
                return;
            if (_connection_thread != null)
                _connection_thread.Abort();

            // Timeout.Infinite for both due time and period stops each timer before it is disposed.
            _bad_auth_timer.Change(Timeout.Infinite, Timeout.Infinite);
            _bad_auth_timer.Dispose();

            _dialog_invitation_timer.Change(Timeout.Infinite, Timeout.Infinite);
            _dialog_invitation_timer.Dispose();

            _new_message_timer.Change(Timeout.Infinite, Timeout.Infinite);
            _new_message_timer.Dispose();

            _redirect_invitation_timer.Change(Timeout.Infinite, Timeout.Infinite);
            _redirect_invitation_timer.Dispose();

            // The fields are cleared only on explicit disposal, after the timers and thread above
            // have already been stopped in both paths.
            if (disposing)
            {
                _bad_auth_timer = null;
                _dialog_invitation_timer = null;
                _new_message_timer = null;
                _redirect_invitation_timer = null;
                _connection_thread = null;
            }

            base.Dispose (disposing);
        }
    }
}
