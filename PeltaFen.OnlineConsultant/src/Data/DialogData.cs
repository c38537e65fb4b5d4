/*
 * Holds the client-side state of one chat dialog: its Id, contact, message collection, open and
 * close times, unread count, history counters and typing indicator, raising change notifications
 * through the base class. History loading runs one request at a time. Each request method either
 * starts a MessageHistoryReceiver or, while one is busy, queues a callback task that calls the
 * same method again later. The receiver's HistoryReceived event clears the busy flag, updates
 * HasHistory and HistoryLength, and replays the next queued request, releasing the receiver once
 * the queue is empty. Setting Begin or End drives IsOpened and IsClosed, which in turn set
 * ChatState, while ContactChatState keeps a single composing indicator in Messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.Data
{
	/// <summary>
	/// As a data contract, only members marked DataMember are serialized, so Messages, LastMessage,
	/// ReplyParameters, Alias and the history receiver fields are left out.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
    public class DialogData: PelsaVo.Shared.NotifyingData, ICloneable
    {
        /// <summary>
        /// Created by the first history request of a batch from that request's operator contact,
        /// and set back to null when no queued request is left after HistoryReceived.
        /// </summary>
        private MessageHistoryReceiver _historyReceiver;
        /// <summary>
        /// Requests made while HistoryReceiving is true. Each entry calls the same public method
        /// again with its original arguments, in FIFO order.
        /// </summary>
        private Queue<PelsaVo.Shared.Threads.MethodCallbackTask> _historyReceiverTaskQueue;

        private string _Id;
		/// <summary>
		/// Created on first access and reused afterwards. It compares dialogs by Id only.
		/// </summary>
		public static EqualityComparerById ComparerById
		{
			get
			{
				if (_EqualityComparerById == null)
				{
					_EqualityComparerById = new EqualityComparerById();
				}
				return _EqualityComparerById;
			}
		}
        private ObservableCollectionWithMappingOfEntityContainers _Messages;
        /// <summary>
        /// The constructor overwrites this initial instance with null.
        /// </summary>
        private EditorTextParameters _ReplyParameters = new EditorTextParameters();
        /// <summary>
        /// HasHistory and HistoryLength are both updated in HistoryReceived from the count the
        /// receiver reports.
        /// </summary>
        private bool _HasHistory = false;
        private int _HistoryLength = 0;
        private bool _HistoryReceiving = false;
        
        /// <summary>
        /// Событие начала добавления исторических сообщений в диалог.
        /// </summary>
        /// <remarks>
        /// Необходимо подписать на события MessageHistoryAdding и MessageHistoryAdded для блокировки загрузки сообщений по требованию для  загружающегося диалога.
        /// </remarks>
        public EventHandler MessageHistoryAdding; 

        /// <summary>
        /// Событие добавления исторических сообщений в диалог.
        /// </summary>
        /// <remarks>
        /// Необходимо подписать на события MessageHistoryAdding и MessageHistoryAdded для блокировки загрузки сообщений по требованию для  загружающегося диалога.
        /// </remarks>
        public EventHandler MessageHistoryAdded;

        private DateTime? _Begin = null;
        private DateTime? _End = null;
        private bool _IsClosed = false;
        private bool _IsOpened = false;
        private int _UnreadMessages = 0;
        private System.Threading.Tasks.Task _ClosePendingTask = null;
        private bool _ClosePendingCancellation;
        private string _Subject = null;
        private ContactData _Contact;
		private PeltaFen.OnlineConsultant.Communication.Data.ClientInfo _Info = null;
        private string _Alias;
        private int? _NotificationId;
        private bool _CanScrollOnNewItem = true;
		/// <summary>
		/// Тип сообщений, имитирующих печатание текста собеседником
		/// </summary>
		private Type _composingMessageDataType = typeof(ComposingMessageData);
	/// <summary>
	/// Статус в переписке самого собеседника
	/// </summary>
        private PeltaFen.OnlineConsultant.Communication.ChatStateType _ContactChatState = ChatStateType.Undefined;
	/// <summary>
	/// Статус переписки для самого диалога
	/// </summary>
	private PeltaFen.OnlineConsultant.Communication.ChatStateType _ChatState = ChatStateType.Undefined;

        /// <summary>
        /// Создает экземпляр класса DialogData с заданным Id, собеседником и числом непрочитанных сообщений, а так же коллекцией сообщений.
        /// </summary>
        /// <param name="id">Идентификатор диалога. Не может быть пустым.</param>
        /// <param name="contact">Собеседник.</param>
        /// <param name="unreaded_messages">Число непрочитанных сообщений.</param>
        /// <exception cref="System.ArgumentNullException">Значение contact равно null или значение id пустое.</exception>
        public DialogData(string id, ContactData contact, int unreaded_messages)
            : base()
        {
            // Only contact is checked here. A null or empty id is rejected by the Id setter on the
            // next step.
            if (contact == null)
            {
                throw new ArgumentNullException();
            }

            Id = id;
            // Goes through the setter, so the dialog subscribes to the contact's PropertyChanged.
            Contact = contact;

            _UnreadMessages = unreaded_messages;
            // Replaces the field's initial EditorTextParameters, so ReplyParameters starts as
            // null.
            ReplyParameters = null;
            MoveCursorToNewMessage = false;
            
            // Messages must exist before Copy, ContactChatState or MakeContactComposingMessageLast
            // run, since they use _Messages directly.
            Messages = new ObservableCollectionWithMappingOfEntityContainers();
            ClosePendingTask = null;
            ClosePendingCancellation = false;

            _historyReceiverTaskQueue = new Queue<PelsaVo.Shared.Threads.MethodCallbackTask>();
        }

        /// <summary>
        /// Создает экземпляр класса DialogData с заданным Id и собеседником.
        /// </summary>
        /// <param name="id">Идентификатор диалога. Не может быть пустым.</param>
        /// <param name="contact">Собеседник.</param>
        /// <exception cref="System.ArgumentNullException">Значение contact равно null или значение id пустое.</exception>
        public DialogData(string id, ContactData contact)
            : this(id, contact, 0)
        {
        }

        /// <summary>
        /// Уникальный идентификатор диалога.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id
        {
            get
            {
                return _Id;
            }
            private set
            {
                // Null and empty values both throw ArgumentNullException. Since this setter is the
                // only place _Id is assigned, EqualityComparerById can hash a constructed dialog's
                // Id.
                if (string.IsNullOrEmpty(value)) throw new ArgumentNullException();

                _Id = value;
            }
        }

        public ObservableCollectionWithMappingOfEntityContainers Messages
        {
            get
            {
                return _Messages;
            }
            set
            {
				// Reference comparison: assigning the current collection again raises no events.
				if (value == _Messages) return;
                RaisePropertyChangingEvent("Messages");
                _Messages = value;
                RaisePropertyChangedEvent("Messages");
            }
        }

        public EntityContainer LastMessage
        {
            // Returns null for an empty collection instead of throwing.
            get { return _Messages.Count > 0 ? _Messages[_Messages.Count - 1] : null; }
        }

        internal EditorTextParameters ReplyParameters
        {
            get
            {
                return _ReplyParameters;
            }
            set
            {
                _ReplyParameters = value;
            }
        }

	/// <summary>
	/// Флаг перехода в конец диалога при выводе новых сообщений
	/// </summary>
	[System.Runtime.Serialization.DataMember()]
        public bool MoveCursorToNewMessage { get; set; }

        /// <summary>
        /// Возвращает признак наличия истории переписки в диалоге.
        /// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool HasHistory
        {
            get
            {
                return _HasHistory;
            }
            private set
            {
                if (value == _HasHistory) return;
                RaisePropertyChangingEvent("HasHistory");
                _HasHistory = value;
                RaisePropertyChangedEvent("HasHistory");
            }
        }

	/// <summary>
	/// Число сообщений истории переписки, полученных для диалога
	/// </summary>
	[System.Runtime.Serialization.DataMemberAttribute()]
	public int HistoryLength
        {
            get
            {
                return _HistoryLength;
            }
            set
            {
                if (value == _HistoryLength) return;
                RaisePropertyChangingEvent("HistoryLength");
                _HistoryLength = value;
                RaisePropertyChangedEvent("HistoryLength");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HistoryReceiving
        {
            get
            {
                return _HistoryReceiving;
            }
            private set
            {
                // No same-value check here, so every assignment raises both events.
                RaisePropertyChangingEvent("HistoryReceiving");
                _HistoryReceiving = value;
                RaisePropertyChangedEvent("HistoryReceiving");
            }
        }

        /// <summary>
        /// Запрашивает информацию об истории переписки по всем диалогам.
        /// </summary>
        /// <param name="authorizedContact">Экземпляр класса ContactData соответствующий текущему оператору.</param>
        public void RequestHistoryInfoByAllDialogs(ContactData authorizedContact)
        {
            // While a request is running, the call is deferred. The task captures this method and
            // authorizedContact, and TryProcessNextHistoryReceiverTask replays it.
            if (_HistoryReceiving)
            {
                // Добавление задачи в очередь
                var task = new PelsaVo.Shared.Threads.MethodCallbackTask(
                    (Action<ContactData>)RequestHistoryInfoByAllDialogs,
                    authorizedContact);
                _historyReceiverTaskQueue.Enqueue(task);
            }
            else
            {
                // authorizedContact is only used if no receiver exists yet. An existing receiver
                // keeps the contact it was created with.
                var receiver = GetHistoryReceiver(authorizedContact);
                receiver.RequestHistoryInfoByAllDialogs();
                // Further requests now queue until HistoryReceived clears this flag.
                HistoryReceiving = true;
            }
        }

        /// <summary>
        /// Обновляет историю переписки.
        /// </summary>
        /// <param name="authorizedContact">Экземпляр класса ContactData, соответствующий текущему оператору.</param>
        public void RefreshHistory(ContactData authorizedContact)
        {
            // Same deferral as the other request methods: queued while busy, replayed after
            // HistoryReceived.
            if (_HistoryReceiving)
            {
                // Добавление задачи в очередь
                var task = new PelsaVo.Shared.Threads.MethodCallbackTask((Action<ContactData>)RefreshHistory,
                    authorizedContact);
                _historyReceiverTaskQueue.Enqueue(task);
            }
            else
            {
                var receiver = GetHistoryReceiver(authorizedContact);
                receiver.RefreshHistory();
                // Marks the receiver busy for the refresh.
                HistoryReceiving = true;
            }
        }

        public void RequestHistoryForThisDialog(ContactData authorizedContact)
        {
            if (_HistoryReceiving)
            {
                // Добавление задачи в очередь
                var task = new PelsaVo.Shared.Threads.MethodCallbackTask(
                    (Action<ContactData>)RequestHistoryForThisDialog,
                    authorizedContact);
                _historyReceiverTaskQueue.Enqueue(task);
            }
            else
            {
                // Запрос истории только этого диалога
                var receiver = GetHistoryReceiver(authorizedContact);
                // Loads history for this dialog only, on the shared receiver.
                receiver.RequestHistoryByOneDialog();
                HistoryReceiving = true;
            }
        }

        public void RequestHistoryByAllDialogs(ContactData authorizedContact, DateTime? begin, DateTime? end)
        {
            // The queued task keeps begin and end, so the deferred call uses the same period.
            if (_HistoryReceiving)
            {
                // Добавление задачи в очередь
                var task = new PelsaVo.Shared.Threads.MethodCallbackTask(
                    (Action<ContactData, DateTime?, DateTime?>)RequestHistoryByAllDialogs,
                    authorizedContact, begin, end);
                _historyReceiverTaskQueue.Enqueue(task);
            }
            else
            {
                var receiver = GetHistoryReceiver(authorizedContact);
				// Количество имеющихся в кэше сообщений передается для того, чтобы можно было
				// определить, загружены ли все сообщения
                receiver.RequestHistoryByAllDialogs(begin, end, HasHistory ? HistoryLength : (int?)null);
                HistoryReceiving = true;
            }
        }

	/// <summary>
	/// Does nothing unless a request is running. It drops every queued request and asks the current
	/// receiver to cancel. HistoryReceiving is not cleared here; only HistoryReceived resets it.
	/// </summary>
	public void CancelHistoryReceiving()
        {
            if (!_HistoryReceiving) return;
            _historyReceiverTaskQueue.Clear();

            if (_historyReceiver != null)
            {
                _historyReceiver.CancelAsync();
            }
        }

        private MessageHistoryReceiver GetHistoryReceiver(ContactData authorizedContact)
        {
            // Reuses the receiver while a batch of requests is in progress. After the queue
            // empties it is null, so a new receiver is built.
            if (_historyReceiver == null)
            {
                CreateHistoryReceiver(authorizedContact);
            }
            return _historyReceiver;
        }

        private void CreateHistoryReceiver(ContactData authorizedContact)
        {
            // The receiver is given this dialog and its own Clone of the operator contact.
            _historyReceiver = new MessageHistoryReceiver(this, (ContactData)authorizedContact.Clone());
            // HistoryReceived drives the busy flag and the replay of queued requests.
            _historyReceiver.HistoryReceived += HistoryReceived;
            // Paging and pacing of the history load come from the application settings.
            _historyReceiver.MaxResponsePackageSize = Properties.Settings.Default.MessageHistoryRequestPackageSize;
            _historyReceiver.PackageSize = Properties.Settings.Default.MessageHistoryPackageSize;
            _historyReceiver.PauseBetweenInsertMessagesToDialog = Properties.Settings.Default.MessageHistoryPauseBetweenProcessingPackages;
            // Relays the receiver's adding and added events as this dialog's MessageHistoryAdding
            // and MessageHistoryAdded, with the dialog as sender.
            _historyReceiver.MessagesAdding += (o, e) => RaiseMessageHistoryAdding();
            _historyReceiver.MessagesAdded += (o, e) => RaiseMessageHistoryAdded();
        }

        private void HistoryReceived(object sender, EventArgs e)
        {
            // Cleared first so that the replayed task below, which calls a public request method,
            // starts a request instead of queueing itself again.
            HistoryReceiving = false;

            // A null count from the receiver is treated as 0.
            var historyLength = _historyReceiver.HistoryLength.HasValue ? _historyReceiver.HistoryLength.Value : 0;
			// Compared with the previous HistoryLength before it is overwritten. For example,
			// previous 20 and reported 35 gives HasHistory true and HistoryLength 35; a later
			// report of 35 gives HasHistory false.
			HasHistory = historyLength != HistoryLength;
            HistoryLength = historyLength;

            TryProcessNextHistoryReceiverTask();
        }

        private void TryProcessNextHistoryReceiverTask()
        {
            // Executing the task starts the next request on the same receiver, which sets
            // HistoryReceiving again. With nothing queued, the receiver is released.
            if (_historyReceiverTaskQueue.Count > 0)
            {
                var task = _historyReceiverTaskQueue.Dequeue();
                task.Execute();
            }
            else
            {
                _historyReceiver = null;
            }
        }

        internal System.Threading.Tasks.Task ClosePendingTask
        {
            get { return _ClosePendingTask; }
            set { _ClosePendingTask = value; }
        }

        internal bool ClosePendingCancellation
        {
            get { return _ClosePendingCancellation; }
            set { _ClosePendingCancellation = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime? Begin
        {
            get
            {
                return _Begin;
            }
            set
            {
                // Any change, including one to null, sets IsOpened to true, which sets ChatState
                // to Active.
                if (value == _Begin) return;
                RaisePropertyChangingEvent("Begin");
                _Begin = value;
                RaisePropertyChangedEvent("Begin");
                IsOpened = true;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime? End
        {
            get
            {
                return _End;
            }
            set
            {
                if (value == _End) return;
                RaisePropertyChangingEvent("End");
                _End = value;
                RaisePropertyChangedEvent("End");
                // A value closes the dialog: ChatState becomes Undefined, then IsOpened becomes
                // false. Null reopens it: IsOpened becomes true and ChatState becomes Active.
                IsClosed = _End.HasValue;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsClosed
        {
            get
            {
                return _IsClosed;
            }
            // No same-value check. ChatState is reset before the Changed event, and IsOpened is
            // updated after it.
            private set
            {
                RaisePropertyChangingEvent("IsClosed");
                _IsClosed = value;
                if (_IsClosed == true)
                {
                    ChatState = ChatStateType.Undefined;
                }
                RaisePropertyChangedEvent("IsClosed");
                // Keeps IsOpened the inverse of IsClosed whenever IsClosed is assigned.
                IsOpened = !_IsClosed;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsOpened
        {
            get
            {
                return _IsOpened;
            }
            // No same-value check. Only true changes ChatState; false leaves it as it is.
            private set
            {
                RaisePropertyChangingEvent("IsOpened");
                _IsOpened = value;
                if (_IsOpened == true)
                {
                    ChatState = ChatStateType.Active;
                }
                RaisePropertyChangedEvent("IsOpened");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int UnreadedMessages
        {
            get
            {
                return _UnreadMessages;
            }
            set
            {
                // Same-value guard, so ResetUnreadedMessages on a dialog with zero unread messages
                // raises nothing.
                if (value == _UnreadMessages) return;
                RaisePropertyChangingEvent("UnreadedMessages");
                _UnreadMessages = value;
                RaisePropertyChangedEvent("UnreadedMessages");
            }
        }

        /// <summary>
        /// Собеседник диалога
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ContactData Contact
        {
            get
            {
                return _Contact;
            }
            set
            {
                // Reference comparison. The old contact is unsubscribed and the new one subscribed
                // between the Changing and Changed events, and null is allowed on either side.
                if (value == _Contact) return;
                RaisePropertyChangingEvent("Contact");
                Unsubscribe(_Contact);
                _Contact = value;
                Subscribe(_Contact);
                RaisePropertyChangedEvent("Contact");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Subject
        {
            get
            {
                return _Subject;
            }
            set
            {
                // Ordinal string comparison, so null and empty count as different values.
                if (value != _Subject)
                {
                    RaisePropertyChangingEvent("Subject");
                    _Subject = value;
                    RaisePropertyChangedEvent("Subject");
                }
            }
        }

        [System.Runtime.Serialization.DataMember()]
        public PeltaFen.OnlineConsultant.Communication.Data.ClientInfo Info
        {
            get
            {
                return _Info;
            }
            set
            {
				if (value == _Info) return;
                RaisePropertyChangingEvent("Info");
                _Info = value;
                RaisePropertyChangedEvent("Info");
            }
        }

        public string Alias
        {
            get
            {
                return _Alias;
            }
            set
            {
                if (value != _Alias)
                {
                    RaisePropertyChangingEvent("Alias");
                    _Alias = value;
                    RaisePropertyChangedEvent("Alias");
                }
            }
        }

        [System.Runtime.Serialization.DataMember()]
        public int? NotificationId
        {
            get { return _NotificationId; }
            // Plain storage without change notification.
            set { _NotificationId = value; }
        }

        /// <summary>
        /// Copies state from another dialog into this one, keeping this dialog's Id.
        /// </summary>
        public virtual void Copy(DialogData other)
        {
            if (other == null) throw new ArgumentNullException();

            // Backing fields are assigned directly, so no change notifications are raised. The
            // Contact reference is shared with other, not cloned.
            _Begin = other._Begin;
            _End = other._End;
            _Subject = other._Subject;
            _Contact = other._Contact;
            _UnreadMessages = other._UnreadMessages;

            // Необходимо для копирования сообщений в дочерних классах
            if (other._Messages != null)
            {
                // The existing collection is cleared and refilled rather than replaced. Each
                // cloned entity is given this dialog's Id, not other's.
                _Messages.Clear();
                foreach (var entity in other._Messages)
                {
                    var clone = (EntityContainer)entity.Clone();
                    clone.Entity.DialogId = _Id;
                    _Messages.Add(clone);
                }
            }
        }

        public void ResetUnreadedMessages()
        {
            UnreadedMessages = 0;
        }

        public void IncreaseUnreadedMessages(int count = 1)
        {
            // count is added as given; the default adds one unread message.
            UnreadedMessages += count;
        }

		internal void SetContact(ContactData new_value)
        {
			// Goes through the Contact setter, so subscriptions and notifications follow the
			// change.
			Contact = new_value;
        }

        #region Unsubscribe\Subscribe Contact

        private void Subscribe(ContactData contact)
        {
            // Null contacts are skipped on both subscribe and unsubscribe, so the Contact setter
            // can pass null safely.
            if (contact == null) return;
            contact.PropertyChanged += Contact_PropertyChanged;
        }

        private void Unsubscribe(ContactData contact)
        {
            if (contact == null) return;
            contact.PropertyChanged -= Contact_PropertyChanged;
        }

        private void Contact_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Presence changes matter here; every other contact property is ignored.
            if (e.PropertyName == "Presence")
            {
                // Posting queues the dialogs view update on the current SynchronizationContext
                // instead of running it inside the contact's event.
                var currentContext = System.Threading.SynchronizationContext.Current;
                currentContext.Post(s => DialogsManager.Instance.UpdateDialogsView(), null);
            }
        }
        #endregion

        /// <summary>
        /// Метод-обработчик - Вызывает событие MessageHistoryAdding
        /// </summary>
        /// <remarks>
        /// Необходимо подписать на событие MessageHistoryAdding для блокировки загрузки сообщений по требованию для  загружающегося в настоящий момент диалога.
        /// </remarks>
        private void RaiseMessageHistoryAdding()
        {
            // The delegate fields are public and may be unset, so each raise checks for null
            // first.
            if (MessageHistoryAdding != null)
            {
                MessageHistoryAdding(this, EventArgs.Empty);
            }
        }

        private void RaiseMessageHistoryAdded()
        {
            if (MessageHistoryAdded != null)
            {
                MessageHistoryAdded(this, EventArgs.Empty);
            }
        }

	[System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanScrollOnNewItem
        {
            // Stored without change notification; the same-value check only skips the assignment.
            get { return _CanScrollOnNewItem;  }
            set
            {
                if (value == _CanScrollOnNewItem) return;
                _CanScrollOnNewItem = value;
            }
        }

	/// <summary>
	/// Получает последнее сообщение симуляции ввода собеседника
	/// </summary>
	internal EntityContainer ContactComposingMessage
        {
            get
            {
                // Matches the exact runtime type, so subclasses of ComposingMessageData are not
                // found. With several matches, the one nearest the end wins; null when there are
                // none.
                var composing_message = _Messages.Where(msg => msg.Entity.GetType() == _composingMessageDataType).LastOrDefault();
                return composing_message;
            }
        }

	/// <summary>
	/// Перемещает симуляцию ввода собеседника в конец коллекции сообщений
	/// </summary>
        internal void MakeContactComposingMessageLast()
        {
            var composing_message = ContactComposingMessage;
            // The explicit cast unwraps the container to its EntityData.
            var last_message = _Messages.Count > 0 ? (PeltaFen.OnlineConsultant.Communication.Data.EntityData)_Messages[_Messages.Count - 1] : null;
            // Runs only when an indicator exists and is not newer than the last message. For
            // example, an indicator at index 3 created at 10:00 with the last message at index 7
            // created at 10:05 gets 10:05 and is moved from 3 to 7.
            if (composing_message != null && last_message != null && composing_message.Entity.Created <= last_message.Created)
            {
                composing_message.Entity.Created = last_message.Created;
                var composing_message_index = _Messages.IndexOf(composing_message);
                var last_index = _Messages.Count - 1;
                // When the indicator is already last, only its Created value is updated.
                if(composing_message_index < last_index)
                {
                    _Messages.Move(composing_message_index, last_index);
                }
            }
        }

        /// <summary>
        /// Статус переписки собеседника
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal PeltaFen.OnlineConsultant.Communication.ChatStateType ContactChatState
        {
            get
            {
                return _ContactChatState;
            }
            set 
            {
                // Same-value guard, so the indicator is not touched when the state repeats.
                if (value == _ContactChatState) return;
                _ContactChatState = value;
                OnSetContactChatState(value);
            }
        }

    	/// <summary>
	/// Создает/обновляет/удаляет сообщение симуляции набора текста
	/// </summary>
	/// <param name="value">Новый статус переписки собеседника</param>
        protected virtual void OnSetContactChatState(PeltaFen.OnlineConsultant.Communication.ChatStateType value)
        {
            // Looked up once before the switch; any other state value leaves Messages unchanged.
            var composing_message_container = ContactComposingMessage;
            switch (value)
            {
                // Active, Inactive or Undefined means the visitor is not typing, so the indicator
                // is removed.
                case ChatStateType.Undefined:
                case ChatStateType.Active:
                case ChatStateType.Inactive:
                    if (composing_message_container != null)
                    {
                        _Messages.Remove(composing_message_container);
                    }
                    break;
                case ChatStateType.Composing:
                case ChatStateType.Paused:
                    // Composing and Paused add the single indicator if it is missing, or otherwise
                    // update its state in place.
                    if (composing_message_container == null)
                    {
                        // The indicator is an incoming entity from the contact, tied to this
                        // dialog's Id and carrying the current state.
                        var new_composing_message = new ComposingMessageData()
                        {
                            Contact = _Contact,
                            Sender = _Contact,
                            DialogId = _Id,
                            Direction = PeltaFen.OnlineConsultant.Communication.DirectionType.Incoming,
                            State = value,
                        };
                        _Messages.Add(new EntityContainer(new_composing_message));
                    }
                    else
                    {
                        ((ComposingMessageData)composing_message_container.Entity).State = value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Статус переписки диалога
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal PeltaFen.OnlineConsultant.Communication.ChatStateType ChatState
        {
            get
            {
                return _ChatState;
            }
            set
            {
                // Same-value guard, so ChatStateChanged fires only on a real change.
                if (value == _ChatState) return;

                _ChatState = value;
                OnSetChatState(value);
            }
        }
        protected virtual void OnSetChatState(ChatStateType value)
        {     
            // ChatStateChanged is a public delegate field and may be null.
            if (ChatStateChanged != null)
                ChatStateChanged(this, EventArgs.Empty);
        }

        public EventHandler ChatStateChanged;

        public override string ToString()
        {
            return Evrolor.OnlineConsultant.Common.SafeJsonSerializer.Serialize(this);
        }

        public virtual object Clone()
        {
            // Shallow copy: the history receiver, its task queue and the public delegate fields
            // are shared with the original. Contact, Info and ReplyParameters get their own clones
            // below.
            var clone = (DialogData)MemberwiseClone();
            if (_Contact != null)
            {
                clone._Contact = (ContactData)_Contact.Clone();
            }
            if (_Info != null)
            {
                clone._Info = (PeltaFen.OnlineConsultant.Communication.Data.ClientInfo)_Info.Clone();
            }
            // The clone gets its own collection instance built from the current messages.
            clone._Messages = new ObservableCollectionWithMappingOfEntityContainers(_Messages);
            if (_ReplyParameters != null)
            {
                clone._ReplyParameters = (EditorTextParameters)_ReplyParameters.Clone();
            }
            return clone;
        }

		/// <summary>
		/// Two dialogs are equal when their Id strings are equal. A null on either side, including
		/// both, compares unequal.
		/// </summary>
		public class EqualityComparerById : EqualityComparer<DialogData>
		{
            public override bool Equals(DialogData x, DialogData y)
            {
				if(x == null || y == null)
				{
					return false;
				}
				return x._Id == y._Id;
            }

            public override int GetHashCode(DialogData obj)
            {
                // Uses the Id string's hash, consistent with Equals.
                return obj._Id.GetHashCode();
            }
		}
		private static EqualityComparerById _EqualityComparerById = null;
    }
}
