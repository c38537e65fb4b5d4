/*
 * Shows an update failure as read-only text above an OK button and a command launcher.
 */
using System.Windows;

namespace PeltaFen.OnlineConsultant.UI.Pages{
    /// <summary>
    /// Логика взаимодействия для UpdateErrorPage.xaml
    /// </summary>
    public partial class UpdateErrorPage : NotificationPage{
        public UpdateErrorPage(){
            InitializeComponent();
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e){
            // Focusing the error text hides the launcher and leaves it with no command to run.
            this.okCommandLauncher.Visibility = System.Windows.Visibility.Collapsed;
            this.okCommandLauncher.Command = null;
        }
    }
}
