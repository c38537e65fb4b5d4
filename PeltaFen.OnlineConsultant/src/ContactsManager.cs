/*
 * Keeps the application's single in-memory contact list, splits it into operators and clients by
 * group membership, and mirrors additions, updates and removals to the database through a fresh
 * data provider on each call. Changes to the keyed collection pass through
 * Contacts_CollectionChanged. It forwards the event, then raises property-change and
 * OperatorsChanged/ClientsChanged notifications for the side that was touched, unless the manager
 * is not initialized or a BeginUpdate/EndUpdate batch is open. Initialized gates inserts,
 * RemoveContact deletions and dialog auto-creation, so LoadFrom clears it while reading stored
 * rows and sets it again afterwards. Alias changes from an attached AliasProvider rename the
 * matching contact and persist the new name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading;
using System.Diagnostics;
using Evrolor.OnlineConsultant.Common;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.OnlineConsultant.Db.Model.Converters;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Data.Provider;
using PelsaVo.Shared;

using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;
using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;

namespace PeltaFen.OnlineConsultant
{
	/// <summary>
	/// Also implements INotifyCollectionChanged. The event is re-raised with a read-only view of
	/// the contacts as its sender instead of the inner collection.
	/// </summary>
	internal sealed class ContactsManager : NotifyingData, INotifyCollectionChanged
	{
		#region ctor/dtor
		private static ContactsManager _Instance;
		public static ContactsManager Instance
		{
			get
			{
				return _Instance;
			}
		}

		/// <summary>
		/// The group lists are read before the instance is created, so classification has them from
		/// the start. Cast is deferred and reads the settings collection each time it is
		/// enumerated.
		/// </summary>
		static ContactsManager()
		{
			_operatorsGroups = Properties.Settings.Default.OperatorGroups.Cast<string>();
			_clientsGroups = Properties.Settings.Default.ClientGroups.Cast<string>();
			_Instance = new ContactsManager();
		}
		/// <summary>
		/// Nesting depth of BeginUpdate calls. While it is above zero, per-item notifications are
		/// suppressed.
		/// </summary>
		private int _UpdateCount = 0;

		public ContactsManager()
		{
			_syncContext = SynchronizationContext.Current;
			_Contacts = new ObservableCollectionWithMappingOfContacts();
			_Contacts.CollectionChanged += Contacts_CollectionChanged;

			var settings = Properties.Settings.Default;
			// Every settings reload runs LoadSettings again, and that call resets Initialized.
			settings.SettingsLoaded += (sender, args) => LoadSettings((Properties.Settings)sender);

			Initialize();
		}
		private void Contacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// During loading or a batch nothing is forwarded. EndUpdate and LoadFrom send one
			// combined notification later instead.
			if (!Initialized || IsUpdating) return;
			RaiseCollectionChangedEvent(e);

			// Move, Replace and Remove are classified by OldItems. Reset has no item list, so null
			// is passed and both sides are announced.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					NotifyCollectionChanged(e.NewItems);
					break;
				case NotifyCollectionChangedAction.Move:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Remove:
					NotifyCollectionChanged(e.OldItems);
					break;
				case NotifyCollectionChangedAction.Reset:
					NotifyCollectionChanged(null);
					break;
			}
		}

		/// <summary>
		/// Each side is raised at most once per call, however many items match. Example: [operator
		/// A, client B] raises both sides, [client B] raises only Clients, and an empty list raises
		/// nothing.
		/// </summary>
		private void NotifyCollectionChanged(IList collection)
		{
			if (collection != null)
			{
				var operators = collection.Cast<ContactData>().Where(item => isOperator(item));
				if (operators.FirstOrDefault() != null)
				{
					RaiseOperatorsCollectionChanged();
				}

				var clients = collection.Cast<ContactData>().Where(item => isClient(item));
				if (clients.FirstOrDefault() != null)
				{
					RaiseClientsCollectionChanged();
				}
			}
			else
			{
				RaiseOperatorsCollectionChanged();
				RaiseClientsCollectionChanged();
			}
		}
		#endregion

		/// <summary>
		/// Calls nest: Begin, Begin, End leaves the count at 1 with no notification, and the second
		/// End notifies.
		/// </summary>
		public void BeginUpdate()
		{
			_UpdateCount++;
		}

		public void EndUpdate()
		{
			// Extra EndUpdate calls never push the count below zero. When the count is already
			// zero they still notify.
			if (_UpdateCount > 0) _UpdateCount--;
			// Only the side events are sent for the whole list. The individual CollectionChanged
			// events suppressed during the batch are not replayed.
			if (_UpdateCount == 0) NotifyCollectionChanged(_Contacts);
		}

		public bool IsUpdating
		{
			get { return _UpdateCount > 0; }
		}

		/// <summary>
		/// Replaces the entity's contact with the managed instance that has the same Id, so later
		/// changes to that contact are visible through the entity. Returns false when there is no
		/// contact or the lookup throws.
		/// </summary>
		public bool BindContact(EntityData entity)
		{
			if (entity.Contact == null) return false;
			try
			{
				var contact = this[entity.Contact.Id];
				entity.Contact = contact;
				return true;
			}
			catch { return false; }
		}

		public bool BindContact(DialogData dialog)
		{
			if (dialog.Contact == null) return false;
			try
			{
				var contact = this[dialog.Contact.Id];
				dialog.Contact = contact;
				return true;
			}
			catch { return false; }
		}

		public bool BindSender(EntityData entity)
		{
			if (entity.Sender == null) return false;
			try
			{
				var contact = this[entity.Sender.Id];
				entity.Sender = contact;
				return true;
			}
			catch { return false; }
		}

		/// <summary>
		/// Exact, case-sensitive match, evaluated lazily.
		/// </summary>
		private IEnumerable<ContactData> ContactByName(string name)
		{
			return _Contacts.Where(item => item.Name == name);
		}

		public ReadOnlyObservableCollection<PeltaFen.OnlineConsultant.Data.ContactData> Contacts
		{
			// A new read-only wrapper is returned on each call. It still reflects the live
			// collection.
			get { return new ReadOnlyObservableCollection<ContactData>(_Contacts); }
		}

		public PeltaFen.OnlineConsultant.Data.ContactData this[string id]
		{
			get
			{
				return _Contacts[id];
			}
			// Replaces a contact already stored under the id at its position, or appends the value
			// when the lookup throws.
			private set
			{
				if (value == null) throw new ArgumentNullException();
				ContactData c = null;
				try
				{
					 c = _Contacts[id];
				}
				catch { }
				if (c != null)
				{
					int index = Contacts.IndexOf(c);
					_Contacts[index] = value; 
				}
				else
					_Contacts.Add(value);
			}
		}

		/// <summary>
		/// Deferred query, evaluated again on each enumeration and ordered by Name.
		/// </summary>
		public IEnumerable<PeltaFen.OnlineConsultant.Data.ContactData> Operators
		{
			get
			{
				var operators = from item in _Contacts
								where IsOperator(item)
								orderby item.Name
								select item;
				return operators;
			}
		}

		public IEnumerable<PeltaFen.OnlineConsultant.Data.ContactData> OnlineOperators
		{
			get
			{
				// Available and Away both count as online. The name order of Operators is kept.
				var onlines = from item in Operators
							  where item.Presence == ContactPresenceType.Available || item.Presence == ContactPresenceType.Away
							  select item;
				return onlines;
			}
		}

		public bool HasOnlineOperators()
		{
			return OnlineOperators.Count() > 0;
		}

		/// <summary>
		/// The online subset derives from the operator list, so its property pair is raised here as
		/// well.
		/// </summary>
		private void RaiseOperatorsCollectionChanged()
		{
			RaisePropertyChangingEvent("Operators");
			RaisePropertyChangedEvent("Operators");

			RaiseOperatorsChanged();
			RaiseOnlineOperatorsChanged();
		}

		private void RaiseOnlineOperatorsChanged()
		{
			RaisePropertyChangingEvent("OnlineOperators");
			RaisePropertyChangedEvent("OnlineOperators");
		}

		public IEnumerable<PeltaFen.OnlineConsultant.Data.ContactData> Clients
		{
			get
			{
				// Every contact outside the operator groups, in collection order. Read through the
				// singleton's view.
				var clients = from item in Instance.Contacts
							  where IsClient(item)
							  select item;
				return clients;
			}
		}

		private void RaiseClientsCollectionChanged()
		{
			RaisePropertyChangingEvent("Clients");
			RaisePropertyChangedEvent("Clients");

			RaiseClientsChanged();
		}

		public event EventHandler ClientsChanged;

		private void RaiseClientsChanged()
		{
			if (ClientsChanged != null)
				ClientsChanged(this, EventArgs.Empty);
		}

		public event EventHandler OperatorsChanged;

		private void RaiseOperatorsChanged()
		{
			if (OperatorsChanged != null)
				OperatorsChanged(this, EventArgs.Empty);
		}

		public AliasProvider<string> AliasProvider
		{
			get { return _AliasProvider; }
			// Assigning the same provider is ignored, so the handler is never attached twice. Null
			// detaches the current provider.
			set
			{
				if (_AliasProvider == value) return;
				Unsubscribe(_AliasProvider);
				_AliasProvider = value;
				Subscribe(_AliasProvider);
			}
		}
		private void Subscribe(AliasProvider<string> provider)
		{
			if (provider != null)
			{
				provider.AliasChanged += new AliasChangedEventHandler<string>(AliasProvider_AliasChanged);
			}
		}
		private void Unsubscribe(AliasProvider<string> provider)
		{
			if (provider != null)
			{
				// Removal with a new delegate works because delegates compare by target and
				// method.
				provider.AliasChanged -= new AliasChangedEventHandler<string>(AliasProvider_AliasChanged);
			}
		}
		/// <summary>
		/// args.Object carries the contact Id. Ids not in the list are ignored.
		/// </summary>
		void AliasProvider_AliasChanged(object sender, AliasChangedEventArgs<string> args)
		{
			var contactId = args.Object;
			var contact = _Contacts.Where(c => c.Id == contactId).FirstOrDefault();
			if (contact != null)
			{
				contact.Name = args.Alias;
				// A clone is persisted, so the database layer does not receive the live instance.
				Db.DataProviderFactory.Instance.NewProvider().UpdateContact((ContactListItemData)contact.Clone());
			}
		}

		/// <summary>
		/// Wraps the list item in a new ContactData and returns that instance.
		/// </summary>
		public ContactData AddContact(ContactListItemData contact)
		{
			if (contact == null) throw new ArgumentNullException();
			var c = new ContactData(contact);
			AddContact(c);
			return c;
		}

		public void AddContact(ContactData contact)
		{
			if (contact == null) throw new ArgumentNullException();
			// A duplicate Id throws before anything is added or written.
			if (Contains(contact.Id)) throw new ArgumentException();

			_Contacts.Add(contact);
			if (Initialized)
			{
				// A contact equal by Id to the authorized user is stored without an owner. Any
				// other contact is owned by the authorized user, which matches the owner filter in
				// LoadFrom.
				var owner = ContactData.ComparerById.Instance.Equals(AppManager.Instance.AuthorizedContact, contact) ? null : AppManager.Instance.AuthorizedContact;
				Db.DataProviderFactory.Instance.NewProvider().InsertContact(contact, owner);

				// For contacts in auto-dialog groups, a dialog is created and its chat state is
				// set to Composing.
				if (DialogsManager.Instance.MustAutoCreateDialogFor(contact.Groups))
				{
					DialogsManager.Instance.AddDialog(contact);
					var dlg = DialogsManager.Instance.FindDialogForContact(contact.Id);
					dlg.ChatState = ChatStateType.Composing;
				}
				if (IsOperator(contact))
				{
					RaiseOperatorsCollectionChanged();
					RaiseOnlineOperatorsChanged();
				}
				if (IsClient(contact))
				{
					RaiseClientsCollectionChanged();
				}
			}
		}

		public IEnumerable<ContactData> AddContact(IEnumerable<ContactListItemData> contacts)
		{
			if (contacts == null) throw new ArgumentNullException();
			var temp = from item in contacts
					   select new ContactData(item) { Presence = ContactPresenceType.Unavailable };
			// Materialized so that the contacts added, persisted and returned are the same
			// objects. Enumerating the query again would build new ones.
			var result = temp.ToArray();
			AddContact(result);
			return result;
		}

		/// <summary>
		/// Unlike the single-contact overload, this one does no duplicate-Id check. The sequence is
		/// enumerated again after adding, for the insert and the dialog filter, so it should be
		/// materialized.
		/// </summary>
		public void AddContact(IEnumerable<ContactData> contacts)
		{
			if (contacts == null) throw new ArgumentNullException();
			BeginUpdate();
			try
			{
				foreach (var item in contacts)
				{
					_Contacts.Add(item);
				}
			}
			finally
			{
				// Runs even if an Add throws, so the batch count is restored and the combined
				// notification is still sent.
				EndUpdate();
			}
			if (Initialized)
			{
				// Every contact in the batch is owned by the authorized user.
				Db.DataProviderFactory.Instance.NewProvider().InsertContact(contacts, AppManager.Instance.AuthorizedContact);
				var temp = from item in contacts
						   where DialogsManager.Instance.MustAutoCreateDialogFor(item.Groups)
						   select item;
				var contacts2 = temp.ToArray();
				DialogsManager.Instance.AddDialog(contacts2);
				foreach (var item in contacts2)
				{
					var dlg = DialogsManager.Instance.FindDialogForContact(item.Id);
					dlg.ChatState = ChatStateType.Composing;
				}
			}
		}

		public static ContactData NewContact(string id, string name, IEnumerable<string> groups)
		{
			var c = new ContactData(id)
					{
						Name = name,
						Groups = groups != null ? groups.ToList() : null,
					};
			return c;
		}

		/// <summary>
		/// Обновить контакт.
		/// </summary>
		/// <param name="presence">Запись с данными контакта</param>
		/// <returns>True - операция обновления выполнена успешно.</returns>
		public bool UpdateContact(PresenceData presence)
		{
			if (presence == null) throw new ArgumentNullException();
			try
			{
				// An unknown contact returns false without an exception. Only presence changes, so
				// only the online subset is announced, and only for operators.
				if (!Contains(presence.Contact.Id)) return false;
				var contact = this[presence.Contact.Id];
				contact.Presence = presence.State;

				if (isOperator(contact))
				{
					RaiseOnlineOperatorsChanged();
				}
				return true;
			}
			catch (Exception e)
			{
				// Failures are logged with the presence data attached, and false is returned.
				e.Data["Presence"] = SafeConverterObjectToString.ToString(presence);
				EventTracer.TraceData(TraceEventType.Error, 0, e);
			}
			return false;
		}

		internal void UpdateContact(ContactListItemData contact)
		{
			if (contact == null) throw new ArgumentNullException();
			// There is no existence check here, unlike the presence overload. Copy updates the
			// existing instance, so references bound earlier see the new data.
			var c = this[contact.Id];
			c.Copy(contact);
			Db.DataProviderFactory.Instance.NewProvider().UpdateContact(contact);
			// Groups may have changed, moving the contact between sides, so both lists are
			// announced.
			RaiseOperatorsCollectionChanged();
			RaiseClientsCollectionChanged();
		}

		internal void UpdateContact(IEnumerable<ContactListItemData> contacts)
		{
			if (contacts == null) throw new ArgumentNullException();
			foreach (var item in contacts)
			{
				var c = this[item.Id];
				c.Copy(item);
			}
			// All items are persisted in one call after every in-memory copy has succeeded.
			Db.DataProviderFactory.Instance.NewProvider().UpdateContact(contacts);
			RaiseOperatorsCollectionChanged();
			RaiseClientsCollectionChanged();
		}

		/// <summary>
		/// Очищает список контактов
		/// </summary>
		public void Clear(bool deleteFromDb = true)
		{
			if (deleteFromDb)
			{
				var temp = from item in _Contacts
						   select item.Id;
				// Database rows are deleted first. The in-memory Reset that follows notifies both
				// sides only while initialized.
				Db.DataProviderFactory.Instance.NewProvider().DeleteContact(temp.ToArray());
			}
			_Contacts.Clear();
		}

		/// <summary>
		/// Удалить контакт.
		/// </summary>
		public void RemoveContact(string id)
		{
			// An unknown id is a silent no-op. Other failures are logged and not rethrown.
			try
			{
				var contact = this[id];
				_Contacts.Remove(contact);
				if (Initialized)
				{
					Db.DataProviderFactory.Instance.NewProvider().DeleteContact(id);
					if (IsOperator(contact))
					{
						Db.DataProviderFactory.Instance.NewProvider().DeleteContact(id);
						if (IsOperator(contact))
						{
							RaiseOperatorsCollectionChanged();
						}
						if (IsClient(contact))
						{
							RaiseClientsCollectionChanged();
						}
					}
					if (IsClient(contact)) RaiseClientsCollectionChanged();
				}
			}
			catch (System.Collections.Generic.KeyNotFoundException) { }
			catch (Exception e)
			{
				e.Data["Id"] = SafeConverterObjectToString.ToString(id);
				EventTracer.TraceData(TraceEventType.Error, 0, e);
			}
		}

		/// <summary>
		/// Проверяет, зарегистрирован ли контакт.
		/// </summary>
		public bool Contains(string id)
		{
			try
			{
				// Existence is detected through the indexer. Any exception from the lookup counts
				// as absent.
				return this[id] != null;
			}
			catch { return false; }
		}

		public PeltaFen.OnlineConsultant.Data.ContactData FindContactByName(string name)
		{
			// Returns null when no contact has the name. Throws InvalidOperationException when two
			// or more contacts share it.
			return ContactByName(name).SingleOrDefault();
		}

		#region INotifyCollectionChanged members
		public event NotifyCollectionChangedEventHandler CollectionChanged;
		/// <summary>
		/// Subscriber exceptions are logged and not propagated, so a failing handler does not
		/// interrupt the change that raised the event.
		/// </summary>
		private void RaiseCollectionChangedEvent(NotifyCollectionChangedEventArgs args)
		{
			if (CollectionChanged != null)
			{
				try
				{
					CollectionChanged(Contacts, args);
				}
				catch (Exception e)
				{
					EventTracer.TraceData(TraceEventType.Error, 0, e);
				}
			}
		}
		#endregion

		#region static methods

		static IEnumerable<string> _operatorsGroups;
		static IEnumerable<string> _clientsGroups;

		/// <summary>
		/// A contact is an operator if any of its group names equals a configured operator group.
		/// Example: groups [Support, VIP] with operator groups [Support] gives true. Null groups
		/// give false.
		/// </summary>
		private static bool isOperator(ContactListItemData contact)
		{
			if (contact.Groups == null) return false;
			var group = contact.Groups.Intersect(_operatorsGroups).FirstOrDefault();
			return group != null;
		}

		public static bool IsOperator(ContactListItemData contact)
		{
			if (contact == null) throw new ArgumentNullException();
			return isOperator(contact);
		}

		public static bool IsOperator(string contact_id)
		{
			// Null or empty ids throw. Ids not in the list return false.
			if (string.IsNullOrEmpty(contact_id)) throw new ArgumentNullException();
			try
			{
				var contact = ContactsManager.Instance[contact_id];
				if (contact != null)
					return isOperator(contact);
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Exact complement of isOperator, so every contact is on exactly one side.
		/// </summary>
		private static bool isClient(ContactListItemData contact)
		{
			return !isOperator(contact);
		}

		public static bool IsClient(ContactListItemData contact)
		{
			if (contact == null) throw new ArgumentNullException();
			return isClient(contact);
		}

		/// <summary>
		/// An unknown id gives false here too, so the string overloads are not complements for
		/// unknown ids.
		/// </summary>
		public static bool IsClient(string contact_id)
		{
			if (string.IsNullOrEmpty(contact_id)) throw new ArgumentNullException();
			try
			{
				var contact = ContactsManager.Instance[contact_id];
				if (contact != null)
					return isClient(contact);
			}
			catch { }
			return false;
		}
		#endregion

		#region Initialization
		public bool Initialized { get; private set; }

		public void Initialize()
		{
			// Only the first call does anything.
			if (Initialized) return;
			string msg = string.Format("{0}: Инициализация объекта", this);
			LoadSettings(Properties.Settings.Default);
		}
		internal void LoadSettings(Properties.Settings settings)
		{
			string msg = string.Format(
					"{0}: Инициализация свойств объекта значениями из настроек приложения", this);
			// Initialized is false while the method runs and always true when it returns.
			Initialized = false;
			try
			{
			}
			finally
			{
				Initialized = true;
			}
		}

		/// <summary>
		/// Loads the stored contacts owned by owner. Initialized stays false while they are added,
		/// so AddContact writes nothing back to the database and creates no dialogs.
		/// </summary>
		public void LoadFrom(PeltaFen.OnlineConsultant.Db.Model.DatabaseContext db, ContactData owner)
		{
			IQueryable<PeltaFen.OnlineConsultant.Db.Model.Contact> temp;
			Stopwatch watch = null;
			Initialized = false;
			try
			{
				temp = from item in db.Contacts
					   where item.Owner != null && item.Owner.Id == owner.Id
					   select item;
				watch = null;
				// ConcurrentBag does not keep insertion order, so contacts enter the list in an
				// unspecified order. Operators is still sorted by name.
				var items = new System.Collections.Concurrent.ConcurrentBag<ContactData>();
				foreach (var item in temp)
				{
					var contact = AppContactDataConverter.ConvertBack(item);
					// A stored alias overrides the name read from the database.
					if (AliasProvider.AliasExist(contact.Id))
					{
						contact.Name = AliasProvider[contact.Id];
					}
					items.Add(contact);
				}
				var msg = string.Format("Чтение данных о контактах из БД ...{0} мсек. Прочитано: {1} записей",
					watch != null ? watch.ElapsedMilliseconds.ToString() : "?", items.Count());
				if (items.Count > 0)
				{
					AddContact(items);
				}
			}
			catch
			{
				// On failure the partly loaded list is cleared, the database is left as it is,
				// and the exception is rethrown.
				Clear(false);
				throw;
			}
			finally
			{
				// Runs on success and on failure. It marks the manager initialized and announces
				// the whole list once.
				Initialized = true;
				NotifyCollectionChanged(_Contacts);
			}
		}

		public void Reset()
		{
			// Initialized is set during Clear so the Reset event reaches subscribers. It is then
			// left false, so later adds skip persistence until initialization runs again.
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
		#endregion

		#region Поля
		/// <summary>
		/// Keyed by contact Id through its string indexer. It is the single store behind every view
		/// and query above.
		/// </summary>
		private ObservableCollectionWithMappingOfContacts _Contacts;
		private SynchronizationContext _syncContext;
		private AliasProvider<string> _AliasProvider;
		#endregion
	}
}
