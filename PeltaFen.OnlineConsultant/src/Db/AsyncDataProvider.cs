/*
 * Turns every write operation of DataProvider into a MethodCallbackTask bound to the base
 * implementation and hands it to the TaskManager. Each call returns as soon as the task is queued,
 * and the database work runs when the manager executes it. None of these overrides checks its
 * arguments or returns a result. The order in which queued tasks run, and what happens to an
 * exception thrown by a base method, are decided by the TaskManager and not here.
 */
using PelsaVo.Shared.Threads;
using System;
using System.Collections.Generic;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Db.Model;
using Contact = PeltaFen.OnlineConsultant.Db.Model.Contact;
using ContactData = PeltaFen.OnlineConsultant.Data.ContactData;
using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;
using Dialog = PeltaFen.OnlineConsultant.Db.Model.Dialog;
using Visitor = PeltaFen.OnlineConsultant.Db.Model.Visitor;

namespace PeltaFen.OnlineConsultant.Db
{
    /// <summary>
    /// Асинхронный поставщик данных.
    /// </summary>
    internal class AsyncDataProvider: DataProvider
    {
        /// <summary>
        /// It is set once in the constructor and never reassigned.
        /// </summary>
        private TaskManager _TaskManager;

        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="AsyncDataProvider"/>
        /// </summary>
        /// <param name="taskManager">Диспетчер задач</param>
        public AsyncDataProvider(TaskManager taskManager)
        {
            // A null manager is refused at once, so every later enqueue can use it without a
            // check.
            if (taskManager == null)
                throw new ArgumentNullException();

            _TaskManager = taskManager;
        }

        #endregion

        /// <summary>
        /// Получает диспетчер задач.
        /// </summary>
        public TaskManager TaskManager
        {
            get { return _TaskManager; }
        }

        public override void ClearDb()
        {
            // A delegate made from base.ClearDb calls the base implementation and not this
            // override. Written as ClearDb or this.ClearDb, the task would call the override again
            // and keep queuing new tasks instead of clearing anything.
            var task = new MethodCallbackTask(new Action(base.ClearDb));
            TaskManager.Add(task);
        }

        public override void InsertContact(ContactData contact, ContactData owner = null)
        {
            // base.InsertContact is overloaded, so the explicit delegate type picks the
            // single-contact version. The default null for owner applies only at the caller, and
            // the task receives the null itself.
            var task = new MethodCallbackTask(new Action<ContactData, ContactData>(base.InsertContact), contact, owner);
            TaskManager.Add(task);
        }

        public override void InsertContact(IEnumerable<ContactData> contacts, ContactData owner = null)
        {
            // Here the delegate type binds the collection overload of InsertContact.
            var task = new MethodCallbackTask(new Action<IEnumerable<ContactData>, ContactData>(base.InsertContact), contacts, owner);
            TaskManager.Add(task);
        }

        public override void UpdateContact(ContactListItemData contact)
        {
            // As with inserts, the delegate type separates the single-item and collection
            // overloads of UpdateContact and DeleteContact.
            var task = new MethodCallbackTask(new Action<ContactListItemData>(base.UpdateContact), contact);
            TaskManager.Add(task);
        }

        public override void UpdateContact(IEnumerable<ContactListItemData> contacts)
        {
            var task = new MethodCallbackTask(new Action<IEnumerable<ContactListItemData>>(base.UpdateContact), contacts);
            TaskManager.Add(task);
        }

        public override void DeleteContact(string id)
        {
            var task = new MethodCallbackTask(new Action<string>(base.DeleteContact), id);
            TaskManager.Add(task);
        }

        public override void DeleteContact(IEnumerable<string> ids)
        {
            var task = new MethodCallbackTask(new Action<IEnumerable<string>>(base.DeleteContact), ids);
            TaskManager.Add(task);
        }

        public override void InsertDialog(DialogData dialog)
        {
            var task = new MethodCallbackTask(new Action<DialogData>(base.InsertDialog), dialog);
            TaskManager.Add(task);
        }

        public override void InsertDialog(IEnumerable<DialogData> dialogs)
        {
            var task = new MethodCallbackTask(new Action<IEnumerable<DialogData>>(base.InsertDialog), dialogs);
            TaskManager.Add(task);
        }

        public override void UpdateDialog(DialogData dialog)
        {
            var task = new MethodCallbackTask(new Action<DialogData>(base.UpdateDialog), dialog);
            TaskManager.Add(task);
        }

        public override void DeleteDialog(string dialogId)
        {
            var task = new MethodCallbackTask(new Action<string>(base.DeleteDialog), dialogId);
            TaskManager.Add(task);
        }

        public override void DeleteDialog(IEnumerable<string> ids)
        {
            var task = new MethodCallbackTask(new Action<IEnumerable<string>>(base.DeleteDialog), ids);
            TaskManager.Add(task);
        }

        public override void InsertData(IEnumerable<EntityData> collection, bool? sent = null)
        {
            // A null sent, the default, is passed on to the base method unchanged.
            var task = new MethodCallbackTask(new Action<IEnumerable<EntityData>, bool?>(base.InsertData), collection, sent);
            TaskManager.Add(task);
        }

        public override void UpdateData(EntityData data, bool? sent)
        {
            var task = new MethodCallbackTask(new Action<EntityData, bool?>(base.UpdateData), data, sent);
            TaskManager.Add(task);
        }

        public override void Save(IEnumerable<SiteData> collection)
        {
            // Save is overloaded by element type, and Action<IEnumerable<SiteData>> binds the site
            // version.
            var task = new MethodCallbackTask(new Action<IEnumerable<SiteData>>(base.Save), collection);
            TaskManager.Add(task);
        }

        public override void ClearSites()
        {
            var task = new MethodCallbackTask(new Action(base.ClearSites));
            TaskManager.Add(task);
        }

        public override void Save(IEnumerable<VisitorData> collection)
        {
            // This binds the visitor version of Save.
            var task = new MethodCallbackTask(new Action<IEnumerable<VisitorData>>(base.Save), collection);
            TaskManager.Add(task);
        }

        public override void ClearVisitors()
        {
            // ClearVisitors, like ClearSites and ClearDb, takes no arguments, so the plain Action
            // wraps it.
            var task = new MethodCallbackTask(new Action(base.ClearVisitors));
            TaskManager.Add(task);
        }
    }
}
