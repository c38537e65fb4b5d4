/*
 * Lets the operator choose a sound file for client messages and another for operator messages, and
 * preview each one. Both choose buttons share one handler. It opens a file dialog titled by the
 * button's Tag and writes the chosen path into the matching text box. Both play buttons share
 * another handler. It reads the path from the button's Tag, which the markup binds to the
 * neighbouring text box, checks the path and plays it through the application's shared player.
 * Clearing sound notifications also unchecks both per-source options.
 */
using System;
using Evrolor.OnlineConsultant.Common;
using Microsoft.Win32;
using PeltaFen.OnlineConsultant.Properties;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using IOFile = System.IO.File;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Interaction logic for NotificationsSettingsPage.xaml
	/// </summary>
	public partial class NotificationsSettingsPage : Page
	{
		#region Fields
		/// <summary>
		/// The {0} slot takes the localized caption for sound files; the text after the bar lists
		/// the extensions the dialog offers.
		/// </summary>
		private string _files_filter_pattern = "{0} (*.wav, *.wma, *.m4a, *.mp2, *.mp3)|*.wav;*.wma;*.m4a;*.mp2;*.mp3";
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of <see cref="NotificationsSettingsPage"/>
		/// </summary>
		public NotificationsSettingsPage()
		{
			InitializeComponent();
		}
		#endregion

		private OpenFileDialog CreateDialog(string title)
		{
			OpenFileDialog dialog = new OpenFileDialog();

			dialog.Title = title;
			dialog.CheckFileExists = true;
			dialog.CheckPathExists = true;

			dialog.Filter = string.Format(_files_filter_pattern, Properties.Resources.MenuItem_SoundFiles);
			dialog.FilterIndex = 0;

			dialog.Multiselect = false;
			dialog.ReadOnlyChecked = true;
			dialog.RestoreDirectory = true;

			return dialog;
		}

		private Uri GetUri(string path)
		{
			return new Uri(path, UriKind.RelativeOrAbsolute);
		}

		private void ChooseNotificationSoundButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement senderThis = (FrameworkElement)sender;
			// A button without a Tag gets a dialog with an empty title.
			OpenFileDialog dialog = CreateDialog(((senderThis.Tag != null) ? senderThis.Tag.ToString() : string.Empty));
			bool? dialogResult = dialog.ShowDialog();
			// Only a confirmed choice writes a path; cancelling leaves the text box unchanged.
			if (dialogResult.Value)
			{
				// The sender decides which text box receives the path.
				if (sender == clientsNotificationSoundButton)
					clientsNotificationSoundTextBox.Text = dialog.FileName;
				else if (sender == operatorsNotificationSoundButton)
					operatorsNotificationSoundTextBox.Text = dialog.FileName;
			}
		}

		private void NotificationPlaySoundButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement senderThis = (FrameworkElement)sender;
			// Through its binding, the Tag holds the current text of the paired text box.
			string notificationSoundPath = senderThis.Tag as string;

			// An empty path and a missing file each get their own warning, and nothing plays.
			if (string.IsNullOrEmpty(notificationSoundPath))
			{
				Tools.ShowMessage(
						Properties.Resources.Message_DontSetSoundFile,
						Tools.AssemblyProduct, MessageBoxButton.OK,
						MessageBoxImage.Exclamation, MessageBoxResult.None);
			}
			else if (!IOFile.Exists(notificationSoundPath))
			{
				Tools.ShowMessage(
						Properties.Resources.Message_SoundFileNotExist,
						Tools.AssemblyProduct, MessageBoxButton.OK,
						MessageBoxImage.Exclamation, MessageBoxResult.None);
			}
			else
			{
				try
				{
					// Failures while opening or playing are traced with the path attached and are
					// not shown to the operator.
					AppManager.Instance.NotificationsPlayer.Open(GetUri(notificationSoundPath));
					AppManager.Instance.NotificationsPlayer.Play();
				}
				catch (Exception exception)
				{
					exception.Data["TargetPath"] = SafeConverterObjectToString.ToString(notificationSoundPath);
					EventTracer.TraceData(TraceEventType.Error, 0, exception);
				}
			}
		}

		private void useSoundNotificationsCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			// Skipped in the designer, so the form editor does not change the other check boxes.
			if (DesignerProperties.GetIsInDesignMode(this)) return;

			UseClientMessagesNotification.IsChecked = false;
			UseOperatorMessagesNotification.IsChecked = false;
		}
	}
}
