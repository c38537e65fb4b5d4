/*
 * Tests of the services behind the program's screens, each through the program's own class as
 * the program calls it, against a web server on 127.0.0.1: sending a file to a visitor
 * (HttpUploader), mailing a transcript (EMailSender), the personal cabinet's login hash
 * (PhpTools.crypt, against what `openssl passwd -1` gives) and the backup and restore of the
 * operator's custom spelling dictionary (DictionariesStorage through DictionariesBackupRestoreHelper).
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Evrolor.OnlineConsultant.Common.Utility;
using PeltaFen.OnlineConsultant;
using PeltaFen.OnlineConsultant.Properties;
using PeltaFen.OnlineConsultant.Spelling;
using Xunit;

namespace Services.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Every asynchronous operation in these tests must complete within this time.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        static ServicesTests()
        {
            // The static constructor runs WpfTypes.Install once, before the first test here.
            WpfTypes.Install();
        }

        /// <summary>
        /// The handler is attached before start runs, so a completion raised on another thread
        /// right after starting is not missed. The event's arguments are returned, and a missing
        /// completion fails with "no completion".
        /// </summary>
        private static AsyncCompletedEventArgs Wait(Action<AsyncCompletedEventHandler> subscribe, Action start)
        {
            AsyncCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            subscribe((sender, e) => { result = e; done.Set(); });
            start();
            Assert.True(done.WaitOne(Timeout), "no completion");
            return result;
        }

        private static AsyncCompletedEventArgs Upload(WebServer server, string path)
        {
            var uploader = new HttpUploader
            {
                UserName = "operator@consultant.example",
                ContactName = "visitor-42",
                DialogId = "dialog-7",
                UploadUri = new Uri(server.BaseUri, "upload"),
                FilePath = path
            };
            // The three identifying properties travel as the userid, to and threadid headers
            // checked below.
            return Wait(handler => uploader.UploadCompleted += handler, uploader.Upload);
        }

        [Fact]
        public void UploadsFileAsMultipartAndReturnsTheUrlTheServerGives()
        {
            var path = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "file content\r\nline two");
            try
            {
                using (var server = new WebServer(r => Tuple.Create(200, "http://127.0.0.1/files/report.txt")))
                {
                    var result = Upload(server, path);

                    Assert.Null(result.Error);
                    // The server's reply text comes back as UserState.
                    Assert.Equal("http://127.0.0.1/files/report.txt", result.UserState);
                    var request = server.Requests.Single();
                    Assert.Equal("POST", request.Method);
                    Assert.Equal("operator@consultant.example", request.Headers["userid"]);
                    Assert.Equal("visitor-42", request.Headers["to"]);
                    Assert.Equal("dialog-7", request.Headers["threadid"]);
                    var boundary = request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
                    Assert.StartsWith("multipart/form-data", request.ContentType);
                    // For a path "report-<id>.txt", the field name is "report-<id>" and the
                    // filename is "report-<id>.txt"; the file's bytes sit between CRLF-framed
                    // boundaries and a closing boundary.
                    Assert.Equal(string.Format(
                        "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n" +
                        "file content\r\nline two\r\n--{0}--\r\n",
                        boundary, Path.GetFileNameWithoutExtension(path), Path.GetFileName(path)), request.Body);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RefusedUploadReportsTheServersText()
        {
            var path = Path.GetTempFileName();
            try
            {
                // The status is 200, but the reply is plain text rather than an address.
                using (var server = new WebServer(r => Tuple.Create(200, "File is too large")))
                {
                    var result = Upload(server, path);

                    Assert.IsType<WebException>(result.Error);
                    Assert.Equal("File is too large", result.Error.Message);
                    // The server's text becomes the error's message, and no address is given back.
                    Assert.Null(result.UserState);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static AsyncCompletedEventArgs SendHistory(WebServer server)
        {
            // The template lives in the shared Settings.Default, and its placeholders take
            // SenderId, DialogId, Address and Comment in that order.
            Settings.Default["SendHistoryUriTemplate"] = server.BaseUri + "history?user={0}&dialog={1}&to={2}&comment={3}";
            var sender = new EMailSender
            {
                SenderId = "operator@consultant.example",
                DialogId = "dialog-7",
                Address = "ann+shop@mail.example",
                Comment = "Q&A: delivery #2"
            };
            return Wait(handler => sender.SendCompleted += handler, sender.Send);
        }

        [Fact]
        public void MailsTranscriptByRequestingTheFilledTemplate()
        {
            using (var server = new WebServer(r => Tuple.Create(200, "")))
            {
                var result = SendHistory(server);

                Assert.Null(result.Error);
                Assert.False(result.Cancelled);
                // Read back as a web server reads a query ('+' is a space).
                var url = server.Requests.Single().Url;
                // Each pair is split at '=', '+' is turned into a space, and the rest is
                // unescaped, so only properly escaped values match.
                var query = url.Query.TrimStart('?').Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                Assert.Equal("/history", url.AbsolutePath);
                Assert.Equal(new[] { "operator@consultant.example", "dialog-7", "ann+shop@mail.example", "Q&A: delivery #2" },
                    new[] { query["user"], query["dialog"], query["to"], query["comment"] });
            }
        }

        [Fact]
        public void MailingFailsOnServerError()
        {
            using (var server = new WebServer(r => Tuple.Create(500, "mail server down")))
            {
                var result = SendHistory(server);

                // Status 500 surfaces as a WebException in the completion's Error.
                Assert.IsType<WebException>(result.Error);
            }
        }

        [Theory]
        [InlineData("secret", "$1$operator_example_com", "$1$operator$z32nMNQpc3DWFaA4IxKnM0")]
        [InlineData("a password longer than sixteen bytes", "$1$abcdefghij", "$1$abcdefgh$k0S14asoqhPM.Yig4HXT00")]
        [InlineData("", "$1$xy", "$1$xy$JSgu5Zv4igzK2ULm5nTM30")]
        public void CryptGivesWhatOpensslGives(string password, string salt, string expected)
        {
            // MD5-crypt uses at most eight salt characters after "$1$", so "operator_example_com"
            // acts as "operator" and "abcdefghij" as "abcdefgh". A shorter salt such as "xy" is
            // used whole, and an empty password still hashes.
            Assert.Equal(expected, PhpTools.crypt(password, salt));
        }

        [Fact]
        public void CustomDictionaryIsBackedUpAndRestoredKeepingOnlyTheNewestBackup()
        {
            var root = Path.Combine(Path.GetTempPath(), "Services.Tests-" + Guid.NewGuid().ToString("N"));
            var culture = new CultureInfo("ru");
            var storage = DictionariesStorage.Default;
            storage.SourceDirectory = Path.Combine(root, "exe", "Dictionaries");
            // Both directories are moved under a unique temporary root, so the shared Default
            // instance touches no real dictionary folder here.
            storage.BackupDirectory = Path.Combine(root, "backup", "Dictionaries");
            var helper = new DictionariesBackupRestoreHelper(storage);
            var file = Path.Combine(storage.SourceDirectory, "ru", "CustomDictionary.lex");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var dictionary = new FileSpellingDictionary(culture, file) { "первое", "второе" };
                dictionary.Save();

                helper.BackupSpellingDictionaries(new[] { culture });
                // The pause sets the second backup apart in time from the first.
                Thread.Sleep(20);
                dictionary.Add("третье");
                dictionary.Save();
                helper.BackupSpellingDictionaries(new[] { culture });

                storage.Culture = culture;
                // Only one backup remains after the second run, so the newer one replaced the
                // older.
                Assert.Single(storage.Backups);

                // A reinstall removes the folder beside the exe; the start restores the newest backup.
                Directory.Delete(Path.Combine(storage.SourceDirectory, "ru"), true);
                helper.RestoreSpellingDictionaries(new[] { culture });

                var restored = new FileSpellingDictionary(culture, file);
                restored.Load();
                // All three words come back, so the newer backup was restored. The words are
                // sorted because the file's word order isn't checked.
                Assert.Equal(new[] { "второе", "первое", "третье" }, restored.OrderBy(word => word));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
