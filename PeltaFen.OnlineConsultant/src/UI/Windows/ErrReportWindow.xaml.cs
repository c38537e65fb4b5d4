/*
 * Collects a user's error description and contact details for an error report, shows an
 * explanatory RTF message, and lets the user preview the report or choose to send or cancel it.
 * The text fields are dependency properties, presumably for binding, while Computer, Application
 * and Reports start null and must be set by the caller after construction. The Show command writes
 * the application, computer and user sections, then every non-empty report, into a temporary text
 * file and opens it with the shell. Send sets DialogResult to true, Cancel sets it to false and
 * closes, so a caller using ShowDialog reads the user's choice from its return value.
 */
using Evrolor.OnlineConsultant.Common;
using PeltaFen.ErrorReporter;
using PeltaFen.OnlineConsultant.Events;
using PeltaFen.OnlineConsultant.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
	/// <summary>
	/// Diaolog window for automatic diagnostics error sending
	/// </summary>
	public partial class ErrReportWindow : WithoutBorderWindow
	{
		/// <summary>
		/// DescriptionProperty
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty =
          DependencyProperty.Register("Description", typeof(string), typeof(ErrReportWindow), new PropertyMetadata(null));

		/// <summary>
		/// Description of error
		/// </summary>
		public string Description
		{
			get
			{
				return (string)GetValue(DescriptionProperty);
			}
			set
			{
				SetValue(DescriptionProperty, value);
			}
		}

		/// <summary>
		/// UserNameProperty
		/// </summary>
		public static readonly DependencyProperty UserNameProperty =
		  DependencyProperty.Register("UserName", typeof(string), typeof(ErrReportWindow), new PropertyMetadata(null));

		/// <summary>
		/// User name
		/// </summary>
		public string UserName
		{
			get
			{
				return (string)GetValue(UserNameProperty);
			}
			set
			{
				SetValue(UserNameProperty, value);
			}
		}

		/// <summary>
		/// UserEmailProperty
		/// </summary>
		public static readonly DependencyProperty UserEmailProperty =
		  DependencyProperty.Register("UserEmail", typeof(string), typeof(ErrReportWindow), new PropertyMetadata(null));

		/// <summary>
		/// User email
		/// </summary>
		public string UserEmail
		{
			get
			{
				return (string)GetValue(UserEmailProperty);
			}
			set
			{
				SetValue(UserEmailProperty, value);
			}
		}

		/// <summary>
		/// UserPhoneProperty
		/// </summary>
		public static readonly DependencyProperty UserPhoneProperty =
		  DependencyProperty.Register("UserPhone", typeof(string), typeof(ErrReportWindow), new PropertyMetadata(null));

		/// <summary>
		/// User phone
		/// </summary>
		public string UserPhone
		{
			get
			{
				return (string)GetValue(UserPhoneProperty);
			}
			set
			{
				SetValue(UserPhoneProperty, value);
			}
		}

		/// <summary>
		/// Computer info
		/// </summary>
		public ComputerInfo Computer { get; set; }

		/// <summary>
		/// Application info
		/// </summary>
		public AppInfo Application { get; set; }

		/// <summary>
		/// Reports
		/// </summary>
		public IEnumerable<IReport> Reports { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public ErrReportWindow()
		{
			InitializeComponent();

			Computer = null;
			Application = null;
			Reports = null;

			// generate text for flow document
			FlowDocument document = new FlowDocument();
			// The message comes from an RTF resource; failed hyperlink navigations are not
			// rethrown but traced as warnings, with the link stored under "Link" in the
			// exception's Data for diagnosis.
			document.LoadFromRtfFormat(Properties.Resources.Message_ErrorReport);
			FlowDocumentHyperlinkNavigationService service = new FlowDocumentHyperlinkNavigationService(document);
			service.NavigatingFailed += delegate(object s, NavigationFailedEventArgs a)
			{
				a.Exception.Data["Link"] = SafeConverterObjectToString.ToString(a.Uri);
				EventTracer.TraceData(TraceEventType.Warning, 0, a.Exception);
			};

			flowDocumentScrollViewer.Document = document;
		}

		#region Command processing

		/// <summary>
		/// CommandShow_CanExecute
		/// </summary>
		private void CommandShow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// With Reports null or empty the Show command stays disabled, which is also what keeps
			// ShowReport's foreach from running over a null sequence; Count() enumerates the whole
			// sequence on each CanExecute query.
			e.CanExecute = Reports != null && Reports.Count() != 0;
		}

		/// <summary>
		/// CommandShow_Executed
		/// </summary>
		private void CommandShow_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// try to display report
			try
			{
				// Any failure while writing the temp file, reading a report or launching the
				// viewer is traced as an error and shown to the user as a message box instead of
				// escaping the command handler.
				ShowReport();
			}
			catch (Exception ex)
			{
				EventTracer.TraceData(TraceEventType.Error, 0, ex);

				// display general error message box
				string msg = Properties.Resources.Message_ErrorDisplayingReport;
				Tools.ShowMessage(msg, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
			}
		}

		/// <summary>
		/// CommandSend_CanExecute
		/// </summary>
		private void CommandSend_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// CommandSend_Executed
		/// </summary>
		private void CommandSend_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// return positive result
			DialogResult = true;
		}

		/// <summary>
		/// CommandCancel_CanExecute
		/// </summary>
		private void CommandCancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// CommandCancel_Executed
		/// </summary>
		private void CommandCancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// return negative result
			DialogResult = false;

			// close this window
			Close();
		}



		/// <summary>
		/// Move window
		/// </summary>
		private void MoveWindow(object sender, MouseButtonEventArgs e)
		{
			// Only single clicks start a drag, so double-clicks on the move area do nothing.
			if (e.ClickCount != 1) return;

			ErrReportWindow window = this;
			// DragMove runs until the mouse button is released, so the startup location is
			// switched to Manual only once the drag has ended.
			window.DragMove();
			window.WindowStartupLocation = WindowStartupLocation.Manual;
		}
		#endregion


		#region Methods

		
		/// <summary>
		/// Show report
		/// </summary>
		private void ShowReport()
		{
			// GetTempFileName returns a unique .tmp path and ChangeExtension only swaps the
			// suffix, e.g. tmp4F2.tmp becomes tmp4F2.txt, so the shell opens the result with the
			// text-file handler.
			string path = Path.GetTempFileName();
			path = Path.ChangeExtension(path, ".txt");

			// CreateText creates or overwrites the file, and the using block closes and flushes it
			// before Process.Start hands the path to another program.
			using (StreamWriter writer = File.CreateText(path))
			{
				// write info
				WriteApplicationInfo(Application, writer);
				WriteComputerInfo(Computer, writer);
				WriteUserInfo(writer);

				// write reports
				foreach (IReport report in Reports)
				{
					// Reports flagged empty are left out so the preview holds only sections with
					// content.
					if (report.IsEmpty) continue;

					WriteReport(report, writer);
				}
			}

			// Passing a file path makes the shell open it with whatever application is associated
			// with .txt files.
			Process.Start(path);
		}

		/// <summary>
		/// Write
		/// </summary>
		private void WriteUserInfo(StreamWriter writer)
		{
			writer.WriteLine("[User]");
			writer.WriteLine("FileName: {0}", UserName);
			writer.WriteLine("E-mail: {0}", UserEmail);
			writer.WriteLine("Phone: {0}", UserPhone);
			writer.WriteLine("Error description: {0}", Description);
			writer.WriteLine();
		}

		/// <summary>
		/// Write report
		/// </summary>
		private void WriteReport(IReport report, TextWriter writer)
		{
			writer.WriteLine("[Report]");
			writer.WriteLine("Created: {0}", report.Created);
			writer.WriteLine("Content:");

			// The report's whole content is read in one piece and copied under its header; the
			// reader is disposed even if writing fails.
			using (TextReader reader = report.GetReader())
			{
				writer.WriteLine(reader.ReadToEnd());
			}
			writer.WriteLine();
		}

		/// <summary>
		/// Write computer info
		/// </summary>
		private void WriteComputerInfo(ComputerInfo computer, TextWriter writer)
		{
			// A null or Empty computer info writes no [Computer] section at all rather than blank
			// fields.
			if (computer == null || computer == ComputerInfo.Empty) return;

			string readableOsVersion = computer.OsVersionHumanReadable;
			// The raw version string comes first and the readable name, when present, is added in
			// parentheses, e.g. "Microsoft Windows NT 6.1.7601 Service Pack 1 (Windows 7)".
			StringBuilder builder = new StringBuilder(computer.OSVersion.VersionString);
			if (!string.IsNullOrEmpty(readableOsVersion))
			{
				builder.Append(" (");
				builder.Append(readableOsVersion);
				builder.Append(")");
			}

			string culture = string.Format("{0} {1}", computer.OSCulture.Name, computer.OSCulture.EnglishName);
			// Dividing by 1024 twice converts the value to megabytes, e.g. 4294967296 gives 4096
			// Mb; with an integral type the remainder is dropped.
			string memory = string.Format("{0} Mb", computer.MemoryAvailable / 1024 / 1024);

			writer.WriteLine("[Computer]");
			writer.WriteLine("OS: {0}", builder.ToString());
			writer.WriteLine("OS culture: {0}", culture);
			writer.WriteLine("x64: {0}", computer.Is64BitOperatingSystem);
			writer.WriteLine("Memory: {0}", memory);
			writer.WriteLine("Processors: {0}", computer.ProcessorCount);
			writer.WriteLine();
		}

		/// <summary>
		/// Write application info
		/// </summary>
		private void WriteApplicationInfo(AppInfo application, TextWriter writer)
		{
			// As with computer info, a null or Empty application info leaves out the [Application]
			// section completely.
			if (application == null || application == AppInfo.Empty) return;

			writer.WriteLine("[Application]");
			writer.WriteLine("FileName: {0}", application.Name);
			writer.WriteLine("Version: {0}", application.Version.ToString());
			writer.WriteLine();
		}
		#endregion
	}
}
