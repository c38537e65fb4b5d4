/*
 * The program's error reports: an exception traced through EventTracer is stored as a report in
 * the DataDirectory by the time TraceData returns (the trace source joined to PelsaVo.Diagnostics' listener over
 * EventTracer.Storage, with Trace.AutoFlush, as the program's start does; the start then offers it). TrySendReport can't run under Mono: its body names the report window
 * (WPF), so the sending is left to PeltaFen.ErrorReporter's own tests of the reporter it calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PelsaVo.Diagnostics;
using PeltaFen.OnlineConsultant;
using Xunit;

namespace Services.Tests
{
    public class EventTracerTests
    {
        [Fact]
        public void TracedErrorIsStoredAsReport()
        {
            WpfTypes.Install();
            var dataDirectory = Path.Combine(Path.GetTempPath(), "Services.Tests-reports-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            EventTracer.Source.Switch.Level = SourceLevels.All;
            EventTracer.Source.Listeners.Add(new ErrorReporterTraceListner(EventTracer.Storage));
            Trace.AutoFlush = true;

            try
            {
                throw new InvalidOperationException("history request refused");
            }
            catch (Exception ex)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, ex);
            }

            Assert.Contains(Directory.GetFiles(dataDirectory, "*", SearchOption.AllDirectories),
                f => File.ReadAllText(f).Contains("System.InvalidOperationException history request refused"));
        }
    }
}
