/*
 * An observable list of EventData that also takes events through IEventLogger. If a
 * SynchronizationContext was current at construction, each new event is posted there, so change
 * notifications are raised on that context. Otherwise the event is added at once under SyncRoot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace PelsaVo.EventLogger
{
    public class ObservableEventsCollection : ObservableCollection<EventData>, IEventLogger
    {
        private object _SyncRoot = new object();
        private SynchronizationContext _syncContext;

        public ObservableEventsCollection()
        {
            _syncContext = SynchronizationContext.Current;
        }

        public ObservableEventsCollection(List<EventData> list)
            : base(list)
        {
            _syncContext = SynchronizationContext.Current;
        }

        public object SyncRoot
        {
            get { return _SyncRoot; }
        }

		public void WriteEvent(EventType event_type, string msg)
        {
            EventData ev_data = new EventData(event_type, msg);
            if (_syncContext != null)
            {
                // The posted add does not take SyncRoot, so callers that lock it do not block
                // these adds.
                _syncContext.Post(DoWriteEvent, ev_data);
            }
            else
            {
                lock (SyncRoot)
                {
                    Add(ev_data);
                }
            }
        }

        private void DoWriteEvent(object ev_data)
        {
            Add((EventData)ev_data);
        }
    }
}
