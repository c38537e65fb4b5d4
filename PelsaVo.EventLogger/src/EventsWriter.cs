/*
 * Turns text written through a TextWriter into accumulated event entries in a caller-supplied
 * collection. Consecutive Write calls feed one pending entry, and a WriteLine adds its text to
 * that entry and closes it, so the next write starts a new one. Every change to the collection or
 * to an entry is posted to the SynchronizationContext captured at construction. These changes
 * therefore run on that context, while the pending-entry field is handled on the writing thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace PelsaVo.EventLogger
{
    public class EventsWriter : System.IO.TextWriter
	{
		private ICollection<AccEventData> _events;
        private SynchronizationContext _syncContext;

		private AccEventData _lastData;

		public EventsWriter(ICollection<AccEventData> events)
		{
			if (events == null)
			{
				throw new ArgumentNullException();
			}
		
			_events = events;
            _syncContext = SynchronizationContext.Current;
		}

		/// <summary>
		/// The first text creates the entry and posts its addition to the collection, and later
		/// texts post Accumulate on that same object. For example, Write a, Write b, WriteLine c
		/// build one entry, and a following Write d creates a second entry.
		/// </summary>
		private EventData AddMessageToLastData(string message)
		{
			if (_lastData == null)
			{
				_lastData = new AccEventData(message);
                // Post is called without a null check, so the writer must be constructed on a
                // thread that has a current SynchronizationContext.
                _syncContext.Post(state => _events.Add((AccEventData)state), _lastData);
			}
			else
			{
                _syncContext.Post(state => ((AccEventData)state).Accumulate(message), _lastData);
			}
			return _lastData;
		}

		private void ClearLastData()
		{
			_lastData = null;
		}

		public override void Write(string value)
		{
			if (value != null)
			{
				AddMessageToLastData(value);
			}
		}

		public override void Write(string format, object arg0)
		{
			AddMessageToLastData(string.Format(format, arg0));
		}

		public override void Write(string format, object arg0, object arg1)
		{
			AddMessageToLastData(string.Format(format, arg0, arg1));
		}

		public override void Write(string format, object arg0, object arg1, object arg2)
		{
			AddMessageToLastData(string.Format(format, arg0, arg1, arg2));
		}

		public override void Write(string format, params object[] arg)
		{
			AddMessageToLastData(string.Format(format, arg));
		}

		public override void Write(object value)
		{
			if (value != null)
			{
				AddMessageToLastData(value.ToString());
			}
		}

		public override void WriteLine(object value)
		{
			if (value != null)
			{
				AddMessageToLastData(value.ToString());
				// The line break itself is not stored; it only ends the pending entry.
				ClearLastData();
			}
		}

		public override void WriteLine(string value)
		{
			if (value != null)
			{
				AddMessageToLastData(value);
				ClearLastData();
			}
		}

		public override void WriteLine(string format, object arg0)
		{
			AddMessageToLastData(string.Format(format, arg0));
			ClearLastData();
		}

		public override void WriteLine(string format, object arg0, object arg1)
		{
			AddMessageToLastData(string.Format(format, arg0, arg1));
			ClearLastData();
		}

		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			AddMessageToLastData(string.Format(format, arg0, arg1, arg2));
			ClearLastData();
		}

		public override void WriteLine(string format, params object[] arg)
		{
			AddMessageToLastData(string.Format(format, arg));
			ClearLastData();
		}

        public override Encoding Encoding
        {
            get { return System.Text.Encoding.Unicode; }
        }
    }
}
