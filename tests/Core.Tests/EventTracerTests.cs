/*
 * A traced error reaches the program's trace source (EventTracer), whose listeners, attached at
 * start-up, write the event log and the error reports.
 */
using System;
using System.Diagnostics;
using System.Text;
using PeltaFen.OnlineConsultant;
using Xunit;

namespace Core.Tests
{
    public class EventTracerTests
    {
        private sealed class Recorder : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        static EventTracerTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void TracedErrorReachesTheListeners()
        {
            var recorder = new Recorder();
            EventTracer.Source.Switch.Level = SourceLevels.All;
            EventTracer.Source.Listeners.Add(recorder);
            try
            {
                EventTracer.TraceData(TraceEventType.Error, 0, new InvalidOperationException("the history request failed"));
            }
            finally
            {
                EventTracer.Source.Listeners.Remove(recorder);
            }
            Assert.Contains("the history request failed", recorder.Text.ToString());
        }
    }
}
