/*
 * The program's start. It shuts down only when asked (windows are hidden and shown freely), sets
 * the per-user data folder as the AppDomain's DataDirectory before anything traces or opens the
 * database, loads the user settings (a broken user config is deleted and the defaults reloaded),
 * takes the language from the settings, attaches the error-report and events-file listeners to the
 * trace sources (an exception on the UI thread is reported and offered to the operator, who may send
 * it), and creates the main window, whose initialization brings up AppManager and the
 * authorization window. On exit the settings are saved and the events file is closed.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using PelsaVo.Diagnostics;
using PelsaVo.EventLogger;
using PeltaFen.OnlineConsultant.Properties;
using PeltaFen.OnlineConsultant.UI.Windows;
using ResConstants = PeltaFen.OnlineConsultant.Properties.Resources;

namespace PeltaFen.OnlineConsultant
{
    public partial class App : Application
    {
        TraceListener _eventsListener;

        /// <summary>
        /// True when the user config could not be read and was replaced by the defaults.
        /// </summary>
        public bool UserConfigHasBeenReset { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            var dataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Tools.AssemblyCompany, Tools.AssemblyProduct);
            Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);

            LoadSettings();
            if (!string.IsNullOrEmpty(Settings.Default.Culture))
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Settings.Default.Culture);
            }

            AttachTraceListeners(dataDirectory);

            // The window becomes Application.MainWindow before its initialization creates AppManager.
            new MainWindow();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Settings.Default.Save();
            _eventsListener.Close();

            base.OnExit(e);
        }

        void LoadSettings()
        {
            var settings = Settings.Default;
            try
            {
                settings.Reload();
                var culture = settings.Culture;
            }
            catch (ConfigurationErrorsException error)
            {
                var inner = error.InnerException as ConfigurationErrorsException;
                File.Delete(error.Filename ?? inner.Filename);
                settings.Reload();
                UserConfigHasBeenReset = true;
            }

            if (settings.QuickSentences == null)
            {
                settings.QuickSentences = new StringCollection
                {
                    ResConstants.QuickSentences_GoodAfternoon,
                    ResConstants.QuickSentences_WhatShouldICallYou,
                    ResConstants.QuickSentences_AskUs,
                    ResConstants.QuickSentences_ConfirmYourQuestion,
                    ResConstants.QuickSentences_IWillConfirmTheInformation,
                    ResConstants.QuickSentences_SorryForWaiting,
                    ResConstants.QuickSentences_GoodBye
                };
            }

            // The installer of a downloaded update has run by now: the flag and its files go.
            if (settings.ReadyToUpdate)
            {
                settings.ReadyToUpdate = false;
                settings.Save();
                Deployment.ClearTempDirectory();
            }
        }

        void AttachTraceListeners(string dataDirectory)
        {
            // Reports keep warnings and errors only; the events file keeps everything.
            var reportListener = new ErrorReporterTraceListner(EventTracer.Storage) { Filter = new EventTypeFilter(SourceLevels.Warning) };
            _eventsListener = new TextWriterTraceListener(new EventsFileAsyncWriter
            {
                FilePath = Path.Combine(dataDirectory, "OnlineConsultant.Events.log"),
                MaxPartsCount = 3
            });
            Trace.AutoFlush = true;

            foreach (var source in new[] { EventTracer.Source, Db.EventTracer.Source, Communication.EventTracer.Source })
            {
                source.Switch.Level = SourceLevels.All;
                source.Listeners.Add(reportListener);
                source.Listeners.Add(_eventsListener);
            }

            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
                EventTracer.TraceData(TraceEventType.Critical, 0, (Exception)args.ExceptionObject);
            // An exception on the UI thread is stored as a report and offered to the operator;
            // the program goes on.
            DispatcherUnhandledException += (s, args) =>
            {
                EventTracer.TraceData(TraceEventType.Error, 0, args.Exception);
                args.Handled = true;
                EventTracer.TrySendReport();
            };
        }
    }
}
