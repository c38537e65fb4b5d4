/*
 * Writes contacts, dialogs, messages, redirects, sites and visitors to the database through an
 * Entity Framework DatabaseContext. Most of the actual storage logic lives in SqlCeDbHelper. Each
 * public write method only hands its private underscore-prefixed twin and its arguments to
 * ConcurrencySafeCall, which invokes it and reruns it whenever an optimistic concurrency conflict
 * escapes. Every private worker opens its own context and disposes it before returning, so a rerun
 * always starts from fresh database state and no context is shared between calls. Failures are
 * traced through EventTracer rather than thrown, so callers of the write methods never receive an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using Evrolor.OnlineConsultant.Common;
using PeltaFen.OnlineConsultant.Communication.Data;
using DataContract = PeltaFen.OnlineConsultant.Communication.Data;    // псевдоним
using DataStorage = PeltaFen.OnlineConsultant.Data;                   // псевдоним
using DbStorage = PeltaFen.OnlineConsultant.Db.Model;                 // псевдоним
using ModelConverters = PeltaFen.OnlineConsultant.Db.Model.Converters;   // псевдоним

namespace PeltaFen.OnlineConsultant.Db
{
    /// <summary>
    /// Stateless facade: it holds no fields, so the database is the only state its methods share.
    /// </summary>
    public class DataProvider
    {
        #region Вычисляемые свойства
        /// <summary>
        /// Проверка существования записи о контакте
        /// </summary>
        /// <param name="id">Идентификатор контакта</param>
        public bool ExistContact(string id, DbStorage.Contact owner = null)
        {
            // Any exception, including a missing or unreachable database, is traced with the
            // requested id and turned into false, so false means either "no such contact" or
            // "lookup failed".
            try
            {
                using(var context = new DbStorage.DatabaseContext())
                {
                    var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                    // The query stays deferred until Any(), so it can still be replaced below
                    // before anything is sent to the database.
                    var query = context.Contacts.Where(item => item.Id == id);
                    if(owner != null)
                    {
                        // Replaces rather than extends the first query, adding a filter on the
                        // owner's Id; a contact with the right Id but a different owner therefore
                        // yields false.
                        query = context.Contacts.Where(item => item.Id == id && item.Owner.Id == owner.Id);
                    }
                    return query.Any();
                }
            }
            catch(Exception e)
            {
                e.Data["Id"] = SafeConverterObjectToString.ToString(id);
                EventTracer.TraceData(TraceEventType.Error, 0, e);
                return false;
            }
        }
        #endregion

        #region  Вставка записей в БД
        public virtual void InsertContact(DataStorage.ContactData contact, DataStorage.ContactData owner = null)
        {
            // An explicit delegate type is needed because the method name is overloaded; the
            // argument order must match the parameters of _InsertContact, since DynamicInvoke
            // binds them by position.
            ConcurrencySafeCall(new Action<DataStorage.ContactData, DataStorage.ContactData>(_InsertContact), contact, owner);
        }

        /// <summary>
        /// Runs without an explicit transaction; EF's SaveChanges wraps its own statements in one,
        /// so the single insert is atomic.
        /// </summary>
        private void _InsertContact(DataStorage.ContactData contact, DataStorage.ContactData owner)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                helper.Insert(context, contact, owner);
                context.SaveChanges();
            }
        }

        public virtual void InsertContact(IEnumerable<DataStorage.ContactData> contacts, DataStorage.ContactData owner = null)
        {
            ConcurrencySafeCall(new Action<IEnumerable<DataStorage.ContactData>, DataStorage.ContactData>(_InsertContact), contacts, owner);
        }

        private void _InsertContact(IEnumerable<DataStorage.ContactData> contacts, DataStorage.ContactData owner)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                // Turning off automatic change detection avoids a scan of every tracked entity on
                // each add, which matters when the batch is large; entities added through the
                // context are still saved as inserts.
                context.Configuration.AutoDetectChangesEnabled = false;
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());

                // All contacts of the batch are committed together: if SaveChanges throws, the
                // transaction is disposed without Commit and none of them are stored.
                using(var transaction = context.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    Stopwatch stopwatch = null;
                    helper.Insert(context, contacts, owner, CancellationToken.None);
                    string text = String.Format("Добавление в контекст БД {0} записей о контактах...{1} мсек", contacts.Count(), stopwatch != null ? stopwatch.ElapsedMilliseconds.ToString() : "?");
                    
                    // SaveChanges must run before Commit; committing first would leave the pending
                    // inserts unsaved when the context is disposed.
                    context.SaveChanges();
                    transaction.Commit();
                    text = String.Format("Сохранение {0} записей о контактах в БД...{1} мсек", contacts.Count(), stopwatch != null ? stopwatch.ElapsedMilliseconds.ToString() : "?");
                }
            }
        }
        #endregion

        #region  Обновление записей в БД
        public virtual void UpdateContact(ContactListItemData contact)
        {
            ConcurrencySafeCall(new Action<ContactListItemData>(_UpdateContact), contact);
        }

        public virtual void UpdateContact(IEnumerable<ContactListItemData> contacts)
        {
            ConcurrencySafeCall(new Action<IEnumerable<ContactListItemData>>(_UpdateContact), contacts);
        }

        /// <summary>
        /// Silently ignores a contact whose Id is not in the database; the transaction is still
        /// committed, with nothing changed.
        /// </summary>
        private void _UpdateContact(ContactListItemData contact)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                using(var transaction = context.Database.BeginTransaction())
                {
                    // FirstOrDefault returns null for an unknown Id instead of throwing, which is
                    // what makes the null check below the "not found" path.
                    var item = context.Contacts.Where(item1 => item1.Id == contact.Id).FirstOrDefault();

                    if(item != null)
                    {
                        helper.Update(context, item, contact);
                        context.SaveChanges();
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Updates are applied to the tracked entities one by one, but saved with a single
        /// SaveChanges after the loop, so the whole list is stored in one transaction.
        /// </summary>
        private void _UpdateContact(IEnumerable<ContactListItemData> contacts)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());

                using(var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    foreach(var contact in contacts)
                    {
                        // Each contact costs one database query; for a list of 50 contacts that is
                        // 50 lookups before the single save.
                        var item = context.Contacts.Where(item1 => item1.Id == contact.Id).FirstOrDefault();

                        if(item != null)
                        {
                            bool repeat;
                            // Retries the update of this one entity until helper.Update stops
                            // raising a concurrency conflict, without touching the other entities
                            // already changed in the context.
                            do
                            {
                                repeat = false;
                                try
                                {
                                    helper.Update(context, item, contact);
                                }
                                catch(DbUpdateConcurrencyException e)
                                {
                                    // Overwrites the entry's original values with the current
                                    // database row, so the next attempt compares against what is
                                    // stored now and the incoming data wins over the other
                                    // writer's change.
                                    e.Entries.Single().OriginalValues.SetValues(context.Entry(e.Entries.Single().Entity).GetDatabaseValues());
                                    repeat = true;
                                }
                            }
                            while(repeat);
                        }
                    }
                    // A conflict raised here, rather than inside helper.Update, is not handled by
                    // the loop above; it leaves this method and ConcurrencySafeCall reruns the
                    // whole list with a new context.
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }
        #endregion

        #region  Удаление записей из БД
        public virtual void DeleteContact(String contactId)
        {
            ConcurrencySafeCall(new Action<string>(_DeleteContact), contactId);
        }

        /// <summary>
        /// Removal of the contact's data is done by helper.DeleteContact; this method only supplies
        /// the context and makes the delete atomic.
        /// </summary>
        private void _DeleteContact(string contactId)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                using(var transaction = context.Database.BeginTransaction())
                {
                    Stopwatch stopwatch = null;
                    helper.DeleteContact(context, contactId, CancellationToken.None);
                    context.SaveChanges();
                    var text = String.Format("Удаление всех данных о контакте '{0}' из БД...{1} мсек", contactId, stopwatch != null ? stopwatch.ElapsedMilliseconds.ToString() : "?");
                    
                    transaction.Commit();
                }
            }
        }

        public virtual void DeleteContact(IEnumerable<string> contactIds)
        {
            ConcurrencySafeCall(new Action<IEnumerable<string>>(_DeleteContact), contactIds);
        }

        private void _DeleteContact(IEnumerable<string> contactIds)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                // Both change detection and validation are switched off for the batch; removals
                // marked through the context are still executed by SaveChanges.
                context.Configuration.AutoDetectChangesEnabled = false;
                context.Configuration.ValidateOnSaveEnabled = false;
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                using(var transaction = context.Database.BeginTransaction())
                {
                    // An empty sequence still opens and commits an empty transaction.
                    foreach(var contactId in contactIds)
                    {
                        helper.DeleteContact(context, contactId, CancellationToken.None);
                    }
                    // One SaveChanges for all ids, so the deletes succeed or fail together.
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }
        #endregion


        public virtual void InsertDialog(DataStorage.DialogData dialog)
        {
            ConcurrencySafeCall(new Action<DataStorage.DialogData>(_InsertDialog), dialog);
        }

        /// <summary>
        /// Saved by a single SaveChanges without an explicit transaction.
        /// </summary>
        private void _InsertDialog(DataStorage.DialogData dialog)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                helper.Insert(context, dialog);
                context.SaveChanges();
            }
        }

        public virtual void InsertDialog(IEnumerable<DataStorage.DialogData> dialogs)
        {
            ConcurrencySafeCall(new Action<IEnumerable<DataStorage.DialogData>>(_InsertDialog), dialogs);
        }

        /// <summary>
        /// With change detection off, each dialog is added through the helper and all of them are
        /// written by the one SaveChanges at the end, which EF runs in its own transaction.
        /// </summary>
        private void _InsertDialog(IEnumerable<DataStorage.DialogData> dialogs)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                context.Configuration.AutoDetectChangesEnabled = false;
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                foreach(var item in dialogs)
                {
                    helper.Insert(context, item);
                }
                context.SaveChanges();
            }
        }

        public virtual void UpdateDialog(DataStorage.DialogData dialog)
        {
            ConcurrencySafeCall(new Action<DataStorage.DialogData>(_UpdateDialog), dialog);
        }

        /// <summary>
        /// Unlike _UpdateContact, a missing dialog is not skipped here.
        /// </summary>
        private void _UpdateDialog(DataStorage.DialogData dialog)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                // Single throws InvalidOperationException when no dialog or more than one has this
                // Id; that exception reaches ConcurrencySafeCall, which does not retry it but only
                // traces it.
                var item = context.Dialogs.Where(item1 => item1.Id == dialog.Id).Single();
                helper.Update(context, item, dialog);
                context.SaveChanges();
            }
        }

        public virtual void DeleteDialog(String dialogId)
        {
            ConcurrencySafeCall(new Action<string>(_DeleteDialog), dialogId);
        }

        private void _DeleteDialog(string dialogId)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                using(var transaction = context.Database.BeginTransaction())
                {
                    // The transaction groups whatever helper.DeleteDialog marks for removal into
                    // one commit.
                    helper.DeleteDialog(context, dialogId);
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }

        public virtual void DeleteDialog(IEnumerable<string> dialogIds)
        {
            ConcurrencySafeCall(new Action<IEnumerable<string>>(_DeleteDialog), dialogIds);
        }

        /// <summary>
        /// Same pattern as the contact batch delete: checks off, one SaveChanges, one commit for
        /// all ids.
        /// </summary>
        private void _DeleteDialog(IEnumerable<string> dialogIds)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                context.Configuration.AutoDetectChangesEnabled = false;
                context.Configuration.ValidateOnSaveEnabled = false;

                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                using(var transaction = context.Database.BeginTransaction())
                {
                    foreach(var dialogId in dialogIds)
                    {
                        helper.DeleteDialog(context, dialogId);
                    }
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Сохранение юзерей в БД.
        /// </summary>
        public virtual void InsertData(IEnumerable<EntityData> collection, bool? sent = null)
        {
            ConcurrencySafeCall(new Action<IEnumerable<EntityData>, Boolean?>(_InsertData), collection, sent);
        }

        /// <summary>
        /// Stores messages and redirects from a mixed sequence; sent is passed unchanged to the
        /// helper for every item.
        /// </summary>
        private void _InsertData(IEnumerable<EntityData> collection, Boolean? sent)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                context.Configuration.AutoDetectChangesEnabled = false;

                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                Type type;
                foreach(EntityData data in collection)
                {
                    // The exact runtime type is compared, not assignability, so an instance of a
                    // class derived from MessageData or RedirectDialogData matches neither branch.
                    type = data.GetType();
                    if(type == typeof(MessageData))
                    {
                        helper.Insert(context, (MessageData)data, sent);
                    }
                    else if(type == typeof(RedirectDialogData))
                    {
                        helper.Insert(context, (RedirectDialogData)data, sent);
                    }
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Обновление данных в БД.
        /// </summary>
        public virtual void UpdateData(EntityData data, Boolean? sent)
        {
            ConcurrencySafeCall(new Action<EntityData, Boolean?>(_UpdateData), data, sent);
        }

        /// <summary>
        /// Which table and fields change for the given EntityData is decided by helper.Update; this
        /// method only provides the context and the save.
        /// </summary>
        private void _UpdateData(EntityData data, Boolean? sent)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper(SqlCeDbHelper.GetTempLogFileName());
                helper.Update(context, data, sent);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Сохранение сайтов в БД.
        /// </summary>
        public virtual void Save(IEnumerable<SiteData> collection)
        {
            ConcurrencySafeCall(new Action<IEnumerable<SiteData>>(_Save), collection);
        }

        /// <summary>
        /// Performs an upsert by Id: each SiteData is converted to a database Site, then either
        /// copied onto the stored row or added as a new one.
        /// </summary>
        private void _Save(IEnumerable<SiteData> collection)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                // Locks the same object as any other code using EventTracer.SyncRoot, so site
                // saving and visitor saving never run at the same time, and also wait for other
                // holders of that lock.
                lock(EventTracer.SyncRoot)
                {
                    Stopwatch stopwatch = null;
                    using(var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        // One timestamp is taken before the loop, so every site saved in this call
                        // gets the same Updated value.
                        DateTime now = DateTime.Now;
                        foreach(var item in collection)
                        {
                            DbStorage.Site site = ModelConverters.SiteDataConverter.Convert(item);
                            site.Updated = now;

                            // The query runs against the database, so a site added earlier in this
                            // same loop and not yet saved is not found; two items with the same Id
                            // in one collection are therefore both added.
                            var existing = context.Sites.Where(s => s.Id == item.Id).FirstOrDefault();
                            if(existing != null)
                            {
                                // The existing entity is tracked and change detection is on, so
                                // copying the converted values onto it is enough for SaveChanges
                                // to issue an update.
                                existing.CopyProperties(site);
                            }
                            else
                            {
                                context.Sites.Add(site);
                            }
                        }
                        context.SaveChanges();
                        transaction.Commit();
                    }
                }
            }
        }


        public virtual void ClearSites()
        {
            ConcurrencySafeCall(new Action(_ClearSites));
        }

        /// <summary>
        /// Removal itself is done by helper.ClearSites; the transaction makes it all-or-nothing.
        /// </summary>
        private void _ClearSites()
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper();
                using(var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    helper.ClearSites(context);
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Сохранение операторов в БД.
        /// </summary>
        public virtual void Save(IEnumerable<VisitorData> collection)
        {
            ConcurrencySafeCall(new Action<IEnumerable<VisitorData>>(_Save), collection);
        }

        /// <summary>
        /// Splits the incoming visitors into those already stored and new ones, then passes each
        /// group with one shared timestamp to the helper.
        /// </summary>
        private void _Save(IEnumerable<VisitorData> collection)
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                lock(EventTracer.SyncRoot)
                {
                    Stopwatch stopwatch = null;
                    var helper = new SqlCeDbHelper();
                    
                    using(var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        var ids = collection.Select(e => e.Id).ToList();
                        // Loads the Ids of all stored visitors into memory once, so the split
                        // below needs no further queries; only contacts of the Visitor type are
                        // considered.
                        var existingVisitorsId = context.Contacts.OfType<DbStorage.Visitor>().Select(e => e.Id).ToList();

                        // обновление
                        var updates = collection.Where(e => existingVisitorsId.Contains(e.Id));    // где Id контакта есть в базе

                        // добавление
                        var inserts = collection.Where(e => !existingVisitorsId.Contains(e.Id));

                        DateTime now = DateTime.Now;
                        // Updates are applied before inserts; because both groups are built from
                        // the same Id list, an incoming visitor lands in exactly one of them.
                        helper.UpdateVisitors(context, updates, now);
                        helper.InsertVisitors(context, inserts, now);

                        // Both groups are saved and committed together.
                        context.SaveChanges();
                        transaction.Commit();
                    }
                }
            }
        }


        public virtual void ClearVisitors()
        {
            ConcurrencySafeCall(new Action(_ClearVisitors));
        }

        /// <summary>
        /// Same wrapper as _ClearSites, with the removal delegated to helper.ClearVisitors.
        /// </summary>
        private void _ClearVisitors()
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper();
                using(var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    helper.ClearVisitors(context);
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }

        public virtual void ClearDb()
        {
            ConcurrencySafeCall(new Action(_ClearDb));
        }

        /// <summary>
        /// Whatever helper.ClearDb removes is saved and committed in one ReadCommitted transaction.
        /// </summary>
        private void _ClearDb()
        {
            using(var context = new DbStorage.DatabaseContext())
            {
                var helper = new SqlCeDbHelper();
                using(var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    helper.ClearDb(context);
                    context.SaveChanges();
                    transaction.Commit();
                }
            }
        }

        #region Вспомогательные
        /// <summary>
        /// Invokes method with arguments, repeating the whole call for as long as it ends in a
        /// DbUpdateConcurrencyException; every other exception is traced with the method and its
        /// arguments and not rethrown, so a failed write is visible only in the trace.
        /// </summary>
        private void ConcurrencySafeCall(Delegate method, params object[] arguments)
        {
            try
            {
                bool repeat;
                // The loop has no retry limit: it stops only when a call finishes or fails with
                // something other than a concurrency conflict.
                do
                {
                    repeat = false;
                    try
                    {
                        // DynamicInvoke binds arguments by position and wraps any exception thrown
                        // by the target in TargetInvocationException, which is why the real cause
                        // is read from InnerException below.
                        method.DynamicInvoke(arguments);
                    }
                    catch(TargetInvocationException e)
                    {
                        if(e.InnerException is DbUpdateConcurrencyException)
                        {
                            repeat = true;
                        }
                        else
                        {
                            // Rethrows the TargetInvocationException itself, so the outer handler
                            // records data on the wrapper, not on the inner exception.
                            throw;
                        }
                    }
                }
                while(repeat);
            }
            catch(Exception e)
            {
                // Also receives a TargetArgumentException or parameter-count error from
                // DynamicInvoke if the arguments do not match the delegate.
                e.Data["Method"] = SafeConverterObjectToString.ToString(method);
                for(int i = 0; i < arguments.Length; i++)
                {
                    // Keys are numbered from 1 in argument order; a call with a list and an owner
                    // produces Argument1 and Argument2.
                    e.Data[string.Format("Argument{0}", (i + 1))] = SafeConverterObjectToString.ToString(arguments[i]);
                }
                EventTracer.TraceData(TraceEventType.Error, 0, e);
            }
        }



        #endregion
    }
}
