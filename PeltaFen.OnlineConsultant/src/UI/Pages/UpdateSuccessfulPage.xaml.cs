/*
 * Page telling the operator the update finished and asking whether to launch the program so that
 * it is updated: Yes restarts it through the installer, No closes the page.
 */
using System.Windows;

namespace PeltaFen.OnlineConsultant.UI.Pages{
    /// <summary>
    /// Логика взаимодействия для UpdateSuccessfulPage.xaml
    /// </summary>
    public partial class UpdateSuccessfulPage: NotificationPage{
        public UpdateSuccessfulPage(){
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e){
            AppManager.Instance.Restart();
        }
    }
}
