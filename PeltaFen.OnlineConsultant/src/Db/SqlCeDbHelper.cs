/*
 * Creates, checks, deletes and empties a local database file, reads its version, and writes
 * contacts, groups, dialogs, dialog items and visitors through a DatabaseContext. Contact, group,
 * dialog and dialog-item methods other than DeleteContact only stage changes in the context, so
 * the caller must call SaveChanges. ClearDb, ClearSites, DeleteContact and the visitor methods run
 * SQL at once through Database.ExecuteSqlCommand. Visitor writes pass each field as a named
 * parameter and turn empty strings into NULL; on an InvalidOperationException they cut long
 * strings to 4000 characters and retry once. Log lines go to a per-instance file under one lock
 * that all instances share.
 */
using Evrolor.OnlineConsultant.Common;
using Newtonsoft.Json;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.OnlineConsultant.Db.Model.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
// SQL Server Compact's classes are SQLite's own here; SqlCeEngine comes from the stand-in.
using SqlCeConnection = System.Data.SQLite.SQLiteConnection;
using SqlCeCommand = System.Data.SQLite.SQLiteCommand;
using SqlCeParameter = System.Data.SQLite.SQLiteParameter;
using SqlCeTransaction = System.Data.SQLite.SQLiteTransaction;
using System.Data.Entity;
using System.Linq.Expressions;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Db
{
    /// <summary>
    /// Holds no database state of its own; every data method receives the connection or context to
    /// work on, and the only instance state is the log file name.
    /// </summary>
    class SqlCeDbHelper
    {
        /// <summary>
        /// The default log name is a relative path, so File.AppendText resolves it against the
        /// process's current directory.
        /// </summary>
        public SqlCeDbHelper() { LogFileName = "db.log"; }

        public SqlCeDbHelper(string log)
        {
            LogFileName = log;
        }

        #region Logging

        /// <summary>
        /// Builds a log file name from the local time, with seven fractional-second digits so that
        /// names made close together still differ.
        /// </summary>
        public static string GetTempLogFileName()
        {
            string fileName = string.Format("db_{0}.log", DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss.fffffff"));
            return fileName;
        }

        string logFileName;
        public string LogFileName
        {
            get { return logFileName; }
            set { logFileName = value; }
        }

        /// <summary>
        /// Static, so appends from all instances in the process are serialized, not just appends
        /// from one instance.
        /// </summary>
        static object _syncLog = new object();

        /// <summary>
        /// Exceptions from the append are caught and traced with the text and file name attached to
        /// the exception's Data, rather than rethrown to the caller.
        /// </summary>
        public void WriteToLog(string text, string fileName)
        {
            try
            {
                lock(_syncLog)
                {
                    using (var dbFile = File.AppendText(fileName))
                    {
                        dbFile.WriteLine(text);
                    }
                }                
            }
            catch (Exception ex)
            {
                ex.Data["Text"] = SafeConverterObjectToString.ToString(text);
                ex.Data["FileName"] = SafeConverterObjectToString.ToString(fileName);
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
            }
        }

        public void WriteToLog(string text)
        {
            { WriteToLog(text, LogFileName); }
        }

        #endregion

        #region Creation

        /// <summary>
        /// Creates the database file, then runs each statement from PrepareScript on the given
        /// connection inside one transaction. A connection that arrives open is left open; one that
        /// arrives closed is opened here and closed again after the commit.
        /// </summary>
        public void CreateDb(SqlCeConnection connection, String script)
        {
            if (connection == null) { throw new ArgumentNullException("connection"); }
            if (script == null) { throw new ArgumentNullException("script"); }
            // Reached only for an empty string, since null was rejected above; an empty script
            // throws ArgumentException rather than making an empty database.
            if (string.IsNullOrEmpty(script)) { throw new ArgumentException("script"); }

            String[] commands = PrepareScript(script);
            using (SqlCeEngine sqlEngine = new SqlCeEngine(connection.ConnectionString)) { sqlEngine.CreateDatabase(); }
            // Remembers the caller's connection state so the method only closes what it opened.
            Boolean isConnectionOpen = (connection.State == ConnectionState.Open);
            if (!isConnectionOpen) { connection.Open(); }
            // All statements share one transaction: if one throws, Commit is never reached and
            // disposing the transaction discards the earlier statements' work.
            using (SqlCeTransaction tr = connection.BeginTransaction())
            {
                foreach (String command in commands)
                {
                    using (SqlCeCommand cmDatabaseCreation = new SqlCeCommand())
                    {
                        cmDatabaseCreation.CommandText = command;
                        cmDatabaseCreation.Connection = connection;
                        cmDatabaseCreation.Transaction = tr;
                        cmDatabaseCreation.ExecuteNonQuery();
                    }
                }
                tr.Commit();
            }
            if (!isConnectionOpen) { connection.Close(); }
        }

        /// <summary>
        /// Turns a SQL script into separate statements. It drops empty lines, lines exactly equal
        /// to GO, and lines that begin at the first column with -- followed by at least one more
        /// character. A bare -- line, or a comment after leading spaces, is kept. The kept lines
        /// are joined with Environment.NewLine and split at semicolons. For example, "CREATE TABLE
        /// A (x INT);", "GO", "CREATE TABLE B (y INT);" gives the two statements "CREATE TABLE A (x
        /// INT)" and "CREATE TABLE B (y INT)".
        /// </summary>
        String[] PrepareScript(String script)
        {
            String commentSign = @"--";
            String textGO = "GO";
            // The semicolon-plus-newline delimiter is listed first, so a semicolon at a line end
            // takes its line break with it and the next statement does not start with a newline.
            String[] delimiters = new[] { ";" + Environment.NewLine, ";" };
            StringBuilder preparedScript = new StringBuilder(script.Length);
            using (StringReader reader = new StringReader(script))
            {
                String line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line == String.Empty)
                    { continue; }
                    if ((line.Length > commentSign.Length) && line.StartsWith(commentSign))
                    { continue; }
                    if (line == textGO)
                    { continue; }
                    preparedScript.AppendLine(line);
                }
            }
            // RemoveEmptyEntries drops the empty piece after the last delimiter, so a script
            // ending in a semicolon gives no empty command.
            return preparedScript.ToString().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        #region DbVersion

        /// <summary>
        /// Reads the Value of the Parameters row named Db.Version and parses it as a Version, so
        /// "1.2.0" gives 1.2.0.
        /// </summary>
        public Version GetDbVersion(DatabaseContext db)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            IQueryable<String> dbVersions = db.Parameters.Where(p => p.Name == "Db.Version").Select(p => p.Value);
            // First throws InvalidOperationException when no Db.Version row exists, and the
            // Version constructor throws when the value is not two to four dot-separated numbers,
            // such as "1".
            Version result = new Version(dbVersions.First());
            return result;
        }

        #endregion

        #region Deletion

        /// <summary>
        /// The database exists when its file does and isn't empty.
        /// </summary>
        public bool ExistsDb(DbContext db)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            // The file path comes from the context's connection string, so this tests the file the
            // context would open. A zero-length file counts as no database.
            var file = new FileInfo(SqlCeEngine.GetFileName(db.Database.Connection.ConnectionString));
            return file.Exists && file.Length > 0;
        }

        public void DeleteDb(DatabaseContext db)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            // File.Delete does not throw when the file is already absent, so deleting twice is
            // harmless.
            File.Delete(SqlCeEngine.GetFileName(db.Database.Connection.ConnectionString));
        }

        /// <summary>
        /// Empties the tables one statement at a time with no transaction of its own, so a failure
        /// partway leaves the earlier tables already empty.
        /// </summary>
        public void ClearDb(DatabaseContext db)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            // Order matters: the per-kind item tables are emptied before DialogItems, items before
            // Dialogs, Dialogs and Contacts_Visitor before Contacts, and Sites and Groups before
            // Contacts.
            db.Database.ExecuteSqlCommand("DELETE FROM DialogItems_Message");
            db.Database.ExecuteSqlCommand("DELETE FROM DialogItems_Presence");
            db.Database.ExecuteSqlCommand("DELETE FROM DialogItems_RedirectDialog");
            db.Database.ExecuteSqlCommand("DELETE FROM DialogItems");
            db.Database.ExecuteSqlCommand("DELETE FROM Dialogs");
            db.Database.ExecuteSqlCommand("DELETE FROM Contacts_Visitor");
            db.Database.ExecuteSqlCommand("DELETE FROM Sites");
            db.Database.ExecuteSqlCommand("DELETE FROM Groups");
            db.Database.ExecuteSqlCommand("DELETE FROM Contacts WHERE (ContactId <> 'NULL')"); // удаление потомков
            db.Database.ExecuteSqlCommand("DELETE FROM Contacts");
        }

        /// <summary>
        /// Removes all visitors and then all sites as one unit. When the caller already has a
        /// transaction open, the work joins it and committing or rolling back is left to the
        /// caller.
        /// </summary>
        public void ClearSites(DatabaseContext db)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            DbContextTransaction transaction = null;
            // Only a transaction started here is committed, rolled back or disposed below; a null
            // transaction means an outer one is in charge.
            if (db.Database.CurrentTransaction == null) { transaction = db.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted); }
            try
            {
                ClearVisitors(db);
                // ClearVisitors only marks removals in the change tracker, so SaveChanges must run
                // before the raw DELETE on Sites for the visitor rows to be gone first.
                db.SaveChanges();
                db.Database.ExecuteSqlCommand("DELETE FROM [Sites]");
                if (transaction != null) { transaction.Commit(); transaction.Dispose(); }
            }
            catch
            {
                if (transaction != null) { transaction.Rollback(); transaction.Dispose(); }
                throw;
            }
        }

        /// <summary>
        /// Marks every visitor for deletion without loading full entities: for each Id it attaches
        /// a stub holding only that Id and removes it. Nothing is written until SaveChanges.
        /// </summary>
        public void ClearVisitors(DatabaseContext db)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            IQueryable<String> itemIds = (from item in db.Contacts.OfType<Visitor>() select item.Id);
            foreach (String itemId in itemIds)
            {
                Visitor entity = new Visitor { Id = itemId };
                db.Contacts.Attach(entity);
                db.Contacts.Remove(entity);
            }
        }

        #endregion

        #region Contacts

        /// <summary>
        /// Copies the name and brings the contact's groups in line with the given names by set
        /// difference. With old groups {A, B} and new names {B, C}, the rows for A with this
        /// contact's Id are removed and a Group C is added; B is untouched. A null Groups list
        /// counts as empty and removes every group. Changes are staged in the context only.
        /// </summary>
        public Contact Update(DatabaseContext db, Contact foundContact, ContactListItemData contact)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (contact == null) { throw new ArgumentNullException("contact"); }
            if (foundContact == null) { throw new ArgumentNullException("foundContact"); }

            foundContact.Name = contact.Name;
            List<String> groupNames = (contact.Groups == null) ? new List<String>() : contact.Groups.ToList();
            // foundContact.Groups is read directly, so it must not be null when this runs.
            List<String> oldGroupNames = foundContact.Groups.Select(item => item.Name).ToList();
            IEnumerable<String> groupNamesToDelete = oldGroupNames.Except(groupNames);
            foreach (String groupName in groupNamesToDelete)
            {
                db.Groups.RemoveRange(db.Groups.Where(item => (item.Name == groupName) && (item.ContactId == foundContact.Id)));
            }
            // Except also drops duplicates, so the names C, C add only one group C.
            IEnumerable<String> groupNamesToAdd = groupNames.Except(oldGroupNames);
            foreach (String groupName in groupNamesToAdd)
            {
                Group entity = new Group { Name = groupName };
                foundContact.Groups.Add(entity);
            }
            return foundContact;
        }

        /// <summary>
        /// Converts the contact and, when an owner is given, takes the owner's Id from the Contacts
        /// table. Single throws InvalidOperationException if the owner is not stored, and that
        /// exception reaches the caller. The new entity is only staged.
        /// </summary>
        public Contact Insert(DatabaseContext db, ContactListItemData contact, ContactListItemData owner)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (contact == null) { throw new ArgumentNullException("contact"); }

            Contact entity = ContactListItemConverter.Convert(contact);
            if (owner != null)
            {
                IQueryable<String> userIds = (from item in db.Contacts where (item.Id == owner.Id) select item.Id);
                try
                {
                    entity.ContactId = userIds.Single();
                }
                catch (InvalidOperationException)
                {
                    throw;
                }
            }
            db.Contacts.Add(entity);
            return entity;
        }

        /// <summary>
        /// Stages many contacts under one owner. Unlike the single-item Insert, the owner's Id is
        /// used as given and not looked up, and a null owner sets ContactId to null for each item.
        /// </summary>
        public void Insert(DatabaseContext db, IEnumerable<ContactListItemData> contacts, ContactListItemData owner, CancellationToken cancellationToken)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (contacts == null) { throw new ArgumentNullException("contacts"); }

            String ownerId = null;
            if (owner != null)
            {
                ownerId = owner.Id;
            }
            foreach (var item in contacts)
            {
                // Checked before each item; contacts added before a cancellation stay staged in
                // the context.
                cancellationToken.ThrowIfCancellationRequested();

                Contact entity = ContactListItemConverter.Convert(item);
                entity.ContactId = ownerId;
                db.Contacts.Add(entity);
            }
        }

        /// <summary>
        /// Runs at once: first deletes the contacts whose ContactId is the given Id, then the
        /// contact itself.
        /// </summary>
        public void DeleteContact(DatabaseContext db, String contactId, CancellationToken cancellationToken)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            db.Database.ExecuteSqlCommand("DELETE FROM Contacts WHERE ContactId=@p0", contactId);
            // A cancellation seen here leaves the child contacts already deleted while the contact
            // itself remains.
            cancellationToken.ThrowIfCancellationRequested();
            db.Database.ExecuteSqlCommand("DELETE FROM Contacts WHERE Id=@p0", contactId);
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// Converts the dialog and links it to its contact by Id; dialog.Contact is read directly,
        /// so it must not be null. The entity is only staged.
        /// </summary>
        public Dialog Insert(DatabaseContext db, Data.DialogData dialog)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (dialog == null) { throw new ArgumentNullException("dialog"); }

            Dialog entity = DialogDataConverter.Convert(dialog);
            entity.ContactId = dialog.Contact.Id;
            db.Dialogs.Add(entity);
            return entity;
        }

        public Dialog Update(DatabaseContext db, Dialog currentDialog, Data.DialogData dialog)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (currentDialog == null) { throw new ArgumentNullException("currentDialog"); }
            if (dialog == null) { throw new ArgumentNullException("dialog"); }

            // The times and the unread count are always overwritten.
            currentDialog.Begin = dialog.Begin;
            currentDialog.End = dialog.End;
            currentDialog.UnreadedMessages = dialog.UnreadedMessages;
            // Without Info, the visitor details stored on the dialog keep their old values.
            if (dialog.Info != null)
            {
                var info = dialog.Info;
                currentDialog.Browser = info.Browser;
                currentDialog.DialogsCount = info.DialogsCount;
                currentDialog.IpAddress = info.IpAddress;
                currentDialog.Location = info.Location;
                currentDialog.Name = info.Name;
                currentDialog.Organization = info.Organization;
                currentDialog.StartPageName = info.StartPageName;
                currentDialog.StartPageUri = info.StartPageUri;
                currentDialog.PageName = info.PageName;
                currentDialog.PageUri = info.PageUri;
                currentDialog.Provider = info.Provider;
                currentDialog.ScanPagesCount = info.ScanPagesCount;
                currentDialog.Source = info.Source;
                currentDialog.VisitsCount = info.VisitsCount;
            }
            return currentDialog;
        }

        /// <summary>
        /// An unknown Id is a no-op. Otherwise the dialog's items are marked for removal before the
        /// dialog, and both deletions wait for SaveChanges.
        /// </summary>
        public void DeleteDialog(DatabaseContext db, String dialogId)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            Dialog dialog = db.Dialogs.Where(item => item.Id == dialogId).FirstOrDefault();
            if (dialog != null)
            {
                db.DialogItems.RemoveRange(dialog.DialogItems);
                db.Dialogs.Remove(dialog);
            }
        }

        #endregion

        #region Dialog Items

        /// <summary>
        /// Fills the fields shared by all dialog items. The source's Id is stored in Tag, which
        /// Update(db, entity, sent) later uses to find the item again. entity.Contact must not be
        /// null.
        /// </summary>
        private void InitDialogData(DialogData dialogData, EntityData entity, bool? sent)
        {
            dialogData.Tag = entity.Id;
            dialogData.Created = entity.Created;
            dialogData.Direction = (int)entity.Direction;
            dialogData.Sent = sent;
            dialogData.DialogId = entity.DialogId;
            dialogData.ContactId = entity.Contact.Id;
        }

        /// <summary>
        /// Resolves the contact with Single, so the insert throws InvalidOperationException unless
        /// exactly one contact has the message's contact Id. The item is only staged.
        /// </summary>
        public Message Insert(DatabaseContext db, MessageData message, bool? sent = null)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (message == null) { throw new ArgumentNullException("message"); }

            Message entity = new Message
            {
                Subject = message.Subject,
                Text = message.Text,
                Contact = db.Contacts.Single(e => e.Id == message.Contact.Id)
            };
            InitDialogData(entity, message, sent);
            db.DialogItems.Add(entity);
            return entity;
        }

        /// <summary>
        /// Sets ClientId to the redirect's contact Id; InitDialogData also sets ContactId from that
        /// same Id. The item is only staged.
        /// </summary>
        public RedirectDialog Insert(DatabaseContext db, RedirectDialogData redirect, bool? sent = null)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (redirect == null) { throw new ArgumentNullException("redirect"); }

            RedirectDialog entity = new RedirectDialog
            {
                ClientId = redirect.Contact.Id,
                Comment = redirect.Comment,
                Result = (int)redirect.Result
            };
            InitDialogData(entity, redirect, sent);
            db.DialogItems.Add(entity);
            return entity;
        }

        /// <summary>
        /// Finds the stored item whose Tag equals the entity's Id and sets only its Sent flag;
        /// Single throws when no item or several items match.
        /// </summary>
        public void Update(DatabaseContext db, EntityData entity, bool? sent)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (entity == null) { throw new ArgumentNullException("data"); }

            DialogData dataItem = db.DialogItems.Where(item => item.Tag == entity.Id).Single();
            dataItem.Sent = sent;
        } 

        #endregion

        #region Visitors

        /// <summary>
        /// Runs at once: for each Id it deletes the Contacts_Visitor row first and then the
        /// Contacts row with the same Id.
        /// </summary>
        public void DeleteVisitors(DatabaseContext db, IEnumerable<String> idCollection)
        {
            if (db == null) { throw new ArgumentNullException("db"); }

            foreach (String id in idCollection)
            {
                db.Database.ExecuteSqlCommand(_deteteVisitorsTemplate, new SqlCeParameter("@Id", id));
                db.Database.ExecuteSqlCommand(_deteteVisitorsAsContactsTemplate, new SqlCeParameter("@Id", id));
            }
        }

        /// <summary>
        /// Upper bound used by TruncateString when a visitor write is retried.
        /// </summary>
        const int MAX_CHARS_IN_STRING = 4000;

        /// <summary>
        /// Updates each visitor in turn, and the writes run at once. On an
        /// InvalidOperationException the visitor's Info strings are cut to MAX_CHARS_IN_STRING and
        /// the update is tried once more. A visitor without Info, or a second failure, stops the
        /// loop with earlier visitors already updated.
        /// </summary>
        public void UpdateVisitors(DatabaseContext db, IEnumerable<VisitorData> collection, DateTime updateDateTime)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (collection == null) { throw new ArgumentNullException("collection"); }

            foreach (VisitorData visitor in collection)
            {
                try
                {
                    UpdateVisitor(db, visitor, updateDateTime);
                }
                catch (InvalidOperationException)
                {
                    if (visitor.Info == null)
                    {
                        throw;
                    }
                    // Changes the caller's VisitorInfo in place, so the truncated values stay on
                    // the object after this call.
                    CorrectVisitorInfo(visitor.Info);
                    UpdateVisitor(db, visitor, updateDateTime);
                }
            }
        }

        /// <summary>
        /// Overwrites the visitor row with the given Id; an Id with no row updates nothing and
        /// raises no error. Empty or missing strings are stored as NULL, and a missing Info stores
        /// zero for the counts, Status and Presence.
        /// </summary>
        private void UpdateVisitor(DatabaseContext db, VisitorData visitor, DateTime updateDateTime)
        {
            // Presence is stored as whole seconds, truncated: a TimeOfPresence of 90.7 seconds
            // gives 90.
            db.Database.ExecuteSqlCommand(_updateVisitorsTemplate,
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.IpAddress)) ? new SqlCeParameter("@IpAddress", visitor.Info.IpAddress) : new SqlCeParameter("@IpAddress", DBNull.Value),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.Location)) ? new SqlCeParameter("@Location", visitor.Info.Location) : new SqlCeParameter("@Location", DBNull.Value),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.Organization)) ? new SqlCeParameter("@Organization", visitor.Info.Organization) : new SqlCeParameter("@Organization", DBNull.Value),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.PageName)) ? new SqlCeParameter("@PageName", visitor.Info.PageName) : new SqlCeParameter("@PageName", DBNull.Value),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.Provider)) ? new SqlCeParameter("@Provider", visitor.Info.Provider) : new SqlCeParameter("@Provider", DBNull.Value),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.PageUri)) ? new SqlCeParameter("@PageUri", visitor.Info.PageUri) : new SqlCeParameter("@PageUri", DBNull.Value),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.Source)) ? new SqlCeParameter("@Source", visitor.Info.Source) : new SqlCeParameter("@Source", DBNull.Value),
                (visitor.Info == null) ? new SqlCeParameter("@VisitsCount", ZERO) : new SqlCeParameter("@VisitsCount", visitor.Info.VisitsCount),
                (visitor.Info == null) ? new SqlCeParameter("@DialogsCount", ZERO) : new SqlCeParameter("@DialogsCount", visitor.Info.DialogsCount),
                (visitor.Info == null) ? new SqlCeParameter("@ScanPagesCount", ZERO) : new SqlCeParameter("@ScanPagesCount", visitor.Info.ScanPagesCount),
                (String.IsNullOrEmpty(visitor.OperatorId)) ? new SqlCeParameter("@OperatorId", DBNull.Value) : new SqlCeParameter("@OperatorId", visitor.OperatorId),
                (String.IsNullOrEmpty(visitor.DialogId)) ? new SqlCeParameter("@DialogId", DBNull.Value) : new SqlCeParameter("@DialogId", visitor.DialogId),
                (visitor.Info == null) ? new SqlCeParameter("@Status", ZERO) : new SqlCeParameter("@Status", visitor.Info.Status),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.Browser)) ? new SqlCeParameter("@Browser", visitor.Info.Browser) : new SqlCeParameter("@Browser", DBNull.Value),
                (String.IsNullOrEmpty(visitor.SiteId)) ? new SqlCeParameter("@SiteId", DBNull.Value) : new SqlCeParameter("@SiteId", visitor.SiteId),
                (visitor.Info == null) ? new SqlCeParameter("@Presence", ZERO) : new SqlCeParameter("@Presence", (long)visitor.Info.TimeOfPresence.TotalSeconds),
                new SqlCeParameter("@Updated", updateDateTime),
                new SqlCeParameter("@Id", visitor.Id));
        }

        /// <summary>
        /// Inserts each visitor in turn, and the writes run at once; a failure stops the loop with
        /// earlier visitors already inserted.
        /// </summary>
        public void InsertVisitors(DatabaseContext db, IEnumerable<VisitorData> collection, DateTime insertDateTime)
        {
            if (db == null) { throw new ArgumentNullException("db"); }
            if (collection == null) { throw new ArgumentNullException("collection"); }

            foreach (VisitorData visitor in collection)
            {
                InsertVisitor(db, visitor, insertDateTime);
            }
        }

        /// <summary>
        /// The Contacts row is written before the Contacts_Visitor row, and both use the visitor's
        /// Id.
        /// </summary>
        private void InsertVisitor(DatabaseContext db, VisitorData visitor, DateTime insertDateTime)
        {
            TryInsertVisitorIntoContactsTable(db, visitor);
            TryInsertVisitorIntoVisitorsTable(db, visitor, insertDateTime);
        }

        /// <summary>
        /// On an InvalidOperationException the visitor's Name is cut to MAX_CHARS_IN_STRING on the
        /// caller's object and the insert is tried once more; a second failure propagates.
        /// </summary>
        private void TryInsertVisitorIntoContactsTable(DatabaseContext db, VisitorData visitor)
        {
            try
            {
                InsertVisitorIntoContactsTable(db, visitor);
            }
            catch (InvalidOperationException)
            {
                visitor.Name = TruncateString(visitor.Name);
                InsertVisitorIntoContactsTable(db, visitor);
            }
        }

        /// <summary>
        /// ContactId is always NULL for a visitor, so it has no owner contact, and an empty name is
        /// stored as NULL.
        /// </summary>
        private void InsertVisitorIntoContactsTable(DatabaseContext db, VisitorData visitor)
        {
            db.Database.ExecuteSqlCommand(_insertVisitorAsContactTemplate,
                new SqlCeParameter("@Id", visitor.Id),
                new SqlCeParameter("@ContactId", DBNull.Value),
                (String.IsNullOrEmpty(visitor.Name)) ? new SqlCeParameter("@Name", DBNull.Value) : new SqlCeParameter("@Name", visitor.Name));
        }

        /// <summary>
        /// Same single retry as the Contacts insert, but it truncates the Info strings; a visitor
        /// without Info rethrows at once, since there is nothing to shorten.
        /// </summary>
        private void TryInsertVisitorIntoVisitorsTable(DatabaseContext db, VisitorData visitor, DateTime insertDateTime)
        {
            try
            {
                InsertVisitorIntoVisitorsTable(db, visitor, insertDateTime);
            }
            catch (InvalidOperationException)
            {
                if (visitor.Info == null)
                {
                    throw;
                }
                CorrectVisitorInfo(visitor.Info);
                InsertVisitorIntoVisitorsTable(db, visitor, insertDateTime);
            }
        }

        /// <summary>
        /// Maps the fields exactly as UpdateVisitor does, with the insert time stored in Updated.
        /// </summary>
        private void InsertVisitorIntoVisitorsTable(DatabaseContext db, VisitorData visitor, DateTime insertDateTime)
        {
            VisitorInfo visitorInfo = visitor.Info;
            db.Database.ExecuteSqlCommand(_insertVisitorTemplate,
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.IpAddress)) ? new SqlCeParameter("@IpAddress", visitorInfo.IpAddress) : new SqlCeParameter("@IpAddress", DBNull.Value),
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.Location)) ? new SqlCeParameter("@Location", visitorInfo.Location) : new SqlCeParameter("@Location", DBNull.Value),
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.Organization)) ? new SqlCeParameter("@Organization", visitorInfo.Organization) : new SqlCeParameter("@Organization", DBNull.Value),
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.PageName)) ? new SqlCeParameter("@PageName", visitorInfo.PageName) : new SqlCeParameter("@PageName", DBNull.Value),
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.Provider)) ? new SqlCeParameter("@Provider", visitorInfo.Provider) : new SqlCeParameter("@Provider", DBNull.Value),
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.PageUri)) ? new SqlCeParameter("@PageUri", visitorInfo.PageUri) : new SqlCeParameter("@PageUri", DBNull.Value),
                (visitorInfo != null && !string.IsNullOrEmpty(visitorInfo.Source)) ? new SqlCeParameter("@Source", visitorInfo.Source) : new SqlCeParameter("@Source", DBNull.Value),
                (visitorInfo == null) ? new SqlCeParameter("@VisitsCount", ZERO) : new SqlCeParameter("@VisitsCount", visitorInfo.VisitsCount),
                (visitorInfo == null) ? new SqlCeParameter("@DialogsCount", ZERO) : new SqlCeParameter("@DialogsCount", visitorInfo.DialogsCount),
                (visitorInfo == null) ? new SqlCeParameter("@ScanPagesCount", ZERO) : new SqlCeParameter("@ScanPagesCount", visitorInfo.ScanPagesCount),
                (String.IsNullOrEmpty(visitor.OperatorId)) ? new SqlCeParameter("@OperatorId", DBNull.Value) : new SqlCeParameter("@OperatorId", visitor.OperatorId),
                (String.IsNullOrEmpty(visitor.DialogId)) ? new SqlCeParameter("@DialogId", DBNull.Value) : new SqlCeParameter("@DialogId", visitor.DialogId),
                (visitor.Info == null) ? new SqlCeParameter("@Status", ZERO) : new SqlCeParameter("@Status", visitorInfo.Status),
                (visitor.Info != null && !string.IsNullOrEmpty(visitor.Info.Browser)) ? new SqlCeParameter("@Browser", visitorInfo.Browser) : new SqlCeParameter("@Browser", DBNull.Value),
                (String.IsNullOrEmpty(visitor.SiteId)) ? new SqlCeParameter("@SiteId", DBNull.Value) : new SqlCeParameter("@SiteId", visitor.SiteId),
                (visitor.Info == null) ? new SqlCeParameter("@Presence", ZERO) : new SqlCeParameter("@Presence", (long)visitorInfo.TimeOfPresence.TotalSeconds),
                new SqlCeParameter("@Updated", insertDateTime),
                new SqlCeParameter("@Id", visitor.Id));
        }

        /// <summary>
        /// Shortens the ten string fields of the info in place; null fields stay null.
        /// </summary>
        void CorrectVisitorInfo(VisitorInfo info)
        {
            info.PageName = TruncateString(info.PageName);
            info.StartPageName = TruncateString(info.StartPageName);
            info.Browser = TruncateString(info.Browser);
            info.IpAddress = TruncateString(info.IpAddress);
            info.Location = TruncateString(info.Location);
            info.Organization = TruncateString(info.Organization);
            info.Provider = TruncateString(info.Provider);
            info.PageUri = TruncateString(info.PageUri);
            info.StartPageUri = TruncateString(info.StartPageUri);
            info.Source = TruncateString(info.Source);
        }

        /// <summary>
        /// Keeps the first MAX_CHARS_IN_STRING characters: a 4500-character string becomes its
        /// first 4000 characters, while a string of exactly 4000 characters and null pass through
        /// unchanged.
        /// </summary>
        string TruncateString(string str)
        {
            if (str != null && str.Length > MAX_CHARS_IN_STRING)
            {
                return str.Substring(0, MAX_CHARS_IN_STRING);
            }

            return str;
        }

        /// <summary>
        /// Used first in DeleteVisitors, so the Contacts_Visitor row goes before the Contacts row
        /// with the same Id.
        /// </summary>
        private const string _deteteVisitorsTemplate = "DELETE FROM [Contacts_Visitor] WHERE [Id] = @Id";

        /// <summary>
        /// Sets 17 columns and matches on Id; UpdateVisitor passes one named parameter for each
        /// placeholder here.
        /// </summary>
        private const string _updateVisitorsTemplate = "UPDATE [Contacts_Visitor] SET " +
"   [IpAddress] = @IpAddress," +
"   [Location] = @Location," +
"   [Organization] = @Organization," +
"   [PageName] = @PageName," +
"   [Provider] = @Provider," +
"   [PageUri] = @PageUri," +
"   [Source] = @Source," +
"   [VisitsCount] = @VisitsCount," +
"   [DialogsCount] = @DialogsCount," +
"   [ScanPagesCount] = @ScanPagesCount," +
"   [OperatorId] = @OperatorId," +
"   [DialogId] = @DialogId," +
"   [Presence] = @Presence," +
"   [Status] = @Status," +
"   [Browser] = @Browser," +
"   [SiteId] = @SiteId," +
"   [Updated] = @Updated" +
"  WHERE" +
"   [Id] = @Id";

        private const string _deteteVisitorsAsContactsTemplate = "DELETE FROM [Contacts] WHERE [Id] = @Id";

        private const string _insertVisitorAsContactTemplate = "INSERT INTO [Contacts]" +
"   (Id, ContactId, Name) VALUES" +
"   (@Id, @ContactId, @Name)";

        /// <summary>
        /// Lists 18 columns, Id included, each with a matching named parameter from
        /// InsertVisitorIntoVisitorsTable.
        /// </summary>
        private const string _insertVisitorTemplate = "INSERT INTO [Contacts_Visitor] (" +
"   IpAddress, Location, Organization," +
"   PageName, Provider, PageUri," +
"   Source, VisitsCount, DialogsCount," +
"   ScanPagesCount, OperatorId, DialogId," +
"   Presence, Status, Browser," +
"   SiteId, Updated, Id) VALUES (" +
"   @IpAddress, @Location, @Organization," +
"   @PageName, @Provider, @PageUri," +
"   @Source, @VisitsCount, @DialogsCount," +
"   @ScanPagesCount, @OperatorId, @DialogId," +
"   @Presence, @Status, @Browser," +
"   @SiteId, @Updated, @Id)";

        /// <summary>
        /// The value stored for VisitsCount, DialogsCount, ScanPagesCount, Status and Presence when
        /// a visitor has no Info.
        /// </summary>
        private int ZERO = 0;

        #endregion
    }
}
