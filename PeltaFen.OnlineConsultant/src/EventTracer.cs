/*
 * Collects error reports in a file store, sends them to a web error-reporting endpoint, and traces
 * exceptions through one shared TraceSource. The static constructor runs Init, which builds the
 * trace source, the report storage and the HTTP reporter once. TrySendReport may first ask the
 * user through a dialog, then hands every non-empty stored report to the reporter. The reporter's
 * sent and failed callbacks count down the batch and delete delivered reports from storage. When
 * the count reaches zero, they raise a single ReportSent or ReportFailed event unless the send was
 * silent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using PelsaVo.Shared.Threads;

using PeltaFen.ErrorReporter;

namespace PeltaFen.OnlineConsultant
{
    static class EventTracer
    {
        static IReportStorage _reportStorage;
        static IErrorReproter _reporter;
        static bool _initialized = false;

        #region Reporting thread flags
        static int _reportFailedCount = 0;
        static int _sendingReportsCountdown = 0;
        static bool _silent_send = false;
        #endregion

        static EventTracer()
        {
            Init();
        }

        public static void Init()
        {
            // Init is public and is also run by the static constructor, so explicit calls made
            // after that return here without rebuilding anything.
            if (_initialized) return;

            _traceSource = new Synchronizer<TraceSource>(new TraceSource("PeltaFen.OnlineConsultant"));
            InitReportStorage();
            InitReporter();

            _initialized = true;
        }

        private static void InitReportStorage()
        {
            var headers = new Dictionary<string, string>();
            headers.Add("Application_Version", Tools.AssemblyVersion);

            // The header map becomes the factory's DefaultProperties, and report files are rooted
            // in the AppDomain's DataDirectory.
            _reportStorage = new FileReportStorage(new FileReportFactory(new GuidReportNameGenerator())
            {
                DefaultProperties = headers,
                RootDirectory = (string)AppDomain.CurrentDomain.GetData("DataDirectory")
            });
        }

        static void InitReporter()
        {
            var reporter = new WebFormHttpErrorReporter();
            reporter.Application = new AppInfo()
            {
                Name = Tools.AssemblyProduct,
                Version = new Version(Tools.AssemblyVersion),
                Edition = "Release"
            };
            reporter.Computer = ComputerInfo.Current;

            //настройка прокси
            System.Net.IWebProxy proxy;
            Uri url = Properties.Settings.Default.ErrorReportUri;
            // A proxy is set only when Tools.TryGetProxy finds one for the report address;
            // otherwise Proxy is left unset.
            if (Tools.TryGetProxy(url, out proxy))
            {
                reporter.Proxy = proxy;
            }
            reporter.RequestUri = url;
            reporter.ReportSent += new EventHandler<ReportEventArgs>(OnReportSent);
            reporter.ReportFailed += new EventHandler<ExceptionEventArgs>(OnReportFailed);
            _reporter = reporter;
        }

        static void OnReportSent(object sender, ReportEventArgs e)
        {
            _sendingReportsCountdown--;
            // Only delivered reports are removed from storage. A failed report stays on disk and
            // is picked up again by the next TrySendReport.
            _reportStorage.Delete(e.Report);

            // The batch result is announced once, after the last callback of the batch, and silent
            // sends raise no event.
            if (_sendingReportsCountdown == 0 && !_silent_send)
            {
                ReportAboutSendingResult();
            }
        }

        static void OnReportFailed(object sender, ExceptionEventArgs e)
        {
            _sendingReportsCountdown--;
            // A single failure makes the whole batch end as failed when the countdown reaches
            // zero.
            _reportFailedCount++;
            if (_sendingReportsCountdown == 0 && !_silent_send)
            {
                ReportAboutSendingResult();
            }
        }

        static void ReportAboutSendingResult()
        {
            if (_reportFailedCount > 0)
            {
                RaiseReportFailed();
            }
            else
            {
                RaiseReportSent();
            }
        }

        /// <summary>
        /// Удаление собранных отчетов об ошибках
        /// </summary>
        /// <returns>true если было собрано какое-либо количество отчетов об ошибках</returns>
        public static bool DeleteReports()
        {
            // Returns false when storage was never created or when Clear throws, and that
            // exception is swallowed.
            if (_reportStorage != null)
            {
                try
                {
                    _reportStorage.Clear();
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Отправляет собранные отчеты об ошибках
        /// </summary>
        /// <param name="silent">
        /// true - отправка отчетов без диалогов
        /// false (по умолчанию) - с диалогами подтверждения 
        /// а также отображения информации об успешной отправке и прочих сообщений
        /// </param>
        /// <param name="login">
        /// e-mail пользователя отправившего отчет, если задан - используется он
        /// </param>
        /// <returns>
        /// true - если отправка отчетов начата
        /// false - если нет отчетов к отправке
        /// </returns>
        public static bool TrySendReport(bool silent = false, string login = null)
        {
            _silent_send = silent;
            var reportCollection = _reportStorage.Reports
                .Where(item => !item.IsEmpty);

            var reports = reportCollection.ToArray();

            if (reports.Length == 0)
            {
                return false;
            }

            //for tracking results of sending
            _sendingReportsCountdown = reports.Length;
            // Both counters are reset before any SendReport call because the sent and failed
            // callbacks decrement and read them. For example, with three reports, the third
            // callback brings the countdown to zero and triggers the result event.
            _reportFailedCount = 0;

            // Create report dialog
            UserInfo userInfo = new UserInfo();

            //Если логин не указан явно. Используем сохраненные в конфиге
            if(String.IsNullOrEmpty(login))
            {
                    // Without an explicit login, the contact details saved in the settings are
                    // used, and they also prefill the dialog.
                    userInfo.Name = Properties.Settings.Default.ErrorReport_UserName;
                userInfo.Email = Properties.Settings.Default.ErrorReport_UserEmail;
                userInfo.Phone = Properties.Settings.Default.ErrorReport_UserPhone;
            }
            else
            {
                //иначе добавляем его как e-mail
                userInfo.Email = login;
                //потом ей же подменим если заполнится форма отправки
            }

            string userMessage = null;
            bool is_send = true;

            if (!_silent_send)
            {//if not silence
                var reportWindow = new UI.Windows.ErrReportWindow();

                // Set report dialog values
                reportWindow.UserName = userInfo.Name;
                reportWindow.UserEmail = userInfo.Email;
                reportWindow.UserPhone = userInfo.Phone;
                reportWindow.Reports = reports;
                reportWindow.Application = _reporter.Application;
                reportWindow.Computer = _reporter.Computer;

                // On confirmation, the edited contact details are written back to the settings.
                // The dialog's description becomes the message sent with each report.
                if (reportWindow.ShowDialog().Value)
                {
                    // Get report dialog values
                    Properties.Settings.Default.ErrorReport_UserName = userInfo.Name = reportWindow.UserName;
                    Properties.Settings.Default.ErrorReport_UserEmail = userInfo.Email = reportWindow.UserEmail;
                    Properties.Settings.Default.ErrorReport_UserPhone = userInfo.Phone = reportWindow.UserPhone;
                    userMessage = reportWindow.Description;
                }
                else
                {
                    // Cancelling discards every stored report, including empty ones, and the
                    // method returns false with nothing sent.
                    _reportStorage.Clear();
                    is_send = false;
                }

            }

            _reporter.User = userInfo;

            // Send reports
            if (is_send)
            {
                foreach (IReport report in reports)
                {
                    _reporter.SendReport(report, userMessage);
                }
            }

            // True means the batch was handed to the reporter, not that delivery succeeded.
            return is_send;
        }

        #region Service methods
        public static void TraceData(TraceEventType eventType, int id, Exception error)
        {
            // Any failure while tracing is swallowed, so reporting an error here never throws a
            // new one.
            try
            {
                // The lock keeps trace calls from different threads from interleaving in the
                // shared TraceSource; listeners receive the exception's full detail.
                lock (SyncRoot)
                {
                    Source.TraceData(eventType, id, new PelsaVo.Diagnostics.ExceptionDetailFormatter(error));

                    // An exception that was never thrown has no stack trace. In that case a
                    // warning carrying the current call stack is traced to show where it was
                    // reported from.
                    if (string.IsNullOrEmpty(error.StackTrace))
                        Source.TraceData(TraceEventType.Warning, id,
                            Properties.Resources.Message_ErrorNotContainCallStack + Environment.StackTrace);
                }
            }
            catch (Exception) { }
        }
        #endregion

        public static IReportStorage Storage
        {
            get { return _reportStorage; }
        }

        static Synchronizer<TraceSource> _traceSource;
        public static TraceSource Source
        {
            get { return _traceSource; }
        }
        public static object SyncRoot
        {
            // Code writing to Source directly should lock on this object, as TraceData does, so
            // its output does not interleave.
            get { return _traceSource.SyncRoot; }
        }

        public static event Action ReportSent;
        static void RaiseReportSent()
        {
            if (ReportSent != null) ReportSent();
        }

        public static event Action ReportFailed;
        static void RaiseReportFailed()
        {
            if (ReportFailed != null) ReportFailed();
        }
    }
}
