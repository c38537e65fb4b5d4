/*
 * Keeps the application's single in-memory list of chat dialogs, indexes it by dialog id and by
 * contact id, and mirrors adds, removals and message inserts to a database provider created for
 * each call. Changes to the underlying collection are re-raised as Reset-style CollectionChanged
 * events plus PropertyChanged events for the operator and client views. These are raised only
 * while Initialized is true and no BeginUpdate/EndUpdate batch is open. ContactsManager events,
 * alias changes and settings reloads come in through handlers wired in the constructor. LoadFrom
 * fills the list from a database context with Initialized held false, so nothing is written back
 * and listeners get one notification at the end.
 */
namespace PeltaFen.OnlineConsultant
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Threading;

	using Evrolor.OnlineConsultant.Common;

	using PeltaFen.OnlineConsultant.Communication;
	using PeltaFen.OnlineConsultant.Communication.Data;
	using PeltaFen.OnlineConsultant.Data;
	using PeltaFen.OnlineConsultant.Data.Provider;
	using PeltaFen.OnlineConsultant.Db;
	using PeltaFen.OnlineConsultant.Db.Model;
	using PeltaFen.OnlineConsultant.Db.Model.Converters;
	using PeltaFen.OnlineConsultant.Events;
	using PeltaFen.OnlineConsultant.Properties;

	using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;
	using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;

	#endregion

	/// <summary>
	/// Exposes the dialog list to bindings through INotifyCollectionChanged and
	/// INotifyPropertyChanged; all state lives in the instance fields below and is reached through
	/// the singleton Instance.
	/// </summary>
	internal sealed class DialogsManager : INotifyCollectionChanged, INotifyPropertyChanged
	{
		#region Static fields and constructor

		private static DialogsManager _Instance;

		static DialogsManager()
		{
			// The singleton is built in the static constructor, so the instance constructor runs
			// the first time the type is used, wiring its subscriptions and loading settings.
			_Instance = new DialogsManager();
		}

		#endregion

		public static DialogsManager Instance
		{
			get
			{
				return _Instance;
			}
		}

		#region Object's fields and constructor

		/// <summary>
		/// Nesting depth of BeginUpdate calls; any positive value stops store changes from being
		/// forwarded.
		/// </summary>
		int _UpdateCount = 0;

		SynchronizationContext _syncContext;

		/// <summary>
		/// Primary store, keyed by dialog id for FindDialogById.
		/// </summary>
		ObservableCollectionWithMappingOfDialogs _Dialogs;

		/// <summary>
		/// Secondary index from contact id to that contact's dialogs, kept in step by AddDialog,
		/// RemoveDialog and Clear; a key stays after its last dialog is removed, holding an empty
		/// collection.
		/// </summary>
		Dictionary<string, Collection<DialogData>> _contactsDialog;

		AliasProvider<string> _AliasProvider;

		public DialogsManager()
		{
			_syncContext = SynchronizationContext.Current;

			// Инициализация переменной _Dialogs
			_Dialogs = new ObservableCollectionWithMappingOfDialogs();
			_Dialogs.CollectionChanged += Dialogs_CollectionChanged;

			// Инициализация переменной _contactsDialog
			_contactsDialog = new Dictionary<string, Collection<DialogData>>();

			// Подписка на событие CollectionChanged
			ContactsManager.Instance.CollectionChanged += Contacts_CollectionChanged;

			// Подписка на события изменения списка операторов и клиентов
			ContactsManager.Instance.OperatorsChanged += (s, e) => NotifyCollectionChanged(OperatorsDialogs);
			ContactsManager.Instance.ClientsChanged += (s, e) => NotifyCollectionChanged(ClientsDialogs);

			// Подписка на событие изменения настроек приложения
			Settings.Default.SettingsLoaded += (sender, args) => LoadSettings((Settings)sender);

			// Initialize loads settings and leaves Initialized true, so dialogs added after
			// construction are persisted.
			Initialize();
		}

		#endregion

		/// <summary>
		/// Forwards a store change to subscribers and recomputes the Has* flags from the affected
		/// items; while uninitialized or inside a batch it does nothing, and EndUpdate sends one
		/// combined notification instead.
		/// </summary>
		void Dialogs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (!Initialized || IsUpdating)
			{
				return;
			}

			RaiseCollectionChangedEvent(e);

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					NotifyCollectionChanged(e.NewItems);
					break;
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
					// For Replace and Move the old items are used, so the flags are computed from
					// the dialogs the change reports as leaving.
					NotifyCollectionChanged(e.OldItems);
					break;
				case NotifyCollectionChangedAction.Reset:
					NotifyCollectionChanged(null);
					break;
			}
		}

		/// <summary>
		/// Оповещает подписчиков об изменении списков диалогов операторов и клиентов.
		/// </summary>
		private void NotifyCollectionChanged(IEnumerable collection)
		{
			// Subscribers always get a Reset rather than the detailed change, so bound views
			// re-read the whole list.
			RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

			if (collection != null)
			{
				var operators_dialogs = from item in collection.Cast<DialogData>()
										where ContactsManager.IsOperator(item.Contact)
										select item;

				var clients_dialogs = from item in collection.Cast<DialogData>()
										where ContactsManager.IsClient(item.Contact)
										select item;

				// The flags reflect only the items passed in, and PropertyChanged fires only when
				// a flag comes out true; adding one client dialog sets HasClientsDialogs true and
				// raises its two notifications, while HasOperatorsDialogs is set false without
				// one.
				HasOperatorsDialogs = operators_dialogs.FirstOrDefault() != null;
				if (HasOperatorsDialogs)
				{
					RaisePropertyChangedEvent("HasOperatorsDialogs");
					RaisePropertyChangedEvent("OperatorsDialogs");
				}

				HasClientsDialogs = clients_dialogs.FirstOrDefault() != null;
				if (HasClientsDialogs)
				{
					RaisePropertyChangedEvent("HasClientsDialogs");
					RaisePropertyChangedEvent("ClientsDialogs");
				}
			}
			else
			{
				// A null collection stands for a Reset: both flags are cleared and all four
				// properties are announced.
				HasOperatorsDialogs = false;
				HasClientsDialogs = false;

				RaisePropertyChangedEvent("HasOperatorsDialogs");
				RaisePropertyChangedEvent("OperatorsDialogs");
				RaisePropertyChangedEvent("HasClientsDialogs");
				RaisePropertyChangedEvent("ClientsDialogs");
			}
		}

		/// <summary>
		/// Removing a contact removes the first dialog in its index entry and deletes that dialog's
		/// row; a contact Reset detaches every dialog's handlers and empties the store but keeps
		/// database rows.
		/// </summary>
		void Contacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Remove:
					foreach (var contact in e.OldItems.Cast<ContactData>())
					{
						RemoveDialog(contact);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					foreach (var dialog in _Dialogs)
					{
						Unsubscribe(dialog);
					}
					Clear(false);
					break;
			}
		}

		#region Methods and properties for work with dialogs

		/// <summary>
		/// Binds an entity by its DialogId, and only for operator contacts falls back to the
		/// contact's first dialog, rewriting entity.DialogId on success; an event with an unknown
		/// dialog id from operator X thus resolves to X's dialog and takes its id. A null entity
		/// gives false and a null dialog.
		/// </summary>
		public bool BindToDialog(EntityData entity, out DialogData dialog)
		{
			if (entity == null)
			{
				dialog = null;
				return false;
			}

			dialog = FindDialogById(entity.DialogId);
			if (dialog == null && entity.Contact != null && ContactsManager.IsOperator(entity.Contact.Id))
			{
				// Если не удалось бинарировать по идентификатору диалога,
				// то возможно, что:
				// a) назначен другой оператор
				// b) назначен клиент
				// В любом случае единственный шанс сопоставить события - по контакту.
				dialog = FindDialogForContact(entity.Contact.Id);
				if (dialog != null)
				{
					entity.DialogId = dialog.Id;
					return true;
				}
			}
			return dialog != null;
		}

		IEnumerable<DialogData> DialogsByGroup(string group_name)
		{
			return DialogsByGroup(Dialogs, group_name);
		}

		IEnumerable<DialogData> DialogsByGroup(IEnumerable<DialogData> dialogs, string group_name)
		{
			// Matches by exact group name membership; dialogs whose contact has no groups are
			// excluded.
			return dialogs.Where(item => item.Contact.Groups != null && item.Contact.Groups.Contains(group_name));
		}

		public AliasProvider<string> ContactAliasProvider
		{
			get
			{
				return _AliasProvider;
			}
			// Moves the AliasChanged subscription from the old provider to the new one; assigning
			// the same instance returns early, so the handler is never attached twice.
			set
			{
				if (value == _AliasProvider)
				{
					return;
				}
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
		/// Applies a new alias to the first dialog whose contact id matches; only a dialog with
		/// Info also gets Info.Name changed and a clone of it written to the database.
		/// </summary>
		void ContactAliasProvider_AliasChanged(object sender, AliasChangedEventArgs<string> args)
		{
			var dialog = (from d in _Dialogs where d.Contact.Id == args.Object select d).FirstOrDefault();
			if (dialog != null)
			{
				dialog.Alias = args.Alias;
				if (dialog.Info != null)
				{
					dialog.Info.Name = args.Alias;
					DataProviderFactory.Instance.NewProvider().UpdateDialog((DialogData)dialog.Clone());
				}
			}
		}

		#endregion

		/// <summary>
		/// Batches may nest; pair each BeginUpdate with one EndUpdate, as AddDialog does in
		/// try/finally.
		/// </summary>
		public void BeginUpdate()
		{
			_UpdateCount++;
		}

		/// <summary>
		/// When the outermost batch ends, one notification covers the whole list; a call at depth
		/// zero does not go negative and still sends it.
		/// </summary>
		public void EndUpdate()
		{
			if (_UpdateCount > 0)
			{
				_UpdateCount--;
			}

			if (_UpdateCount == 0)
			{
				NotifyCollectionChanged(_Dialogs);
				RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		public bool IsUpdating
		{
			get
			{
				return _UpdateCount > 0;
			}
		}

		#region Find methods

		/// <summary>
		/// Returns null for a null, empty or unknown id; the indexer below throws instead.
		/// </summary>
		internal DialogData FindDialogById(string id)
		{
			if (string.IsNullOrEmpty(id) || !_Dialogs.ContainsKey(id))
			{
				return null;
			}
			return _Dialogs[id];
		}

		public DialogData FindDialogForContact(string contact_id)
		{
			if (string.IsNullOrEmpty(contact_id) || !_contactsDialog.ContainsKey(contact_id))
			{
				return null;
			}
			// With several dialogs for one contact, the earliest added wins; an emptied index
			// entry also yields null.
			return _contactsDialog[contact_id].FirstOrDefault();
		}

		public IEnumerable<DialogData> FindDialogsForContact(string contact_id)
		{
			if (string.IsNullOrEmpty(contact_id) || !_contactsDialog.ContainsKey(contact_id))
			{
				// Never returns null; a found entry is the live index collection, not a copy.
				return new DialogData[0];
			}
			return _contactsDialog[contact_id];
		}

		/// <summary>
		/// Like BindToDialog, but falls back by contact for any contact type; a RedirectDialogData,
		/// checked by exact runtime type, is matched by its Client's contact, and a successful
		/// fallback writes the dialog id back into the entity.
		/// </summary>
		public DialogData FindDialog(EntityData entity)
		{
			if (entity == null)
			{
				return null;
			}

			DialogData dialog = FindDialogById(entity.DialogId);
			if (dialog == null && entity.Contact != null)
			{
				if (entity.GetType() == typeof(RedirectDialogData))
				{
					dialog = FindDialogForContact(((RedirectDialogData)entity).Client.Contact.Id);
				}
				else
				{
					dialog = FindDialogForContact(entity.Contact.Id);
				}

				if (dialog != null)
				{
					entity.DialogId = dialog.Id;
				}
			}
			return dialog;
		}

		public IEnumerable<DialogData> GetDialogsForGroups(IEnumerable<string> groups)
		{
			return GetDialogList(groups);
		}

		public IEnumerable<DialogData> GetDialogsForContact(string contact_id)
		{
			// Ids compare as strings, so a null contact_id matches only contacts whose Id is null.
			return GetDialogList().Where(item => item.Contact != null && item.Contact.Id == contact_id);
		}

		/// <summary>
		/// With no groups this returns the live store itself; otherwise a lazy query for dialogs
		/// sharing at least one group, re-run on each enumeration.
		/// </summary>
		internal IEnumerable<DialogData> GetDialogList(IEnumerable<string> groups = null)
		{
			if (groups == null)
			{
				return _Dialogs;
			}

			return _Dialogs.Where(item => item.Contact.Groups != null && item.Contact.Groups.Intersect(groups).FirstOrDefault() != null);
		}

		#endregion

		#region Methods for adding and removing dialogs

		public void AddDialog(DialogData dialog)
		{
			AddDialog(new DialogData[] { dialog });
		}

		/// <summary>
		/// Adds dialogs as one batch so listeners get a single notification; a null item throws
		/// ArgumentException and an id already present, even one added earlier in the same batch,
		/// throws InvalidOperationException, leaving earlier items in memory with nothing written
		/// to the database.
		/// </summary>
		public void AddDialog(IEnumerable<DialogData> dialogs)
		{
			if (dialogs == null)
			{
				throw new ArgumentNullException();
			}

			BeginUpdate();

			try
			{
				foreach (var dialog in dialogs)
				{
					if (dialog == null)
					{
						throw new ArgumentException();
					}

					if (FindDialogById(dialog.Id) != null)
					{
						throw new InvalidOperationException();
					}

					// Each dialog goes into the store, gets its history handlers and joins the
					// contact index, keeping all three in step.
					_Dialogs.Add(dialog);
					Subscribe(dialog);
					AddDialogToContactDialogs(dialog);
				}
			}
			finally
			{
				EndUpdate();
			}

			// Skipped during LoadFrom, where Initialized is false, so loaded dialogs are not
			// inserted again; otherwise dialogs and their existing messages are persisted, with
			// addToDialog false writing messages without re-adding them or raising entity events.
			if (Initialized)
			{
				DataProviderFactory.Instance.NewProvider().InsertDialog(dialogs);
				foreach (var dialog in dialogs)
				{
					if (dialog.Messages.Count > 0)
					{
						foreach (var container in dialog.Messages)
						{
							AddData(dialog, container.Entity, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the index entry the first time a contact id is seen.
		/// </summary>
		void AddDialogToContactDialogs(DialogData item)
		{
			string contact_id = item.Contact.Id;
			if (!_contactsDialog.ContainsKey(contact_id))
			{
				_contactsDialog[contact_id] = new Collection<DialogData>();
			}
			_contactsDialog[contact_id].Add(item);
		}

		void Subscribe(DialogData dialog)
		{
			dialog.MessageHistoryAdding += Dialog_MessageHistoryChanging;
			dialog.MessageHistoryAdded += Dialog_MessageHistoryChanged;
		}

		public void AddDialog(ContactData contact)
		{
			if (contact == null)
			{
				throw new ArgumentNullException();
			}
			AddDialog(new ContactData[] { contact });
		}

		public void AddDialog(IEnumerable<ContactData> contacts)
		{
			if (contacts == null)
			{
				throw new ArgumentNullException();
			}

			// Each contact gets a new GUID id and the provider's alias if one exists, otherwise
			// its name; ContactAliasProvider must be set before this runs.
			var dialogs = from item in contacts
						  select new
						  {
							  item,
							  alias = ContactAliasProvider.AliasExist(item.Id) ? ContactAliasProvider[item.Id] : item.Name
						  } into a
						  select new DialogData(NewDialogId(), a.item)
						  {
							  Alias = a.alias
						  };

			// ToArray fixes the dialogs once; AddDialog enumerates its argument more than once,
			// and a lazy query would build new dialogs with new ids each time.
			AddDialog(dialogs.ToArray());
		}

		#endregion

		/// <summary>
		/// Ids are gathered before the store is emptied so the database delete can name them;
		/// deleteFromDb false keeps the rows, as on a contact Reset or a failed load.
		/// </summary>
		public void Clear(bool deleteFromDb = true)
		{
			if (deleteFromDb)
			{
				LinkedList<string> dialog_ids = new LinkedList<string>();
				foreach (var dialog in _Dialogs)
				{
					dialog_ids.AddLast(dialog.Id);
				}
				DataProviderFactory.Instance.NewProvider().DeleteDialog(dialog_ids);
			}
			_Dialogs.Clear();
			_contactsDialog.Clear();
		}

		public void RemoveDialog(string id)
		{
			var dialog = FindDialogById(id);
			RemoveDialog(dialog);
		}

		/// <summary>
		/// Does nothing unless the dialog was in the store; then detaches its handlers, drops it
		/// from its contact's index entry and deletes its row.
		/// </summary>
		public void RemoveDialog(DialogData dialog)
		{
			if (_Dialogs.Remove(dialog))
			{
				Unsubscribe(dialog);
				_contactsDialog[dialog.Contact.Id].Remove(dialog);
				DataProviderFactory.Instance.NewProvider().DeleteDialog(dialog.Id);
			}
		}

		void Unsubscribe(DialogData dialog)
		{
			dialog.MessageHistoryAdding -= Dialog_MessageHistoryChanging;
			dialog.MessageHistoryAdded -= Dialog_MessageHistoryChanged;
		}

		/// <summary>
		/// Removes only the contact's first dialog; a null contact is ignored.
		/// </summary>
		public void RemoveDialog(ContactData contact)
		{
			if (contact == null)
			{
				return;
			}
			DialogData dialog = FindDialogForContact(contact.Id);
			RemoveDialog(dialog);
		}

		#region Events

		/// <summary>
		/// Re-raises a dialog's history events with the manager as sender and the dialog in the
		/// arguments.
		/// </summary>
		void Dialog_MessageHistoryChanging(object sender, EventArgs e)
		{
			OnMessageHistoryAdding((DialogData)sender);
		}

		void Dialog_MessageHistoryChanged(object sender, EventArgs e)
		{
			OnMessageHistoryAdded((DialogData)sender);
		}

		#endregion

		#region Methods for create DialogData object

		/// <summary>
		/// Dialog ids are GUID strings, new on each call.
		/// </summary>
		public static string NewDialogId()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Builds but does not add a dialog from a client entity, keeping its dialog id, subject
		/// and info; with bind_contact an existing ContactsManager contact is reused, otherwise a
		/// new contact is made in the configured client groups, and an inner ArgumentNullException
		/// is reported as ArgumentException.
		/// </summary>
		public static DialogData NewDialog(ClientData entity, bool bind_contact = true)
		{
			if (entity == null)
			{
				throw new ArgumentNullException();
			}
			if (entity.Contact == null)
			{
				throw new ArgumentException();
			}
			try
			{
				ContactsManager contact_manager = ContactsManager.Instance;
				ContactData contact_reference;
				string id = entity.Contact.Id;
				if (bind_contact && contact_manager.Contains(id))
				{
					contact_reference = contact_manager[id];
				}
				else
				{
					contact_reference = ContactsManager.NewContact(entity.Contact.Id, entity.Contact.Name, Settings.Default.ClientGroups.Cast<string>().ToList());
				}
				return new DialogData(entity.DialogId, contact_reference)
				{
					Subject = entity.Subject,
					Info = entity.Info,
				};
			}
			catch (ArgumentNullException)
			{
				throw new ArgumentException();
			}
		}

		#endregion

		#region Properties

		public ReadOnlyObservableCollection<DialogData> Dialogs
		{
			get
			{
				// A new read-only wrapper is made on every read, so each CollectionChanged event
				// has a different sender object over the same store.
				return new ReadOnlyObservableCollection<DialogData>(_Dialogs);
			}
		}

		public IEnumerable<DialogData> OperatorsDialogs
		{
			get
			{
				// Lazy query re-run on each enumeration: higher presence first, then by alias.
				var result = from item in _Dialogs
							 where ContactsManager.IsOperator(item.Contact)
							 orderby item.Contact.Presence descending, item.Alias
							 select item;
				return result;
			}
		}

		public IEnumerable<DialogData> ClientsDialogs
		{
			get
			{
				// Client dialogs without a Begin time are left out; the rest are newest first.
				var result = from item in _Dialogs
							 where ContactsManager.IsClient(item.Contact) && item.Begin != null
							 orderby item.Begin.Value descending
							 select item;
				return result;
			}
		}

		/// <summary>
		/// Unlike FindDialogById, an unknown id throws KeyNotFoundException.
		/// </summary>
		public DialogData this[string id]
		{
			get
			{
				var dialog = FindDialogById(id);
				if (dialog == null)
				{
					throw new KeyNotFoundException();
				}
				return dialog;
			}
		}

		/// <summary>
		/// Set by NotifyCollectionChanged from the items of the latest notification.
		/// </summary>
		public bool HasOperatorsDialogs
		{
			get;
			private set;
		}

		public bool HasClientsDialogs
		{
			get;
			private set;
		}

		#endregion

		#region Methods for work with messages history

		/// <summary>
		/// Entities that match no dialog, by id or by contact, are dropped without error.
		/// </summary>
		public void AddData(EntityData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException();
			}
			var dialog = FindDialog(data);
			if (dialog == null)
			{
				return;
			}
			AddData(dialog, data);
		}

		internal void AddData(DialogData dialog, EntityData data, bool addToDialog = true)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			AddData(dialog, new EntityData[] { data }, addToDialog);
		}

		internal void AddData(DialogData dialog, IEnumerable<EntityData> collection, bool addToDialog = true)
		{
			if (dialog == null)
			{
				throw new ArgumentNullException("dialog");
			}
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			else
			{
				// Appending is an insert at the current message count.
				InsertData(dialog, collection, dialog.Messages.Count, addToDialog);
			}
		}

		internal void InsertData(DialogData dialog, EntityData data, int index, bool insertToDialog = true)
		{
			if (dialog == null)
			{
				throw new ArgumentNullException("dialog");
			}
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			InsertData(dialog, new EntityData[] { data }, index, insertToDialog);
		}

		/// <summary>
		/// With insertToDialog, EntityAdding and EntityAdded share one arguments object around the
		/// in-memory insert; the database insert happens either way, and the collection is
		/// enumerated for each step.
		/// </summary>
		internal void InsertData(DialogData dialog, IEnumerable<EntityData> collection, int index, bool insertToDialog = true)
		{
			if (insertToDialog)
			{
				var args = new EntityCollectionAddedEventArgs(dialog, collection);
				OnEntityAdding(args);
				dialog.Messages.InsertRange(index, collection.Select(item => new EntityContainer(item)));
				OnEntityAdded(args);
			}

			DataProviderFactory.Instance.NewProvider().InsertData(collection);
		}

		#region Events

		public event EventHandler<EntityCollectionAddedEventArgs> EntityAdding;

		/// <summary>
		/// Handler exceptions are traced with the arguments attached and swallowed, so a failing
		/// subscriber does not stop the insert.
		/// </summary>
		void OnEntityAdding(EntityCollectionAddedEventArgs args)
		{
			if (EntityAdding != null)
			{
				try
				{
					EntityAdding(this, args);
				}
				catch (Exception exp)
				{
					exp.Data["Arguments"] = SafeConverterObjectToString.ToString(args);
					EventTracer.TraceData(TraceEventType.Error, 0, exp);
				}
			}
		}

		public event EventHandler<EntityCollectionAddedEventArgs> EntityAdded;

		void OnEntityAdded(EntityCollectionAddedEventArgs args)
		{
			if (EntityAdded != null)
			{
				try
				{
					EntityAdded(this, args);
				}
				catch (Exception exp)
				{
					exp.Data["Arguments"] = SafeConverterObjectToString.ToString(args);
					EventTracer.TraceData(TraceEventType.Error, 0, exp);
				}
			}
		}

		public event EventHandler<DialogEventArgs> MessageHistoryAdding;

		/// <summary>
		/// Unlike the entity events, exceptions from these handlers are not caught and reach the
		/// dialog raising the history event.
		/// </summary>
		void OnMessageHistoryAdding(DialogData dialog)
		{
			if (MessageHistoryAdding != null)
			{
				MessageHistoryAdding(this, new DialogEventArgs(dialog));
			}
		}

		public event EventHandler<DialogEventArgs> MessageHistoryAdded;

		void OnMessageHistoryAdded(DialogData dialog)
		{
			if (MessageHistoryAdded != null)
			{
				MessageHistoryAdded(this, new DialogEventArgs(dialog));
			}
		}

		#endregion

		#endregion

		#region Methods and properties for work with "AutoCreateDialogGroups" parameters

		public IEnumerable<string> AutoCreateDialogGroups
		{
			get;
			set;
		}

		public bool MustAutoCreateDialogFor(string group)
		{
			if (string.IsNullOrEmpty(group))
			{
				return false;
			}
			return MustAutoCreateDialogFor(new string[] { group });
		}

		/// <summary>
		/// True when the groups share at least one name with the configured list, false if either
		/// side is null or empty; configured {A, B} and groups {B, C} meet in B, so true.
		/// </summary>
		public bool MustAutoCreateDialogFor(IEnumerable<string> groups)
		{
			if (groups == null || groups.Count() == 0 || AutoCreateDialogGroups == null || AutoCreateDialogGroups.Count() == 0)
			{
				return false;
			}
			return AutoCreateDialogGroups.Intersect(groups).FirstOrDefault() != null;
		}

		#endregion

		#region Methods and properties for work with "DisableCloseDialogFor" parameters

		public IEnumerable<string> DisableCloseDialogGroups
		{
			get;
			set;
		}

		public bool MustDisableCloseDialogFor(string group)
		{
			if (string.IsNullOrEmpty(group))
			{
				return false;
			}
			return MustDisableCloseDialogFor(new string[] { group });
		}

		/// <summary>
		/// Same overlap test as MustAutoCreateDialogFor, against the close-disabling groups.
		/// </summary>
		public bool MustDisableCloseDialogFor(IEnumerable<string> groups)
		{
			if (groups == null || groups.Count() == 0 || DisableCloseDialogGroups == null || DisableCloseDialogGroups.Count() == 0)
			{
				return false;
			}
			return DisableCloseDialogGroups.Intersect(groups).FirstOrDefault() != null;
		}

		#endregion

		#region Event handlers and methods for raise events

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Handler failures are traced and swallowed.
		/// </summary>
		void RaiseCollectionChangedEvent(NotifyCollectionChangedEventArgs args)
		{
			if (CollectionChanged != null)
			{
				try
				{
					CollectionChanged(Dialogs, args);
				}
				catch (Exception exp)
				{
					EventTracer.TraceData(TraceEventType.Error, 0, exp);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		void RaisePropertyChangedEvent(string propertyName)
		{
			if (PropertyChanged != null)
			{
				try
				{
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
				catch (Exception exp)
				{
					exp.Data["PropertyName"] = SafeConverterObjectToString.ToString(propertyName);
					EventTracer.TraceData(TraceEventType.Error, 0, exp);
				}
			}
		}

		#endregion

		/// <summary>
		/// Re-points entities whose contact id equals contact_id to the given contact; entities
		/// without a contact are skipped.
		/// </summary>
		public void ReplaceContact(IEnumerable<EntityContainer> messages, string contact_id, ContactData contact)
		{
			if (messages == null)
			{
				throw new ArgumentNullException("messages");
			}
			var collection = messages.Where(item => item.Entity.Contact != null && item.Entity.Contact.Id == contact_id);
			foreach (var item in collection)
			{
				item.Entity.Contact = contact;
			}
		}

		public bool Initialized
		{
			get;
			private set;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void Initialize()
		{
			if (Initialized)
			{
				return;
			}

			LoadSettings(Settings.Default);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void LoadSettings(Settings settings)
		{
			Initialized = false;
			try
			{
				AutoCreateDialogGroups = Settings.Default.AutoCreateDialogForGroups.Cast<string>();
				DisableCloseDialogGroups = Settings.Default.DisableCloseDialogForGroups.Cast<string>();
			}
			finally
			{
				Initialized = true;
			}
		}

		/// <summary>
		/// Загружает из БД диалоги, относящиеся к указанному владельцу.
		/// </summary>
		/// <param name="db">Контекст БД.</param>
		/// <param name="owner">Владелец диалогов.</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void LoadFrom(DatabaseContext db, ContactListItemData owner)
		{
			Initialized = false;

			try
			{
				var owner_dialogs = from item in db.Dialogs
							  where (item.Contact != null && item.Contact.Owner != null && item.Contact.Owner.Id == owner.Id)
								  || (item.Contact != null && item.Contact.Id == owner.Id)
							  select item;

				AppManager manager = AppManager.Instance;

				ContactsManager contact_manager = ContactsManager.Instance;

				foreach (var item in owner_dialogs)
				{
					DialogData dialog = DialogDataConverter.ConvertBack(item);
					string alias;
					if (ContactAliasProvider.AliasExist(dialog.Contact.Id))
					{
						alias = ContactAliasProvider[dialog.Contact.Id];
					}
					else
					{
						alias = (dialog.Info != null && !string.IsNullOrEmpty(dialog.Info.Name)) ? dialog.Info.Name : dialog.Contact.Name;
					}
					dialog.Alias = alias;
					// Closed dialogs get an incoming end-of-dialog notice appended, stamped with
					// End, which must have a value here.
					if (dialog.IsClosed)
					{
						var collection = dialog.Messages;
						var endDialogNotification = new EndDialogNotificationData()
						{
							DialogId = dialog.Id,
							Direction = DirectionType.Incoming,
							Contact = dialog.Contact,
							Created = dialog.End.Value,
						};
						collection.Add(new EntityContainer(endDialogNotification));
					}
					else
					{
						// Отправить сообщения об отмене ожидания.
						manager.SendWaitingMessages(dialog);
					}

					// The dialog and each of its messages are bound to ContactsManager contacts
					// before the dialog is added.
					contact_manager.BindContact(dialog);

					foreach (var entity in dialog.Messages)
					{
						var data = (EntityData)entity;
						contact_manager.BindContact(data);
						contact_manager.BindSender(data);
					}

					AddDialog(dialog);
					dialog.ChatState = ChatStateType.Inactive;

					if (dialog.IsOpened)
					{
						dialog.RefreshHistory(manager.AuthorizedContact);
						dialog.RequestHistoryInfoByAllDialogs(manager.AuthorizedContact);
					}
					else if (dialog.IsClosed && Settings.Default.AutoHideClosedDialogTimeout != TimeSpan.Zero)
					{
						// A zero timeout turns off scheduled hiding of closed dialogs.
						manager.CloseDialogPending(dialog, Settings.Default.AutoHideClosedDialogTimeout, false);
					}
				}
			}
			catch
			{
				// On any failure the partly loaded state is cleared; Initialized is still false
				// here, so Clear's own collection events are not forwarded, and Clear(false) keeps
				// these dialogs in the database before the exception is rethrown.
				Clear(false);
				throw;
			}
			finally
			{
				Initialized = true;

				// Sent even after a failure, when Clear has emptied the store, so views show the
				// empty list.
				NotifyCollectionChanged(_Dialogs);
			}
		}

		/// <summary>
		/// Очищает состояние диалогов.
		/// <br/> В результате выполнения данного метода значение <see cref="DialogsManager.Initialized"/> устанавливается в значение <b>false</b>.
		/// </summary>
		/// <remarks>
		/// Выполняется при смене подключения.
		/// </remarks>
		public void Reset()
		{
			// Initialized is true while Clear runs so any change it raises is forwarded and rows
			// are deleted, then false so a later Initialize or LoadFrom starts again.
			Initialized = true;
			try
			{
				Clear(true);
			}
			finally
			{
				Initialized = false;
			}
		}

		/// <summary>
		/// Обновляет отображение виджета диалогов.
		/// <br/>
		/// Выполняется при изменении некоторых настроек приложения.
		/// </summary>
		public void UpdateDialogsView()
		{
			NotifyCollectionChanged(_Dialogs);
		}

		#region Static methods

		/// <summary>
		/// A dialog without a contact surfaces as ArgumentException wrapping the original.
		/// </summary>
		public static bool IsOperatorsDialog(DialogData dialog)
		{
			if (dialog == null)
			{
				throw new ArgumentNullException();
			}
			try
			{
				return ContactsManager.IsOperator(dialog.Contact);
			}
			catch (ArgumentNullException exp)
			{
				throw new ArgumentException("Contact property is empty!", exp);
			}
		}

		/// <summary>
		/// An empty id throws; an id not in the store gives false.
		/// </summary>
		public static bool IsOperatorsDialog(string dialog_id)
		{
			if (string.IsNullOrEmpty(dialog_id))
			{
				throw new ArgumentNullException();
			}
			var dialog = DialogsManager.Instance.FindDialogById(dialog_id);
			if (dialog == null)
			{
				return false;
			}
			try
			{
				return ContactsManager.IsOperator(dialog.Contact);
			}
			catch (ArgumentNullException exp)
			{
				throw new ArgumentException("Contact property is empty!", exp);
			}
		}

		public static bool IsClientsDialog(DialogData dialog)
		{
			if (dialog == null)
			{
				throw new ArgumentNullException();
			}
			try
			{
				return ContactsManager.IsClient(dialog.Contact);
			}
			catch (ArgumentNullException exp)
			{
				throw new ArgumentException("Contact property is empty!", exp);
			}
		}

		public static bool IsClientsDialog(string dialog_id)
		{
			if (string.IsNullOrEmpty(dialog_id))
			{
				throw new ArgumentNullException();
			}
			var dialog = DialogsManager.Instance.FindDialogById(dialog_id);
			if (dialog == null)
			{
				return false;
			}
			try
			{
				return ContactsManager.IsClient(dialog.Contact);
			}
			catch (ArgumentNullException exp)
			{
				throw new ArgumentException("Contact property is empty!", exp);
			}
		}

		/// <summary>
		/// Exact type match only; subclasses of these four types are rejected.
		/// </summary>
		public static bool CanAddToDialog(Type entity_type)
		{
			return entity_type == typeof(MessageData) ||
					entity_type == typeof(RedirectDialogData) ||
					entity_type == typeof(EndDialogNotificationData) ||
					entity_type == typeof(ComposingMessageData);
		}

		public static bool CanAddToDialog(EntityData entity)
		{
			if (entity == null)
			{
				return false;
			}
			return CanAddToDialog(entity.GetType()) && DataChecker.Check(entity);
		}

		/// <summary>
		/// False for a null or closed dialog or a differing DialogId; the entity must also pass the
		/// type test and DataChecker.
		/// </summary>
		public static bool CanAddToDialog(EntityData entity, DialogData dialog)
		{
			if (dialog == null || dialog.IsClosed)
			{
				return false;
			}
			return CanAddToDialog(entity) && entity.DialogId == dialog.Id;
		}

		#endregion
	}
}
