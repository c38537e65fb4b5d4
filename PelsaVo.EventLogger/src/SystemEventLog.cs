/*
 * Writes events to the Windows event log under a named source. Changing Log or Source tries to
 * register the source under the log and ignores failure, while the two-argument constructor lets
 * registration errors propagate.
 */
using System;
using System.Diagnostics;

namespace PelsaVo.EventLogger
{
	public class SystemEventLog : IEventLogger
	{
		private string _Log;

		private string _Source;

		public SystemEventLog()
		{
			_Log = null;
			_Source = null;
		}

		public SystemEventLog(string log, string source)
		{
			Log = log;
			Source = source;
			CheckEventSource();
		}

		public string Log
		{
			get { return _Log; }
			set
			{
				if (_Log == value)
				{
					return;
				}
				_Log = value;
				TryCreateEventLog();
			}
		}

		public string Source
		{
			get { return _Source; }
			set
			{
				if (_Source == value)
				{
					return;
				}
				_Source = value;
				TryCreateEventLog();
			}
		}

		public void WriteEvent(EventType event_type, string msg)
		{
			// Only Source is needed to write; Log matters only when the source is first created.
			if (string.IsNullOrEmpty(_Source))
			{
				throw new InvalidOperationException("Event Source dont set!");
			}
			EventLogEntryType ev_type;
			switch (event_type)
			{
				case EventType.Warning:
					ev_type = EventLogEntryType.Warning;
					break;
				case EventType.Error:
					ev_type = EventLogEntryType.Error;
					break;
				// Info, Other and all debug levels are recorded as Information.
				default:
					ev_type = EventLogEntryType.Information;
					break;
			}
			EventLog.WriteEntry(_Source, msg, ev_type);
		}

		private void CheckEventSource()
		{
			bool exist = false;
			try
			{
				// If the existence check throws, the source is treated as missing and creation is
				// attempted.
				exist = EventLog.SourceExists(_Source);
			}
			catch (Exception)
			{ }

			if (!exist)
			{
				EventLog.CreateEventSource(_Source, _Log);
			}
		}

		private bool TryCreateEventLog()
		{
			try
			{
				CheckEventSource();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
