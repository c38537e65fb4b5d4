/*
 * Downloads a dialog's or contact's message history from the server in pages through ComManager,
 * raising NextPart for each page and Completed at the end. Start resets the counters and
 * subscribes to ComManager replies. It then either asks for the history info first, to learn the
 * message count, or requests the first page at once when HistoryLength is already known. Each
 * reply is matched against the id of the last request sent, and any other reply is ignored. In
 * descending mode pages are requested from the end of the history backwards and each page is
 * reversed. Query properties can only change while no download is running.
 */
namespace PeltaFen.OnlineConsultant
{
    using System;

    using PeltaFen.OnlineConsultant.Communication;

    using PeltaFen.OnlineConsultant.Communication.Data;

    using PeltaFen.OnlineConsultant.Events;

    using System.Collections.Generic;

    using System.Linq;

    internal class MessageHistoryDownloader
    {
        /// <summary>
        /// Messages received so far, summed from each successful reply's Count; it sets where the
        /// next page starts and how large it is.
        /// </summary>
        private int _messagesCount;

        /// <summary>
        /// Id of the request whose reply is awaited; it is replaced by each new request and cleared
        /// once a page has been accepted.
        /// </summary>
        private string _lastRequestId;

        private ComManager _comManager;

        private ContactData _systemContact;

        public MessageHistoryDownloader()
        {
            _comManager = ComManager.Instance;
            _systemContact = (ContactData)AppManager.Instance.SystemContact.Clone();
            // With these defaults (descending, unknown length), Start first asks for the history
            // info.
            this.DateTimeDescending = true;
            this.HistoryLength = null;
        }

        public event EventHandler<EntitiesCollectionEventArgs> NextPart;

        public event EventHandler Completed;

        public void Start()
        {
            ValidateIsNotStarted();
            Reset();
            SubscribeForEvents();
            // Page arithmetic needs HistoryLength, so without it the count is fetched first, and
            // the info reply sets it and goes on to the pages.
            if (!this.HistoryLength.HasValue || this.OnlyHistoryInfo)
            {
                SendMessageInfoRequest();
            }
            else
            {
                RequestNextPart(GetNextMessageStartIndex(), GetNextPackageSize());
            }

            // IsStarted is set only after the first request is queued; subclasses run their own
            // preparation before calling this base.
            OnStarted();
        }

        protected virtual void OnStarted()
        {
            IsStarted = true;
        }

        private void Reset()
        {
            _messagesCount = 0;
            _lastRequestId = null;
            this.CancelationPending = false;
        }

        private void SubscribeForEvents()
        {
            _comManager.DataMessageHistoryInfoReceived += new EventHandler<EntityEventArgs<MessageHistoryInfoData>>(this.DataMessageHistoryInfoReceived);
            _comManager.DataMessageHistoryReceived += new EventHandler<EntityEventArgs<MessageHistoryData>>(this.DataMessageHistoryReceived);
        }

        private void SendMessageInfoRequest()
        {
            MessageHistoryInfoData request;
            _comManager.AddToQueue(request = CommandBuilder.MessageHistoryInfoRequest(_systemContact, this.Sender, this.DialogId, this.ContactId, this.Begin, this.End, this.AddLocalTime ? (DateTime?)DateTime.Now : null));
            _lastRequestId = request.Id;
        }

        private void RequestNextPart(int start, int count)
        {
            MessageHistoryData request;
            _comManager.AddToQueue(request = CommandBuilder.MessageHistoryRequest(_systemContact, this.Sender, this.DialogId, this.ContactId, start, count, this.Begin, this.End, this.AddLocalTime ? (DateTime?)DateTime.Now : null));
            _lastRequestId = request.Id;
        }

        private int GetNextMessageStartIndex()
        {
            if (this.DateTimeDescending)
            {
                // Indices are 1-based, and pages go backwards from the newest. For example,
                // HistoryLength 250 and MaxPackageSize 100 give 151..250, then 51..150; with 200
                // received the start is -49, clamped to 1.
                var startIndex = (this.HistoryLength.Value - _messagesCount) - this.MaxPackageSize + 1;
                return startIndex < 1 ? 1 : startIndex;
            }
            else
            {
                // Ascending pages start right after the messages already received; the reply adds
                // its Count to the counter.
                return _messagesCount + 1;
            }
        }

        private int GetNextPackageSize()
        {
            if (this.DateTimeDescending)
            {
                var nextSize = this.HistoryLength.Value - _messagesCount;
                // The last descending page is cut to what remains: in the example above, 250 - 200
                // = 50 messages, covering 1..50.
                return nextSize > this.MaxPackageSize ? this.MaxPackageSize : nextSize;
            }
            else
            {
                // Ascending pages always ask for MaxPackageSize; the loop ends on HistoryLength or
                // a zero Total in the reply.
                return this.MaxPackageSize;
            }
        }

        /// <summary>
        /// Subscriptions are removed and IsStarted is cleared before Completed is raised, so a
        /// Completed handler can call Start again without being rejected or subscribing twice.
        /// </summary>
        private void Stop()
        {
            UnsubscribeFromEvents();
            IsStarted = false;
            OnCompleted();
        }

        private void UnsubscribeFromEvents()
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            _comManager.DataMessageHistoryInfoReceived -= new EventHandler<EntityEventArgs<MessageHistoryInfoData>>(this.DataMessageHistoryInfoReceived);
            _comManager.DataMessageHistoryReceived -= new EventHandler<EntityEventArgs<MessageHistoryData>>(this.DataMessageHistoryReceived);
        }

        private void ValidateIsNotStarted()
        {
            if (this.IsStarted)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// This only sets a flag. The download stops at the next history or info reply, whatever
        /// its id, and Completed is still raised.
        /// </summary>
        public void CancelAsync()
        {
            this.CancelationPending = true;
        }

        private void DataMessageHistoryReceived(object sender, EntityEventArgs<MessageHistoryData> e)
        {
            if (this.CancelationPending)
            {
                Stop();
            }
            else
            {
                // игнорим все ответы кроме последнего
                if (_lastRequestId != e.Entity.Id)
                {
                    return;
                }

                if (e.Entity.Result == CommandResultType.Error)
                {
                    // The counter is unchanged after an error, so the same range is requested
                    // again.
                    RequestNextPart(GetNextMessageStartIndex(), GetNextPackageSize());
                }
                else
                {
                    _lastRequestId = null;
                    _messagesCount += e.Entity.Count;
                    // In descending mode the items of each page are passed on in the reverse of
                    // their order in the reply.
                    var messages = this.DateTimeDescending ? Invert(e.Entity.History) : e.Entity.History;

                    OnNextPart(new EntitiesCollectionEventArgs(messages));

                    // The lifted comparison is false when HistoryLength is null, so a page without
                    // a known length ends the download; a zero Total also ends it.
                    if (_messagesCount < this.HistoryLength && this.HistoryLength.HasValue && e.Entity.Total != 0)
                    {
                        RequestNextPart(GetNextMessageStartIndex(), GetNextPackageSize());
                    }
                    else
                    {
                        /* NOTE: ситуация, когда в поиск попадет нужный диалог, но никакими
                         * сообщениями из него (в сдвинутом датой временном диапазоне)
                         */
                        Stop();
                    }
                }
            }
        }

        private IEnumerable<EntityData> Invert(IEnumerable<EntityData> collection)
        {
            // ToList takes a copy when the result is first enumerated. AsEnumerable makes the call
            // bind to LINQ's Reverse rather than the in-place, void List.Reverse.
            foreach (EntityData item in collection.ToList().AsEnumerable().Reverse())
            {
                yield return item;
            }
        }

        private void DataMessageHistoryInfoReceived(object sender, EntityEventArgs<MessageHistoryInfoData> e)
        {
            if (this.CancelationPending)
            {
                Stop();
            }
            else
            {
                // игнорим все ответы кроме последнего
                if (_lastRequestId != e.Entity.Id)
                {
                    return;
                }

                if (e.Entity.Result == CommandResultType.Error)
                {
                    // A SessionNotFound error resends the info request. Any other error ends the
                    // download with no parts raised.
                    if (e.Entity.Error != null && e.Entity.Error.Type == ErrorType.SessionNotFound)
                    {
                        SendMessageInfoRequest();
                    }
                    else
                    {
                        Stop();
                    }
                }
                else
                {
                    // The field is written directly because the HistoryLength setter throws once
                    // IsStarted is set.
                    _HistoryLength = e.Entity.Count;
                    if (this.OnlyHistoryInfo)
                    {
                        Stop();
                    }
                    else
                    {
                        // The first part is computed as every later one is, so a descending
                        // history starts with its newest page.
                        RequestNextPart(GetNextMessageStartIndex(), GetNextPackageSize());
                    }
                }
            }
        }

        #region Параметры запроса

        public DateTime? Begin
        {
            get { return _Begin; }
            set
            {
                ValidateIsNotStarted();
                _Begin = value;
            }
        }

        public DateTime? End
        {
            get { return _End; }
            set
            {
                ValidateIsNotStarted();
                _End = value;
            }
        }

        public string DialogId
        {
            get { return _DialogId; }
            set
            {
                ValidateIsNotStarted();
                _DialogId = value;
            }
        }

        public string ContactId
        {
            get { return _ContactId; }
            set
            {
                ValidateIsNotStarted();
                _ContactId = value;
            }
        }

        public ContactData Sender
        {
            get { return _Sender; }
            set
            {
                ValidateIsNotStarted();
                _Sender = value;
            }
        }

        public int MaxPackageSize
        {
            get { return _MaxPackageSize; }
            set
            {
                // Zero passes this check; only negative sizes are rejected, and this check runs
                // before the started check.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                ValidateIsNotStarted();
                _MaxPackageSize = value;
            }
        }

        public int? HistoryLength
        {
            get { return _HistoryLength; }
            set
            {
                ValidateIsNotStarted();
                _HistoryLength = value;
            }
        }

        public bool OnlyHistoryInfo
        {
            get { return _OnlyHistoryInfo; }
            set
            {
                ValidateIsNotStarted();
                _OnlyHistoryInfo = value;
            }
        }

        public bool AddLocalTime
        {
            get { return _AddLocalTime; }
            set
            {
                ValidateIsNotStarted();
                _AddLocalTime = value;
            }
        }

        public bool DateTimeDescending
        {
            get { return _DateTimeDescending; }
            set
            {
                ValidateIsNotStarted();
                _DateTimeDescending = value;
            }
        }

        #endregion

        /// <summary>
        /// Start clears this through Reset, so a cancel requested before Start has no effect on the
        /// next run.
        /// </summary>
        public bool CancelationPending { get; private set; }

        public bool IsStarted { get; private set; }

        /// <summary>
        /// Overrides must call this base, or NextPart subscribers get nothing.
        /// </summary>
        protected virtual void OnNextPart(EntitiesCollectionEventArgs arg)
        {
            if (this.NextPart != null)
            {
                this.NextPart(this, arg);
            }
        }

        protected virtual void OnCompleted()
        {
            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }

        #region Параметры запроса

        private DateTime? _Begin;

        private DateTime? _End;

        private string _DialogId;

        private string _ContactId;

        private ContactData _Sender;

        private int _MaxPackageSize;

        private int? _HistoryLength;

        private bool _OnlyHistoryInfo;

        private bool _AddLocalTime;

        private bool _DateTimeDescending;

        #endregion
    }
}
