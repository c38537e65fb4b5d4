/*
 * Offers an update; running the page's bound command stops the close launcher's countdown first.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace PeltaFen.OnlineConsultant.UI.Pages{
    /// <summary>
    /// Логика взаимодействия для UpdateInvitationPage.xaml
    /// </summary>
    public partial class UpdateInvitationPage : NotificationPage{
        public UpdateInvitationPage(){
            InitializeComponent();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e){
            // The timer stops before the command event is raised again above this page, where the
            // window handles it (raised on the page itself, it would come back to this binding).
            this.closeButtonCommandLauncher.StopTimer();
            ((UIElement)VisualTreeHelper.GetParent(this)).RaiseEvent(e);
        }
    }
}
