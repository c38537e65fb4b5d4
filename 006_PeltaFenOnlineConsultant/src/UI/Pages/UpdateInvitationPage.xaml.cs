/*
 * Offers an update; running the page's bound command stops the close launcher's countdown first.
 */
using System.Windows.Input;
using System.Windows;

namespace PeltaFen.OnlineConsultant.UI.Pages{
    /// <summary>
    /// Логика взаимодействия для UpdateInvitationPage.xaml
    /// </summary>
    public partial class UpdateInvitationPage : NotificationPage{
        public UpdateInvitationPage(){
            InitializeComponent();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e){
            // The timer stops before the command event is raised again from this page.
            this.closeButtonCommandLauncher.StopTimer();
            this.RaiseEvent(e);
        }
    }
}
