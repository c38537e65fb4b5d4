/*
 * Lets the operator type an idle timeout into an editable combo box and keeps the close-dialogs
 * check box in step with it. Keystrokes are filtered before they reach the box, and each write of
 * the timeout into the settings re-checks the check box.
 */
using PeltaFen.OnlineConsultant.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PelsaVo.Shared;
using PeltaFen.OnlineConsultant.Properties;
using ResConstants = PeltaFen.OnlineConsultant.Properties.Resources;
using System;

namespace PeltaFen.OnlineConsultant.UI.Pages{
    /// <summary>
    /// Логика взаимодействия для StatusSettingsPage.xaml
    /// </summary>
    public partial class StatusSettingsPage : Page{
        public StatusSettingsPage(){
            InitializeComponent();

            TimeSpanToUnitsConverter converter = this.Resources["timeConverter"] as TimeSpanToUnitsConverter;
            // Makes a timeout of "0" display as the Never text; skipped if the resource is
            // missing.
            if (converter != null) converter.ReplaceWords.Add("0", ResConstants.UI_Never);
        }

        private void ComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e){
            var comboBox = (ComboBox)sender;

            // Blocks non-digits, and any key once the text without spaces has over three
            // characters: "120" takes a fourth digit, "1200" takes none.
            e.Handled = !RegexPatterns.DigitsPattern.IsMatch(e.Text) || comboBox.Text.Replace(" ", string.Empty).Length > 3;
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e){
            var settings = this.DataContext as Settings;
            if (settings == null) return;

            // A zero timeout leaves nothing to close dialogs on, so the box is disabled and
            // unchecked.
            this.closeDialogsCheckBox.IsEnabled = settings.ChangeOperatorStatusOnIdleTimeout != TimeSpan.Zero;
            if (this.closeDialogsCheckBox.IsChecked.Value && settings.ChangeOperatorStatusOnIdleTimeout == TimeSpan.Zero)
                this.closeDialogsCheckBox.IsChecked = false;
        }
    }
}
