/*
 * Tests of the error-report path: an exception traced through a TraceSource with the
 * ErrorReporterTraceListner is stored as a report file (PelsaVo.Diagnostics and
 * PeltaFen.ErrorReporter), and WebFormHttpErrorReporter sends a stored report as a multipart web
 * form to an HttpListener on 127.0.0.1 (PeltaFen.ErrorReporter).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PelsaVo.Diagnostics;
using PeltaFen.ErrorReporter;
using Services.Tests;
using Xunit;

namespace ErrorReporter.Tests
{
	public class ErrorReportTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own randomly named folder, so report files never mix between
		/// tests; Dispose deletes it with everything inside.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
		}

		// The store as the program's EventTracer builds it.
		FileReportStorage NewStorage()
		{
			// Each call builds a new storage over the same folder. Every report made through this
			// factory carries DefaultProperties, and the first test reads Application_Version back
			// from a stored report.
			return new FileReportStorage(new FileReportFactory(new GuidReportNameGenerator())
			{
				DefaultProperties = new Dictionary<string, string> { { "Application_Version", "2.1.0.5" } },
				RootDirectory = _dir
			});
		}

		static string Text(IReport report)
		{
			using (TextReader reader = report.GetReader()) return reader.ReadToEnd();
		}

		static void WaitFor(Func<bool> condition)
		{
			// Polls up to 200 times at 50 ms, about ten seconds. It then asserts the condition
			// once more, so a timeout fails the test.
			for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
			Assert.True(condition());
		}

		static void FailDeep()
		{
			// The inner exception gives the report a second level, which must appear after the
			// inner-exception divider.
			throw new InvalidOperationException("database is locked", new IOException("disk is full"));
		}

		[Fact]
		public void TracedExceptionBecomesStoredReport()
		{
			// SourceLevels.All lets the Error event through the source's switch to the listener.
			var source = new TraceSource("OnlineConsultant.Test", SourceLevels.All);
			using (var listener = new ErrorReporterTraceListner(NewStorage()))
			{
				source.Listeners.Add(listener);
				try { FailDeep(); }
				catch (Exception ex) { source.TraceData(TraceEventType.Error, 7, new ExceptionDetailFormatter(ex)); }

				// A new storage over the same folder sees the report as the program does after a restart.
				WaitFor(() => NewStorage().Reports.Any(r => Text(r).Contains("disk is full")));
			}
			// Once the listener is disposed, the single exception has produced exactly one report.
			IReport report = NewStorage().Reports.Single();
			string text = Text(report);
			Assert.Contains("OnlineConsultant.Test Error: 7", text);
			Assert.Contains("System.InvalidOperationException database is locked", text);
			Assert.Contains("FailDeep", text);
			Assert.Contains("--- Внутреннее исключение ---", text);
			Assert.Contains("System.IO.IOException disk is full", text);
			Assert.False(report.IsEmpty);
			Assert.Equal("2.1.0.5", report.Properties["Application_Version"]);
		}

		[Fact]
		public void ListenerKeepsTodaysReportUntilFullOrDeleted()
		{
			FileReportStorage storage = NewStorage();
			// Messages still queued when the listener is disposed are written before it ends.
			using (var first = new ErrorReporterTraceListner(storage))
			{
				// The 200 filler lines put the marker at the end of a queue, so it is present only
				// if disposing drains everything queued.
				for (int i = 0; i < 200; i++)
					first.WriteLine("line " + i);
				first.WriteLine("first start");
			}
			Assert.Contains("first start", Text(storage.Reports.Single()));

			// A restart appends to today's report.
			storage = NewStorage();
			using (var listener = new ErrorReporterTraceListner(storage))
			{
				listener.WriteLine("second start");
				// Single proves the restarted listener appended to the existing report instead of
				// opening another.
				WaitFor(() => Text(storage.Reports.Single()).Contains("second start"));
				Assert.Contains("first start", Text(storage.Reports.Single()));

				// A message that would pass ReportMaxSize starts a new report.
				listener.ReportMaxSize = storage.Reports.Single().SizeInBytes + 10;
				// The limit leaves 10 bytes of room, fewer than this message takes, so the message
				// must open a second report.
				listener.WriteLine("too long for the first report");
				WaitFor(() => storage.Reports.Count() == 2);

				// A deleted report (sent, for example) is not written again; the next message goes to a new one.
				IReport current = storage.Reports.Single(r => Text(r).Contains("too long"));
				Assert.True(storage.Delete(current));
				Assert.False(storage.Exists(current));
				listener.WriteLine("after delete");
				WaitFor(() => storage.Reports.Any(r => Text(r).Contains("after delete")));
				// The first report remains and the deleted one is replaced by the report holding
				// "after delete", so the count stays at 2.
				Assert.Equal(2, storage.Reports.Count());
			}
		}

		/// <summary>
		/// Binding to port 0 lets the system pick a free port, which is read and released, so a
		/// connection to it is expected to be refused.
		/// </summary>
		static int FreePort()
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return port;
		}

		IReport StoredReport(string text)
		{
			IReport report = NewStorage().NewReport();
			// The writer is closed before the report is returned, so its text is in the store when
			// the reporter reads it.
			using (TextWriter writer = report.GetWriter()) writer.WriteLine(text);
			return report;
		}

		WebFormHttpErrorReporter NewReporter(Uri server)
		{
			// The relative "report/" is resolved against the server's base address.
			return new WebFormHttpErrorReporter()
			{
				RequestUri = new Uri(server, "report/"),
				Application = new AppInfo() { Name = "OnlineConsultant", Version = new Version(2, 1, 0, 5), Edition = "Release" },
				Computer = ComputerInfo.Current,
				User = new UserInfo("operator") { Email = "operator@consultant.example" }
			};
		}

		[Fact]
		public void StoredReportIsSentAsMultipartForm()
		{
			IReport report = StoredReport("NullReferenceException at ChatStateManager");
			// The server answers every request with status 200 and an empty body.
			using (var server = new WebServer(r => Tuple.Create(200, "")))
			using (var sent = new ManualResetEvent(false))
			{
				WebFormHttpErrorReporter reporter = NewReporter(server.BaseUri);
				IReport sentReport = null;
				reporter.ReportSent += (s, e) => { sentReport = e.Report; sent.Set(); };
				// ReportFailed also ends the wait, so a failure shows at once through Assert.Same,
				// since sentReport stays null, rather than as a timeout.
				reporter.ReportFailed += (s, e) => sent.Set();
				reporter.SendReport(report, "happened at login");

				Assert.True(sent.WaitOne(20000));
				Assert.Same(report, sentReport);
				WebServer.Request request = server.Requests.Single();
				Assert.Equal("POST multipart/form-data; boundary=nextPART", request.Method + " " + request.ContentType);

				// CRLF line ends throughout, and the closing boundary ends the body.
				string body = request.Body;
				Assert.EndsWith("\r\n--nextPART--\r\n", body);
				var fields = new Dictionary<string, string>();
				// Removing the final "--\r\n" and splitting on the boundary line gives one piece
				// per form part. Skip drops the empty text before the first boundary.
				foreach (string part in body.Substring(0, body.Length - "--\r\n".Length).Split(new[] { "--nextPART\r\n" }, StringSplitOptions.None).Skip(1))
				{
					string[] headAndValue = part.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
					// The field name is the text between the first pair of quotes in the part's
					// header, as in name="Comment".
					string name = headAndValue[0].Split('"')[1];
					// Each value ends with a CRLF before the next boundary, and those two
					// characters are cut off.
					fields[name] = headAndValue[1].Substring(0, headAndValue[1].Length - 2);
					if (name == "Report") Assert.Contains("Content-Type: text/plain", headAndValue[0]);
				}
				Assert.Equal("OnlineConsultant", fields["Application_Name"]);
				Assert.Equal("2.1.0.5", fields["Application_Version"]);
				// The computer fields come from ComputerInfo.Current and are checked against the
				// same values read from Environment.
				Assert.Equal(Environment.ProcessorCount.ToString(), fields["Computer_ProcessorCount"]);
				Assert.StartsWith(Environment.OSVersion.VersionString, fields["Computer_OS"]);
				Assert.Equal("operator@consultant.example", fields["User_Email"]);
				// The stored report's own Application_Version property, set by DefaultProperties,
				// is sent again under a Report_ prefix.
				Assert.Equal("2.1.0.5", fields["Report_Application_Version"]);
				Assert.Equal("happened at login", fields["Comment"]);
				Assert.Contains("NullReferenceException at ChatStateManager", fields["Report"]);
			}
		}

		[Fact]
		public void ReportNotDeliveredRaisesReportFailed()
		{
			// Nothing listens on the port; then a server that answers with an error status.
			var nothing = new Uri("http://127.0.0.1:" + FreePort() + "/");
			// Two failing targets share one test: a refused connection, then a server answering
			// with status 500. Each gets its own reporter and event, and each must end in
			// ReportFailed with a WebException.
			using (var server = new WebServer(r => Tuple.Create(500, "")))
			foreach (Uri uri in new[] { nothing, server.BaseUri })
			{
				using (var done = new ManualResetEvent(false))
				{
					WebFormHttpErrorReporter reporter = NewReporter(uri);
					bool sent = false;
					Exception error = null;
					reporter.ReportSent += (s, e) => { sent = true; done.Set(); };
					reporter.ReportFailed += (s, e) => { error = e.Error; done.Set(); };
					reporter.SendReport(StoredReport("trace"), null);

					Assert.True(done.WaitOne(20000));
					Assert.False(sent);
					Assert.IsType<WebException>(error);
				}
			}
		}
	}
}
