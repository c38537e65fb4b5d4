/*
 * Lets the operator either save the event log to a chosen file or mail it compressed to support.
 * The Send command handler picks the path from two radio buttons: saving goes through SaveLog and
 * sending goes through SendLog. Both paths call DoSaveLog, which joins the rotated event files
 * from the application's data directory into one UTF-8 file. SendLog then gzips that file in the
 * temp folder, deletes the plain copy, hands the archive to MAPI and deletes it afterwards.
 * Failures in either path are traced and shown to the operator, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evrolor.OnlineConsultant.Common;
using Microsoft.Win32;
using PeltaFen.OnlineConsultant.Properties;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DebugSettingsPage.xaml
    /// </summary>
    public partial class DebugSettingsPage
    {
        #region Constructors

        public DebugSettingsPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void SaveLog(string path)
        {
            try
            {
                DoSaveLog(path);
                string msg = string.Format(Properties.Resources.Message_ApplicationLogSuccessfullySaved, path);
                Tools.ShowMessage(msg);
            }
            catch (Exception ex)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
                string msg = Properties.Resources.Message_FailedToSaveApplicationLog;
                Tools.ShowMessage(msg, image: MessageBoxImage.Error);
            }
        }

        private void DoSaveLog(string path)
        {
            // The files are written in array order (.002, then .001, then .log), so reordering the
            // array reorders the combined output.
            string[] fileNames = new string[] { "OnlineConsultant.Events.002", "OnlineConsultant.Events.001",
            "OnlineConsultant.Events.log"};

            // If the DataDirectory entry is absent, ToString throws here; SaveLog and SendLog
            // catch this and report it.
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
            // Passing false overwrites any existing file at path. Source files that do not exist
            // are skipped, so the result can be an empty file.
            using (var sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                foreach (var fileName in fileNames)
                {
                    string fullPath = Path.Combine(dataDirectory, fileName);
                    if (File.Exists(fullPath))
                    {
                        using (var sr = new StreamReader(fullPath))
                        {
                            var content = sr.ReadToEnd();
                            sw.Write(content);
                        }
                    }
                }
            }
        }

        private void SendLog()
        {
            try
            {
                // The temp name is fixed by a resource, so each send reuses and overwrites the
                // same file.
                string tempPath = Path.Combine(Path.GetTempPath(), Properties.Resources.FileName_ApplicationLog + ".log");
                DoSaveLog(tempPath);
                // For example, "X.log" becomes "X.gz" in the same temp folder.
                string zipPath = Path.ChangeExtension(tempPath, ".gz");
                CompressLog(tempPath, zipPath);
                // The plain copy is removed before mailing, so only the archive is attached.
                File.Delete(tempPath);
                DoSendLog(zipPath);
                File.Delete(zipPath);
            }
            catch (Exception ex)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
                string msg = Properties.Resources.Message_FailedToSendApplicationLog;
                Tools.ShowMessage(msg, image: MessageBoxImage.Error);
            }
        }

        private void CompressLog(string source, string destination)
        {
            // The using blocks dispose in reverse order. The GZipStream closes first and writes
            // its final block into outFile before outFile closes. FileMode.Create replaces an
            // existing archive.
            using (var inFile = new FileStream(source, FileMode.Open))
            using (var outFile = new FileStream(destination, FileMode.Create))
            using (var compressedFile = new GZipStream(outFile, CompressionMode.Compress))
            {
                inFile.CopyTo(compressedFile);
            }
        }

        private void DoSendLog(string path)
        {
            var mapiNew = new MAPI();
            // The recipient comes from the SupportMail setting, and the single attachment is the
            // gzip archive.
            mapiNew.AddRecipientTo(Settings.Default.SupportMail);
            mapiNew.AddAttachment(path);
            mapiNew.SendMailPopup(Properties.Resources.FileName_ApplicationLog, string.Empty);
        }

        #endregion

        #region Event Handlers

        private void Send_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only while either the send or the save radio button is
            // checked.
            e.CanExecute = sendReportRadioButton.IsChecked.Value || saveReportRadioButton.IsChecked.Value;
        }

        private void Send_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (sendReportRadioButton.IsChecked.Value)
            {
                SendLog();
            }
            else
            {
                // CheckFileExists is false, so the operator can type a new file name. DefaultExt
                // adds ".log" when no extension is typed.
                var dialog = new OpenFileDialog();
                dialog.Title = Properties.Resources.UI_SaveLogInFile;
                dialog.Filter = string.Format("{0}|*.log|{1} (*.*)|*.*", Properties.Resources.MenuItem_LogFiles,
                    Properties.Resources.MenuItem_AllFiles);
                dialog.CheckPathExists = true;
                dialog.CheckFileExists = false;
                dialog.DefaultExt = ".log";
                var success = dialog.ShowDialog();
                // Value is true only when the operator confirmed the dialog; cancelling saves
                // nothing.
                if (success.Value)
                {
                    SaveLog(dialog.FileName);
                }
            }
        }

        #endregion
    }
}
