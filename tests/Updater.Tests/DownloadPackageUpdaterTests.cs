/*
 * Tests of the program's update job: a DownloadPackageUpdater, set up as AppManager sets it up,
 * checks the update-info XML on a web server on 127.0.0.1, downloads the package into its
 * destination directory and verifies its size and MD5.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PeltaFen.Updater;
using Xunit;

namespace Updater.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own server, temporary
	/// directory and package, and Dispose removes them.
	/// </summary>
	public class DownloadPackageUpdaterTests : IDisposable
	{
		/// <summary>
		/// Every wait on an event is bounded by this, so a stuck updater fails the test instead of
		/// hanging it.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

		private readonly PackageServer _server = new PackageServer();
		private readonly string _directory = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
		private readonly byte[] _package = new byte[300000];

		public DownloadPackageUpdaterTests()
		{
			Directory.CreateDirectory(_directory);
			// The seed 5 gives the same 300000 bytes on every run.
			new Random(5).NextBytes(_package);
			_server.Files["/app/setup.exe"] = _package;
		}

		public void Dispose()
		{
			_server.Dispose();
			Directory.Delete(_directory, true);
		}

		/// <summary>
		/// ResumedCheckLeavesNoRangeForThePackage writes the first 60 bytes of the info file to
		/// this path in the destination directory.
		/// </summary>
		private string InfoPath
		{
			get { return Path.Combine(_directory, "info.xml"); }
		}

		/// <summary>The update-info XML as the site publishes it; md5sum prints lowercase hex.</summary>
		private byte[] InfoXml(string version, byte[] md5Of)
		{
			// BitConverter gives "AB-CD-…"; with the dashes removed and lowercased it becomes 32
			// hex digits. md5Of lets a test publish the checksum of other bytes, such as {1, 2,
			// 3}, while Size stays _package.Length.
			var md5 = BitConverter.ToString(MD5.Create().ComputeHash(md5Of)).Replace("-", "").ToLowerInvariant();
			var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ApplicationInfo>\n  <Version>" + version + "</Version>\n"
				+ "  <Installer>\n    <Uri>" + new Uri(_server.BaseUri, "app/setup.exe") + "</Uri>\n    <Size>" + _package.Length + "</Size>\n"
				+ "    <MD5>" + md5 + "</MD5>\n  </Installer>\n"
				+ "  <WhatsNew Language=\"en\">\n    <new>Dialogs open faster</new>\n    <new>Quick phrases can be imported</new>\n  </WhatsNew>\n"
				+ "  <WhatsNew Language=\"ru\">\n    <new>Диалоги открываются быстрее</new>\n  </WhatsNew>\n</ApplicationInfo>\n";
			return Encoding.UTF8.GetBytes(xml);
		}

		private DownloadPackageUpdater NewUpdater()
		{
			// NoCacheNoStore makes each request reach the server, so changes to Files between
			// checks take effect.
			var httpClient = new HttpClient { CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore) };
			var updater = new DownloadPackageUpdater(httpClient);
			updater.DestinationDirectory = _directory;
			updater.UpdateInfoUri = new Uri(_server.BaseUri, "app/info.xml");
			updater.AttemptCount = 2;
			updater.CurrentVersion = new Version("1.2.0.0");
			updater.ReportsUpdateProgress = true;
			return updater;
		}

		/// <summary>
		/// The handler is attached before Check is called, and the ManualResetEvent stays set, so a
		/// completion raised on any thread, even before WaitOne, is seen; detaching it keeps later
		/// calls from reusing it.
		/// </summary>
		private static CheckCompletedEventArgs Check(IUpdater updater)
		{
			CheckCompletedEventArgs result = null;
			var done = new ManualResetEvent(false);
			CheckCompletedEventHandler handler = (s, a) => { result = a; done.Set(); };
			updater.CheckCompleted += handler;
			updater.Check();
			Assert.True(done.WaitOne(Timeout), "the check never completed");
			updater.CheckCompleted -= handler;
			return result;
		}

		private static CompletedEventArgs Update(IUpdater updater, List<int> progress)
		{
			CompletedEventArgs result = null;
			var done = new ManualResetEvent(false);
			CompletedEventHandler handler = (s, a) => { result = a; done.Set(); };
			// The list is locked because progress may be reported on another thread.
			ProgressChangedEventHandler onProgress = (s, a) => { lock (progress) progress.Add(a.ProgressPercentage); };
			updater.UpdateCompleted += handler;
			updater.UpdateProgressChanged += onProgress;
			updater.Update();
			Assert.True(done.WaitOne(Timeout), "the update never completed");
			updater.UpdateCompleted -= handler;
			updater.UpdateProgressChanged -= onProgress;
			return result;
		}

		[Fact]
		public void ChecksForNewerVersionAndDownloadsVerifiedPackage()
		{
			_server.Files["/app/info.xml"] = InfoXml("1.3.0.0", _package);
			using (var updater = NewUpdater())
			{
				var check = Check(updater);
				Assert.Equal(CompletionStatus.Success, check.Status);
				Assert.True(check.UpdateAvailable);

				// The test expects the single Russian entry, so the WhatsNew language follows the
				// UI culture at the moment UpdateInfo is read; the culture is restored right
				// after.
				var culture = Thread.CurrentThread.CurrentUICulture;
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
				var info = updater.UpdateInfo;
				Thread.CurrentThread.CurrentUICulture = culture;
				Assert.Equal(new Version("1.3.0.0"), info.AvailableVersion);
				Assert.Equal(new[] { "Диалоги открываются быстрее" }, info.WhatsNew);

				var progress = new List<int>();
				var update = Update(updater, progress);
				Assert.Equal(CompletionStatus.Success, update.Status);
				Assert.Null(update.Exception);
				Assert.Equal(Path.Combine(_directory, "setup.exe"), updater.UpdateFilePath);
				Assert.Equal(_package, File.ReadAllBytes(updater.UpdateFilePath));
				Assert.NotEmpty(progress);
				Assert.All(progress, p => Assert.InRange(p, 0, 100));
				// The package must be the only file left in the directory, so no copy of info.xml
				// may remain there.
				Assert.Equal(new[] { updater.UpdateFilePath }, Directory.GetFiles(_directory));
			}
		}

		[Fact]
		public void CurrentVersionIsNoUpdate()
		{
			_server.Files["/app/info.xml"] = InfoXml("1.2.0.0", _package);
			using (var updater = NewUpdater())
			{
				var check = Check(updater);
				Assert.Equal(CompletionStatus.Success, check.Status);
				Assert.False(check.UpdateAvailable);
			}
		}

		[Fact]
		public void UpdateFaultsWithoutCheckAndDeletesPackageWithWrongChecksum()
		{
			// The checksum is of {1, 2, 3}, so the downloaded package matches in size but fails
			// the MD5 comparison.
			_server.Files["/app/info.xml"] = InfoXml("1.3.0.0", new byte[] { 1, 2, 3 });
			using (var updater = NewUpdater())
			{
				// Update without a prior Check completes with Fault.
				Assert.Equal(CompletionStatus.Fault, Update(updater, new List<int>()).Status);

				Assert.True(Check(updater).UpdateAvailable);
				var update = Update(updater, new List<int>());
				Assert.Equal(CompletionStatus.Fault, update.Status);
				Assert.IsType<CryptographicException>(update.Exception);
				// A package with the wrong checksum must not be left on disk.
				Assert.False(File.Exists(updater.UpdateFilePath));
			}
		}

		[Fact]
		public void CancelStopsTheDownloadAndMonitoringChecksOnItsOwn()
		{
			_server.Files["/app/info.xml"] = InfoXml("1.3.0.0", _package);
			using (var updater = NewUpdater())
			{
				Assert.True(Check(updater).UpdateAvailable);
				// With Release reset, the server sends the first 150000 bytes and then waits, so
				// the first progress report arrives mid-download, while the state is still
				// Updating.
				_server.Release.Reset();
				var started = new ManualResetEvent(false);
				updater.UpdateProgressChanged += (s, a) => started.Set();
				CompletedEventArgs result = null;
				var done = new ManualResetEvent(false);
				updater.UpdateCompleted += (s, a) => { result = a; done.Set(); };
				updater.Update();
				Assert.True(started.WaitOne(Timeout), "the download never started");
				Assert.Equal(UpdaterStateType.Updating, updater.State);
				updater.Cancel();
				Assert.True(done.WaitOne(Timeout), "the update never completed");
				Assert.Equal(CompletionStatus.Cancel, result.Status);
				// Setting Release lets the server thread finish; the catch there absorbs the write
				// to a client that has gone away.
				_server.Release.Set();

				var checks = 0;
				var checkedTwice = new ManualResetEvent(false);
				// Interlocked is used because checks complete on worker threads; the event is set
				// on the second completion.
				updater.CheckCompleted += (s, a) => { if (Interlocked.Increment(ref checks) == 2) checkedTwice.Set(); };
				// At 200 ms, two checks fit well inside Timeout.
				updater.CheckInterval = TimeSpan.FromMilliseconds(200);
				updater.StartMonitoring();
				Assert.Equal(UpdaterStateType.Waiting, updater.State);
				Assert.True(checkedTwice.WaitOne(Timeout), "monitoring never checked twice");
				updater.StopMonitoring();

				// Disposed while a check waits for the server: the check still completes.
				_server.Release.Reset();
				// Release is reset before Check, so the check is still waiting on the server when
				// Dispose runs.
				var checkDone = new ManualResetEvent(false);
				updater.CheckCompleted += (s, a) => checkDone.Set();
				updater.Check();
				updater.Dispose();
				_server.Release.Set();
				Assert.True(checkDone.WaitOne(Timeout), "the check never completed");
			}
		}

		[Fact]
		public void ResumedCheckLeavesNoRangeForThePackage()
		{
			// An earlier check was cut off after 60 bytes of the info file.
			var xml = InfoXml("1.3.0.0", _package);
			_server.Files["/app/info.xml"] = xml;
			File.WriteAllBytes(InfoPath, xml.Take(60).ToArray());
			using (var updater = NewUpdater())
			{
				// The update must then fetch the package from byte 0: the server answers any
				// "bytes=N-" with only the bytes from N on, so a range carried over would fail the
				// byte comparison.
				Assert.True(Check(updater).UpdateAvailable);
				var update = Update(updater, new List<int>());
				Assert.Equal(CompletionStatus.Success, update.Status);
				Assert.Equal(_package, File.ReadAllBytes(updater.UpdateFilePath));
			}
		}

		[Fact]
		public void DownloadResumesAfterTheBytesOnDiskAndCountsThemInProgress()
		{
			var target = Path.Combine(_directory, "setup.exe");
			// 200000 of the 300000 bytes are already on disk, so the downloader's range request
			// gets 206 and the last 100000. Every report must be at least 66, since 200000/300000
			// is 66.7% rounded down.
			File.WriteAllBytes(target, _package.Take(200000).ToArray());
			var progress = new List<int>();
			CompletedEventArgs result = null;
			var done = new ManualResetEvent(false);
			// The downloader is tested on its own, without an updater.
			var downloader = new WebClientDataDownloader(new HttpClient());
			downloader.DownloadProgressChanged += (s, a) => { lock (progress) progress.Add(a.ProgressPercentage); };
			downloader.DownloadCompleted += (s, a) => { result = a; done.Set(); };
			downloader.SourceUri = new Uri(_server.BaseUri, "app/setup.exe");
			downloader.TargetPath = target;
			downloader.Download();
			Assert.True(done.WaitOne(Timeout), "the download never completed");
			downloader.Dispose();
			Assert.Equal(CompletionStatus.Success, result.Status);
			Assert.Equal(_package, File.ReadAllBytes(target));
			Assert.NotEmpty(progress);
			Assert.All(progress, p => Assert.InRange(p, 66, 100));
		}

		[Fact]
		public void CheckFaultsOnMissingDirectoryOrInfoAndBrokenInfoThenStartsAfresh()
		{
			_server.Files["/app/info.xml"] = InfoXml("1.3.0.0", _package);
			using (var updater = NewUpdater())
			{
				// The "removed" subdirectory never exists, so the check faults; the real directory
				// is then restored.
				updater.DestinationDirectory = Path.Combine(_directory, "removed");
				Assert.Equal(CompletionStatus.Fault, Check(updater).Status);
				updater.DestinationDirectory = _directory;

				// Without the file the server answers 404, which surfaces as a WebException.
				_server.Files.Remove("/app/info.xml");
				var missing = Check(updater);
				Assert.Equal(CompletionStatus.Fault, missing.Status);
				Assert.IsType<System.Net.WebException>(missing.Exception);

				// HTML is not update info, so the check reports a FormatException.
				_server.Files["/app/info.xml"] = Encoding.UTF8.GetBytes("<html><body>Maintenance</body></html>");
				var broken = Check(updater);
				Assert.Equal(CompletionStatus.Fault, broken.Status);
				Assert.IsType<FormatException>(broken.Exception);

				// After three faulted checks, a good file must give a normal result, so no earlier
				// failure or partial data may carry over.
				_server.Files["/app/info.xml"] = InfoXml("1.3.0.0", _package);
				var check = Check(updater);
				Assert.Equal(CompletionStatus.Success, check.Status);
				Assert.True(check.UpdateAvailable);
			}
		}
	}
}
