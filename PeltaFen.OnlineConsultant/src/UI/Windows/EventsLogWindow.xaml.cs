/*
 * Loads the event log in the background and streams it into a read-only text box, while the
 * Refresh and Save commands stay disabled until loading ends. RefreshLog clears the view, blurs
 * it, shows the progress bar and starts a new BackgroundWorker. On the worker thread, DoWork reads
 * three files into one buffer and hands it out in chunks through ReportProgress. ProgressChanged
 * appends each chunk on the UI thread, and RunWorkerCompleted removes the overlay. The _loader
 * field is the shared state: it is non-null exactly while a load runs, and the command handlers
 * and OnClosed check it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
	/// <summary>
	/// Окно показа журнала событий
	/// </summary>
	public partial class EventsLogWindow : WithoutBorderWindow
	{
		/// <summary>
		/// Процесс чтения данных
		/// </summary>
		private BackgroundWorker _loader;

		#region constructor

		/// <summary>
		/// Создает объект.
		/// </summary>
		public EventsLogWindow()
			: base()
		{
			InitializeComponent();
		}

		#endregion

		#region event handling

		/// <summary>Вызывает событие <see cref="E:System.Windows.Window.Initialized"/>.</summary>
		/// <param name="e">Объект, содержащий данные события.</param>
		protected override void OnInitialized(EventArgs e)
		{
			// Loading starts when the window is initialized, before it is shown.
			RefreshLog();

			base.OnInitialized(e);
		}

		/// <summary>
		/// Вызывает событие.
		/// </summary>
		/// <param name="e">Объект, содержащий данные события.</param>
		protected override void OnClosed(EventArgs e)
		{
			if (_loader != null)
			{
				// This only sets a flag, which DoWork checks between files and between chunks;
				// RunWorkerCompleted still runs afterwards.
				_loader.CancelAsync();
			}

			base.OnClosed(e);
		}

		#endregion

		#region private methods
		
		/// <summary>
		/// Помещает содержимое журнала в окно и показывает его
		/// </summary>
		private void RefreshLog()
		{
			// Chunks are appended, so any old text must be cleared first.
			eventsTextBox.Text = null;

			loadingProgressBar.Value = 0D;
			loadingNotification.Visibility = Visibility.Visible;

			// The blur stays until RunWorkerCompleted sets Effect back to null.
			eventsTextBox.Effect = new BlurEffect() { Radius = 6D };

			// Each refresh gets a new worker, and while this field is non-null, Refresh and Save
			// cannot execute.
			_loader = new BackgroundWorker();
			// Both options are needed: ReportProgress throws without the first, and CancelAsync
			// throws without the second.
			_loader.WorkerReportsProgress = true;
			_loader.WorkerSupportsCancellation = true;

			_loader.DoWork += new DoWorkEventHandler(_loader_DoWork);
			_loader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_loader_RunWorkerCompleted);

			_loader.ProgressChanged += new ProgressChangedEventHandler(_loader_ProgressChanged);

			_loader.RunWorkerAsync();
		}

		/// <summary>
		/// Вызывается, когда уже можно обратиться к пользовательскому интерфейсу.
		/// </summary>
		private void _loader_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// UserState is one chunk of log text; the handler runs on the UI thread because the
			// worker was started there.
			eventsTextBox.AppendText((string)e.UserState);
			loadingProgressBar.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Вызывается, когда процесс чтения данных закончился.
		/// </summary>
		private void _loader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Clearing the field re-enables Refresh and Save; this also happens after a cancelled
			// load.
			_loader = null;

			loadingNotification.Visibility = Visibility.Hidden;
			eventsTextBox.Effect = null;

			if (e.Error != null)
			{
				Tools.ShowMessage(e.Error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// Выполняет чтение файлов журнала событий
		/// </summary>
		private void _loader_DoWork(object sender, DoWorkEventArgs e)
		{
			string filePath = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), "OnlineConsultant.Events.log");

			string fileContent;
			StringBuilder content = new StringBuilder();

			fileContent = ReadFile(filePath);
			// AppendLine with null still adds a newline, so a missing file leaves a blank line,
			// and content is never empty.
			content.AppendLine(fileContent);

			if (_loader.CancellationPending)
			{
				return;
			}

			// The current log is read first, then the older files .001 and .002.
			filePath = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), "OnlineConsultant.Events.001");

			fileContent = ReadFile(filePath);
			content.AppendLine(fileContent);

			if (_loader.CancellationPending)
			{
				return;
			}

			filePath = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), "OnlineConsultant.Events.002");

			fileContent = ReadFile(filePath);
			content.AppendLine(fileContent);

			if (_loader.CancellationPending)
			{
				return;
			}

			// 24 * 1024 = 24,576 characters per chunk sent to the UI.
			int piece = 24 * 1024;
			char[] charPiece = new char[piece];

			int i = 0;
			// Each chunk's share of the whole, in percent. Example: 49,152 characters give 50, so
			// the two chunks report 50 and 100. Length is never zero here.
			double progress = (double)piece / content.Length * 100D;
			double progressValue = 0D;
			while (i < content.Length)
			{
				if (_loader.CancellationPending)
				{
					break;
				}

				// The last chunk can be shorter: with 30,000 characters, the second chunk is
				// 30,000 − 24,576 = 5,424.
				int restOfDada = content.Length - i;
				int realPieceSize = restOfDada < piece ? restOfDada : piece;

				// The buffer is reused, but a new string is built from it for each report, so
				// earlier chunks are not overwritten.
				content.CopyTo(i, charPiece, 0, realPieceSize);

				progressValue += progress;
				_loader.ReportProgress((int)progressValue, new string(charPiece, 0, realPieceSize));

				// Так ниже - жуть, конечно. Согласен. Но по-другому не смог заставить ProgressBar нормально отображать свое состояние.
				Thread.Sleep(100);

				// On the last chunk, i passes Length and the loop ends.
				i += piece;
			}
		}

		/// <summary>
		/// Считывает файл и возвращает его содержимое
		/// </summary>
		/// <param name="file_path">Путь к файлу</param>
		private string ReadFile(string file_path)
		{
			// Stays null when the file does not exist, so a missing file is not an error.
			string content = null;

			if (File.Exists(file_path))
			{
				using (FileStream fileStream = new FileStream(file_path, FileMode.Open, FileAccess.Read))
				{
					using (StreamReader textReader = new StreamReader(fileStream))
					{
						content = textReader.ReadToEnd();
					}
				}
			}

			return content;
		}

		#endregion

		#region command handling

		/// <summary>
		/// Определяет, может ли команда "Очистить журнал" выполняться.
		/// </summary>
		private void Clear_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Refresh is off while a load runs.
			e.CanExecute = _loader == null;
			e.Handled = true;
		}

		/// <summary>
		/// Выполняет команду "Очистить журнал".
		/// </summary>
		private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// No is the default answer, so the log reloads only when the user confirms.
			MessageBoxResult question = Tools.ShowMessage(Properties.Resources.Message_UpdateEventLogQuestion, Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (question == MessageBoxResult.Yes)
			{
				eventsTextBox.Clear();
				RefreshLog();
			}
		}

		/// <summary>
		/// Определяет, может ли команда "Закрыть окно" выполняться.
		/// </summary>
		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Выполняет команду "Закрыть окно".
		/// </summary>
		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Определяет, может ли команда "Сохранить в файл" выполняться.
		/// </summary>
		private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _loader == null && eventsTextBox.Text.Length > 0;
			e.Handled = true;
		}

		/// <summary>
		/// Выполняет команду "Сохранить в файл".
		/// </summary>
		private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Диалог выбора файла
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.DefaultExt = ".log";
			// The placeholders put the assembly title first, then the resource text, then the
			// timestamp, with dots, slashes and colons in the timestamp changed to hyphens.
			saveFileDialog.FileName = string.Format("{0}. {2} {1}",
				Tools.AssemblyTitle, DateTime.Now.ToString("yyyy/MM/dd HH:mm").Replace('.', '-').Replace('/', '-').Replace(':', '-'), Properties.Resources.UI_EventLogOn);
			// There are two filter entries: *.log files and all files.
			saveFileDialog.Filter = string.Format("{0} (*.log)|*.log|{1} (*.*)|*.*", Properties.Resources.Command_ShowEventsLog, Properties.Resources.MenuItem_AllFiles);
			saveFileDialog.Title = Properties.Resources.WindowTitle_SaveMessagesInFile;

			// ShowDialog returns a nullable bool, which is true only when the user confirmed a
			// file name.
			if (saveFileDialog.ShowDialog().Value)
			{
				SaveToFile(saveFileDialog.FileName);
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Записывает текст журнала из текстового поля в файл, имя которого задается параметром.
		/// </summary>
		/// <param name="file_name">Имя файла</param>
		private void SaveToFile(string file_name)
		{
			// With false, an existing file is overwritten rather than appended to.
			using (StreamWriter sw = new StreamWriter(file_name, false)) // при том, что файл с таким именем может существовать
			{
				// The text box content is saved as it is; the log files are not read again.
				sw.Write(eventsTextBox.Text);
			}
		}

		#endregion
	}//end of class EventsLogWindow
}//end of namespace PeltaFen.OnlineConsultant.UI.Windows
