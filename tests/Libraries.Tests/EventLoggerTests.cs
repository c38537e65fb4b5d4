/*
 * Tests of the event log writers (PelsaVo.EventLogger): events written through EventsFileWriter and
 * EventsFileAsyncWriter land in the log file once each, and the file rotates into .001 and .002 at
 * its size limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PelsaVo.EventLogger;
using Xunit;

namespace Libraries.Tests
{
	public class EventLoggerTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string _path;

		public EventLoggerTests()
		{
			Directory.CreateDirectory(_dir);
			_path = Path.Combine(_dir, "OnlineConsultant.Events.log");
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void AsyncWriterLandsEveryEventInOrder()
		{
			using (var writer = new EventsFileAsyncWriter { FilePath = _path })
			{
				for (int i = 0; i < 200; i++)
					writer.WriteLine("event {0}", i);
				// As the trace listener closes it at exit; the using disposes it again.
				writer.Close();
			}
			Assert.Equal(Enumerable.Range(0, 200).Select(i => "event " + i), File.ReadAllLines(_path));
		}

		[Fact]
		public void WriterRotatesIntoNumberedPartsAtSizeLimit()
		{
			string line = new string('x', 1000);
			using (var writer = new EventsFileWriter { FilePath = _path, MaxPartSize = 4096 })
			{
				for (int i = 0; i < 14; i++)
					writer.WriteLine("{0:00} {1}", i, line);
			}
			// Four lines fill a part; the oldest part (lines 0-3) is dropped after the third rotation.
			Assert.Equal(new[] { "04", "05", "06", "07" }, File.ReadAllLines(_path.Replace(".log", ".002")).Select(l => l.Substring(0, 2)));
			Assert.Equal(new[] { "08", "09", "10", "11" }, File.ReadAllLines(_path.Replace(".log", ".001")).Select(l => l.Substring(0, 2)));
			Assert.Equal(new[] { "12", "13" }, File.ReadAllLines(_path).Select(l => l.Substring(0, 2)));
		}

		[Fact]
		public void EachWriteFormLandsOnce()
		{
			using (var writer = new EventsFileWriter { FilePath = _path })
			{
				writer.Write("A{0}", 1);
				writer.WriteLine("B{0}", 2);
				writer.WriteLine((object)"C");
				writer.WriteLine("D");
			}
			Assert.Equal(new[] { "A1B2", "C", "D" }, File.ReadAllLines(_path));

			var events = new List<AccEventData>();
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new InlineContext());
			try
			{
				var writer = new EventsWriter(events);
				writer.Write("A{0}", 1);
				writer.WriteLine("B{0}", 2);
				writer.WriteLine((object)"C");
				writer.WriteLine("D");
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
			Assert.Equal(new[] { "A1B2", "C", "D" }, events.Select(e => e.Message));
		}

		/// <summary>
		/// Runs posted work at once, as a UI thread's context would before the next write.
		/// </summary>
		private class InlineContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				d(state);
			}
		}
	}
}
