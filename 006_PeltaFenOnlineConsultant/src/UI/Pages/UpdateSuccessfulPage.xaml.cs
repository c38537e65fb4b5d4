/*
 * Page telling the operator the update finished, with a single OK button from its markup.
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
    }
}
