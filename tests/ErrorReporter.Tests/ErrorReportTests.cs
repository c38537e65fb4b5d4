/*
 * Tests of the error-report path: an exception traced through a TraceSource with the
 * ErrorReporterTraceListner is stored as a report file (001 + 002), and WebFormHttpErrorReporter
 * sends a stored report as a multipart web form to an HttpListener on 127.0.0.1 (002).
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
using Xunit;

namespace ErrorReporter.Tests
{
	public class ErrorReportTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
		}

		// The store as 006 EventTracer builds it.
		FileReportStorage NewStorage()
		{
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
			for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
			Assert.True(condition());
		}

		static void FailDeep()
		{
			throw new InvalidOperationException("database is locked", new IOException("disk is full"));
		}

		[Fact]
		public void TracedExceptionBecomesStoredReport()
		{
			var source = new TraceSource("OnlineConsultant.Test", SourceLevels.All);
			using (var listener = new ErrorReporterTraceListner(NewStorage()))
			{
				source.Listeners.Add(listener);
				try { FailDeep(); }
				catch (Exception ex) { source.TraceData(TraceEventType.Error, 7, new ExceptionDetailFormatter(ex)); }

				// A new storage over the same folder sees the report as the program does after a restart.
				WaitFor(() => NewStorage().Reports.Any(r => Text(r).Contains("disk is full")));
			}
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
			using (var first = new ErrorReporterTraceListner(storage))
			{
				first.WriteLine("first start");
				WaitFor(() => storage.Reports.Count() == 1 && Text(storage.Reports.Single()).Contains("first start"));
			}

			// A restart appends to today's report.
			storage = NewStorage();
			using (var listener = new ErrorReporterTraceListner(storage))
			{
				listener.WriteLine("second start");
				WaitFor(() => Text(storage.Reports.Single()).Contains("second start"));
				Assert.Contains("first start", Text(storage.Reports.Single()));

				// A message that would pass ReportMaxSize starts a new report.
				listener.ReportMaxSize = storage.Reports.Single().SizeInBytes + 10;
				listener.WriteLine("too long for the first report");
				WaitFor(() => storage.Reports.Count() == 2);

				// A deleted report (sent, for example) is not written again; the next message goes to a new one.
				IReport current = storage.Reports.Single(r => Text(r).Contains("too long"));
				Assert.True(storage.Delete(current));
				Assert.False(storage.Exists(current));
				listener.WriteLine("after delete");
				WaitFor(() => storage.Reports.Any(r => Text(r).Contains("after delete")));
				Assert.Equal(2, storage.Reports.Count());
			}
		}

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
			using (TextWriter writer = report.GetWriter()) writer.WriteLine(text);
			return report;
		}

		WebFormHttpErrorReporter NewReporter(int port)
		{
			return new WebFormHttpErrorReporter()
			{
				RequestUri = new Uri("http://127.0.0.1:" + port + "/report/"),
				Application = new AppInfo() { Name = "OnlineConsultant", Version = new Version(2, 1, 0, 5), Edition = "Release" },
				Computer = ComputerInfo.Current,
				User = new UserInfo("operator") { Email = "operator@consultant.example" }
			};
		}

		// Starts a one-request server that answers with the given status; the body it got comes from the task.
		static System.Threading.Tasks.Task<string> Serve(int port, HttpStatusCode status, out HttpListener server)
		{
			var http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/report/");
			http.Start();
			server = http;
			return System.Threading.Tasks.Task.Run(() =>
			{
				HttpListenerContext context = http.GetContext();
				string body;
				using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
				body = context.Request.HttpMethod + " " + context.Request.ContentType + "\n" + body;
				context.Response.StatusCode = (int)status;
				context.Response.Close();
				return body;
			});
		}

		[Fact]
		public async System.Threading.Tasks.Task StoredReportIsSentAsMultipartForm()
		{
			int port = FreePort();
			IReport report = StoredReport("NullReferenceException at ChatStateManager");
			HttpListener server;
			var received = Serve(port, HttpStatusCode.OK, out server);
			using (server)
			using (var sent = new ManualResetEvent(false))
			{
				WebFormHttpErrorReporter reporter = NewReporter(port);
				IReport sentReport = null;
				reporter.ReportSent += (s, e) => { sentReport = e.Report; sent.Set(); };
				reporter.ReportFailed += (s, e) => sent.Set();
				reporter.SendReport(report, "happened at login");

				Assert.True(sent.WaitOne(20000));
				Assert.Same(report, sentReport);
				string[] request = (await received).Split(new[] { '\n' }, 2);
				Assert.Equal("POST multipart/form-data; boundary=nextPART", request[0]);

				// CRLF line ends throughout, and the closing boundary ends the body.
				string body = request[1];
				Assert.EndsWith("\r\n--nextPART--\r\n", body);
				var fields = new Dictionary<string, string>();
				foreach (string part in body.Substring(0, body.Length - "--\r\n".Length).Split(new[] { "--nextPART\r\n" }, StringSplitOptions.None).Skip(1))
				{
					string[] headAndValue = part.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
					string name = headAndValue[0].Split('"')[1];
					fields[name] = headAndValue[1].Substring(0, headAndValue[1].Length - 2);
					if (name == "Report") Assert.Contains("Content-Type: text/plain", headAndValue[0]);
				}
				Assert.Equal("OnlineConsultant", fields["Application_Name"]);
				Assert.Equal("2.1.0.5", fields["Application_Version"]);
				Assert.Equal(Environment.ProcessorCount.ToString(), fields["Computer_ProcessorCount"]);
				Assert.StartsWith(Environment.OSVersion.VersionString, fields["Computer_OS"]);
				Assert.Equal("operator@consultant.example", fields["User_Email"]);
				Assert.Equal("2.1.0.5", fields["Report_Application_Version"]);
				Assert.Equal("happened at login", fields["Comment"]);
				Assert.Contains("NullReferenceException at ChatStateManager", fields["Report"]);
			}
		}

		[Fact]
		public void ReportNotDeliveredRaisesReportFailed()
		{
			// Nothing listens on the port; then a server that answers with an error status.
			int port = FreePort();
			HttpListener server = null;
			foreach (bool serverUp in new[] { false, true })
			{
				if (serverUp) Serve(port, HttpStatusCode.InternalServerError, out server);
				using (var done = new ManualResetEvent(false))
				{
					WebFormHttpErrorReporter reporter = NewReporter(port);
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
			server.Close();
		}
	}
}
