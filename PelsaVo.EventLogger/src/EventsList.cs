using System.Collections.Generic;
using System.Threading;

namespace PelsaVo.EventLogger
{
	/// <summary>
	/// Using a generic list is not thread safe. Reading or writing data in the collection
	/// must be members, for safe user access.
	/// EventsList implements IEventLogger
	/// </summary>
    public class EventsList : List<EventData>, IEventLogger
	{
		private object _SyncRoot = new object();
        private SynchronizationContext _syncContext;
	
		public EventsList()
        {
            _syncContext = SynchronizationContext.Current;
        }
		
		public EventsList(IEnumerable<EventData> collection)
			: base(collection) 
		{
            _syncContext = SynchronizationContext.Current;
		}

		public EventsList(int capacity)
			: base(capacity)
        {
            _syncContext = SynchronizationContext.Current;
        }

		public object SyncRoot
		{
			get { return _SyncRoot; }
		}

		/// <summary>
		/// With a captured context, the add is posted to the context thread so bound UI sees
		/// changes there. Without one, the add happens at once under SyncRoot.
		/// </summary>
		public void WriteEvent(EventType event_type, string msg)
		{
			EventData ev_data = new EventData(event_type, msg);
            if (_syncContext != null)
            {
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
