/*
 * Downloads a contact's message history through a MessageHistoryCachingDownloader and, in most
 * modes, feeds it into dialogs through DialogsManager. The info-only request creates no background
 * worker, so HistoryReceived follows the downloader's Completed event. The other requests start a
 * BackgroundWorker that drains the downloader's cache in batches of PackageSize. It hands each
 * batch to the dispatcher captured at construction, which binds messages to contacts and inserts
 * them into the dialog in date order. IsBusy is true from CreateDownloader until OnHistoryReceived
 * clears the downloader, and every request and setting change is refused meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;
using ContactData = PeltaFen.OnlineConsultant.Communication.Data.ContactData;

namespace PeltaFen.OnlineConsultant
{
	internal class MessageHistoryReceiver
	{
		/// <summary>
		/// Current download; its being non-null is exactly what IsBusy reports, and
		/// OnHistoryReceived sets it back to null.
		/// </summary>
		private MessageHistoryCachingDownloader _downloader;
		private AppManager _appManager;
		private DialogsManager _dialogsManager;
		/// <summary>
		/// Created only by the modes that insert messages; whether it exists decides which
		/// completion path raises HistoryReceived.
		/// </summary>
		private BackgroundWorker _backgroundWorker;
		/// <summary>
		/// Captured in the constructor; every batch is inserted on this dispatcher's thread, so the
		/// receiver must be created on the thread that should receive the messages.
		/// </summary>
		private Dispatcher _dispatcher;

		/// <summary>
		/// Parameters of the latest request, nulled by Reset at the start of each request and
		/// exposed through the public properties.
		/// </summary>
		private DateTime? _Begin;
		private DateTime? _End;
		private DialogData _Dialog;
		private ContactData _Sender;

		private int _MaxResponsePackageSize;
		private int _PackageSize;
		private TimeSpan _PauseBetweenInsertMessagesToDialog;
		private int? _HistoryLength;

		public event EventHandler HistoryReceived;
		public event EventHandler MessagesAdding;
		public event EventHandler MessagesAdded;

		public MessageHistoryReceiver(DialogData dialog, ContactData sender)
		{
			if ((dialog == null)) throw new ArgumentNullException("dialog");
			if ((sender == null)) throw new ArgumentNullException();

			_Dialog = dialog;
		    _Sender = sender;
			_appManager = AppManager.Instance;
		    _dialogsManager = DialogsManager.Instance;
			// Defaults: up to 100 items per server response and 10 messages per insertion batch;
			// the pause stays zero, meaning no sleep between batches.
			_MaxResponsePackageSize = 100;
			_PackageSize = 10;
			_dispatcher = Dispatcher.CurrentDispatcher;
		}

        /// <summary>
        /// Запрашивает все предшествующие события текущей переписке
        /// </summary>
        /// <exception cref="InvalidOperationException">If IsBusy</exception>
		public void RequestHistoryInfoByAllDialogs()
        {
			ValidateIsNotBusy();
			if ((_Dialog == null)) throw new InvalidOperationException();

			Reset();
			CreateDownloader();
		    // No worker is created in this mode, so nothing is inserted into the dialog; only the
		    // history info and HistoryLength are collected.
		    _downloader.OnlyHistoryInfo = true;
		    _downloader.ContactId = _Dialog.Contact.Id;
			// Caps the request just before the dialog's first message so messages already shown
			// are not downloaded again; Begin is left unset.
			CalculateEndOfTimeInterval();
			Subscribe();

			_downloader.Start();
        }
        /// <summary>
		/// Повторно запрашивает у сервера историю переписки для текущего диалога. Данные, приходящие позже даты последнего сообщения в переписке, вставляются.
		/// </summary>
		public void RefreshHistory()
        {
			ValidateIsNotBusy();
			if ((_Dialog == null)) throw new InvalidOperationException();

			Reset();
			CreateDownloader();
			CreateBackgroundWorker();

			_downloader.ContactId = _Dialog.Contact.Id;
			_downloader.DialogId = _Dialog.Id;
			// Latest message entity by Created; Begin becomes its time, or the dialog's start when
			// the dialog is empty. Example: latest at 10:15:00 requests 10:15:00 to now; if that
			// message returns, InsertMessagesIntoDialog skips its id.
			var maxMessageDate = _Dialog.Messages
				.Select(e => e.Entity)
				.OrderByDescending(e => e.Created)
				.FirstOrDefault();

			_downloader.Begin = maxMessageDate != null ? maxMessageDate.Created : _Dialog.Begin;
			_downloader.End = DateTime.Now;
			Subscribe();

			_downloader.Start();
			_backgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Запрашивает все сообщения для выбранного диалога. Работает в фоновом режиме.
        /// </summary>
		/// <exception cref="InvalidOperationException">If IsBusy</exception>
		public void RequestHistoryByOneDialog()
        {
			ValidateIsNotBusy();
			if ((_Dialog == null)) throw new InvalidOperationException();

			Reset();
			CreateDownloader();
			CreateBackgroundWorker();

			_downloader.ContactId = _Dialog.Contact.Id;
			_downloader.DialogId = _Dialog.Id;
			CalculateEndOfTimeInterval();
			Subscribe();

			_downloader.Start();
			_backgroundWorker.RunWorkerAsync();
		}
        /// <summary>
        /// Запрашивает все сообщения указанного контакта, так или иначе относящиеся к диалогам. Работает в фоновом режиме.
        /// </summary>
        /// <exception cref="InvalidOperationException">If IsBusy</exception>
        public void RequestHistoryByAllDialogs(DateTime? begin, DateTime? end, int? hystoryLength = null)
        {
			ValidateIsNotBusy();
			Reset();
			CreateDownloader();
			CreateBackgroundWorker();

			// No DialogId is set here, so ProcessNextPart spreads each batch over every dialog
			// found for the contact.
			_downloader.ContactId = _Dialog.Contact.Id;
			_downloader.Begin = _Begin = begin;
			_downloader.End = _End = end;
			_downloader.HistoryLength = _HistoryLength = hystoryLength;
			Subscribe();

			_downloader.Start();
			_backgroundWorker.RunWorkerAsync();
		}

		private void ValidateIsNotBusy()
		{
			if ((IsBusy)) throw new InvalidOperationException();
		}

		private void Reset()
		{
			_Begin = null;
			_End = null;
			_HistoryLength = null;
		}

		/// <summary>
		/// Size and Sender are copied when the downloader is created; the setters refuse changes
		/// while busy, so a running download keeps them.
		/// </summary>
		private void CreateDownloader()
		{
			_downloader = new MessageHistoryCachingDownloader();
			_downloader.MaxPackageSize = MaxResponsePackageSize;
			_downloader.Sender = Sender;
			_downloader.AddLocalTime = true;
		}

		private void Subscribe()
		{
			_downloader.Completed += HistoryDownloader_Completed;
		}

		/// <summary>
		/// Does nothing when idle. With a worker, its loop stops and RunWorkerCompleted still runs
		/// OnHistoryReceived.
		/// </summary>
		public void CancelAsync()
		{
			if (!IsBusy) return;
			_downloader.CancelAsync();
			if (_backgroundWorker != null)
				_backgroundWorker.CancelAsync();
		}

        /// <summary>
        /// Вычисляет дату окончания запрашиваемого периода. 
        /// Используется при первоначальной загрузке переписки для того, чтобы избежать дублирований.
        /// </summary>
        private void CalculateEndOfTimeInterval()
        {
            // Example: first message created 12:00:00 gives End 11:59:59; for an empty dialog End
            // stays unset.
            var firstDialogMessage = (EntityData)_Dialog.Messages.FirstOrDefault();
            if (firstDialogMessage != null)
                _downloader.End = _End = firstDialogMessage.Created.AddSeconds(-1);
        }

		private void CreateBackgroundWorker()
		{
			_backgroundWorker = new BackgroundWorker();
			_backgroundWorker.WorkerSupportsCancellation = true;
			_backgroundWorker.DoWork += BackgroundWorker_DoWork;
			_backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
		}

		/// <summary>
		/// Runs on a pool thread at below-normal priority until the cache completes or cancellation
		/// is requested. Invoke blocks until the dispatcher has processed the batch at ContextIdle
		/// priority, so batches are inserted one at a time and in order.
		/// </summary>
		private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			while (!_downloader.Cache.IsCompleted && !_backgroundWorker.CancellationPending)
			{
				// Materialized here because ProcessNextPart enumerates the batch several times; a
				// lazy iterator would take fresh items from the cache on each pass.
				var portion = GetNextPart(_PackageSize).ToArray();
				if (portion.Length > 0)
				{
					_dispatcher.Invoke(
						new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged), 
						DispatcherPriority.ContextIdle,
						_backgroundWorker, new ProgressChangedEventArgs(0, portion));
				}

				if (_PauseBetweenInsertMessagesToDialog > TimeSpan.Zero)
					Thread.Sleep(_PauseBetweenInsertMessagesToDialog);
			}
		}

		private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// A batch queued before CancelAsync may still arrive, so cancellation is checked again
			// on the dispatcher thread.
			if (_backgroundWorker.CancellationPending) return;

			ProcessNextPart((IEnumerable<EntityData>)e.UserState);
		}

		private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Worker is released and nulled before OnHistoryReceived, so no stale worker remains
			// after the request ends.
			_backgroundWorker.Dispose();
			_backgroundWorker = null;

			OnHistoryReceived();
		}

		/// <summary>
		/// Each TryTake waits up to 100 ms, and failed takes simply retry, so a batch ends only
		/// when full or when the cache reports completion. Example: with size 10, four items
		/// followed by completion yield those four.
		/// </summary>
		private IEnumerable<EntityData> GetNextPart(int maxPartLength)
		{
			EntityData data;
			while (maxPartLength > 0 && !_downloader.Cache.IsCompleted)
			{
				if (_downloader.Cache.TryTake(out data, 100))
				{
					maxPartLength--;
					yield return data;
				}
			}
		}

        /// <summary>
        /// Добавляет к каждому элементу коллекции отправителя согласно логинам этих отправителей и логину отправителя сообщений по которому грузится переписка
        /// </summary>
		private void ProcessNextPart(IEnumerable<EntityData> collection)
		{
			var sw = (Stopwatch) null;
			var opname = string.Format("{0}.ProcessNextPart({1})", GetType(), collection.GetType());

			foreach (var data in collection)
			{
				// Direction is decided by the bound contact: a message from the requested contact
				// counts as contact-to-operator.
				DataBinder.BindToContact(data, true);
				// Messages whose bound contact is the requested contact are incoming; all others
				// are outgoing.
				data.Direction = (data.Contact.Id == _downloader.ContactId
					? DirectionType.Incoming
					: DirectionType.Outgoing);
			}

			var sb = new StringBuilder(opname);

			if ((sw != null)) sb.AppendFormat(". Привязка сообщений к контактам...{0} мсек", sw.ElapsedMilliseconds);
            
            //привязывает сообщения к диалогу
            if (string.IsNullOrEmpty(_downloader.DialogId))
            {
                // Each found dialog gets the whole batch, with every message's DialogId rewritten
                // to that dialog first; after the loop they carry the last dialog's id.
                var dialogs = _dialogsManager.FindDialogsForContact(_downloader.ContactId);
                foreach (var dialog in dialogs)
                {
                    //привязывает сообщения к найденному диалогу
                    foreach (var messagesData in collection)
                    {
                        ((MessageData)messagesData).DialogId = dialog.Id;
                    }

                    InsertMessagesIntoDialog(collection, dialog);
                }
            }
            else
            {
                // If the dialog is no longer found, the batch is not inserted anywhere.
                var dialog = _dialogsManager.FindDialogById(_downloader.DialogId);

                if (dialog != null)
                    InsertMessagesIntoDialog(collection, dialog);
            }

			sb = new StringBuilder(opname);
			if ((sw != null)) sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// MessagesAdding and MessagesAdded bracket each insertion; the finally block raises
		/// MessagesAdded even if insertion throws.
		/// </summary>
		private void InsertMessagesIntoDialog(IEnumerable<EntityData> collection, DialogData dialog)
		{
			var opname = string.Format("{0}.InsertMessagesIntoDialog({1}, {2})",
					 GetType(), collection.GetType(), dialog.GetType());
			var sw = (Stopwatch)null;

			RaiseMessagesAdding();
			try
			{
				var itemsNotInDialog = collection.Where(item => !dialog.Messages.ContainsKey(item.Id));
				var areItemsForInsertExist = itemsNotInDialog.Any();

				if (areItemsForInsertExist)
				{
					var maxDateTime = itemsNotInDialog.Select(item => item.Created).Max();

					var messagesForInsert = itemsNotInDialog.OrderBy(item => item.Created);

					// The whole sorted batch goes before the first existing message, in list
					// order, whose time is at or after the batch's newest; otherwise it is
					// appended. Example: existing 10:00, 10:05, 10:10 and new 10:03, 10:04 give
					// index 1.
					var firstMessageInDialog = dialog.Messages.FirstOrDefault(item => ((EntityData)item).Created >= maxDateTime);
					if (firstMessageInDialog == null)
					{
						_dialogsManager.AddData(dialog, messagesForInsert.ToArray(), true);
					}
					else
					{
						var indexOfEntityContainerToInsertBefore = dialog.Messages.IndexOf(firstMessageInDialog);
						_dialogsManager.InsertData(dialog, messagesForInsert.ToArray(), indexOfEntityContainerToInsertBefore, true);
					}
				}

			}
			finally
			{
				RaiseMessagesAdded();
			}

			var sb = new StringBuilder(opname);
			if ((sw != null)) sb.AppendFormat("...{0} мсек", sw.ElapsedMilliseconds);
		}

    	/// <summary>
    	/// Acts only for the info-only mode; worker modes wait for RunWorkerCompleted, so
    	/// HistoryReceived follows the last inserted batch.
    	/// </summary>
    	private void HistoryDownloader_Completed(object sender, EventArgs e)
		{
			if (_backgroundWorker == null)
			{
				OnHistoryReceived();
			}
		}

		/// <summary>
		/// HistoryLength is copied before the downloader is dropped; IsBusy turns false before the
		/// event, so handlers can start a new request.
		/// </summary>
		private void OnHistoryReceived()
		{
			_HistoryLength = _downloader.HistoryLength;
			Unsubscribe();
			_downloader = null;

			RaiseHistoryReceived();
		}

		private void Unsubscribe()
		{
			_downloader.Completed -= HistoryDownloader_Completed;
		}

		/// <summary>
		/// RefreshHistory and RequestHistoryByOneDialog leave this null, since Reset clears it and
		/// only the all-dialogs request stores it.
		/// </summary>
		public DateTime? Begin
		{
			get { return _Begin; }
			private set { _Begin = value; }
		}

		public DateTime? End
		{
			get { return _End; }
			private set { _End = value; }
		}

		public DialogData Dialog
		{
			get { return _Dialog; }
			private set { _Dialog = value; }
		}

		public ContactData Sender
		{
			get { return _Sender; }
			private set { _Sender = value; }
		}

		/// <summary>
		/// Rejects zero or negative sizes, and any change while a request is running.
		/// </summary>
		public int MaxResponsePackageSize
		{
			get { return _MaxResponsePackageSize; }
			set
			{
				if (value <= 0) throw new ArgumentOutOfRangeException();
				ValidateIsNotBusy();

				_MaxResponsePackageSize = value;
			}
		}

		public int PackageSize
		{
			get { return _PackageSize; }
			set
			{
				if (value <= 0) throw new ArgumentOutOfRangeException();
				ValidateIsNotBusy();

				_PackageSize = value;
			}
		}

		public TimeSpan PauseBetweenInsertMessagesToDialog
		{
			get { return _PauseBetweenInsertMessagesToDialog; }
			set
			{
				// Zero is allowed and means batches are sent back to back.
				if ((value < TimeSpan.Zero)) throw new ArgumentOutOfRangeException();
				ValidateIsNotBusy();

				_PauseBetweenInsertMessagesToDialog = value;
			}
		}

		public int? HistoryLength
		{
			get { return _HistoryLength; }
			private set { _HistoryLength = value; }
		}

		public bool IsBusy
		{
			get { return (_downloader != null); }
		}

		private void RaiseHistoryReceived()
		{
			if (HistoryReceived != null) HistoryReceived(this, EventArgs.Empty);
		}

		private void RaiseMessagesAdding()
		{
			if (MessagesAdding != null) MessagesAdding(this, EventArgs.Empty);
		}

		private void RaiseMessagesAdded()
		{
			if (MessagesAdded != null) MessagesAdded(this, EventArgs.Empty);
		}
	}
}
