/*
 * Page shown while an update runs; its markup is an empty grid loaded here.
 */
using System.Windows.Threading;

namespace PeltaFen.OnlineConsultant.UI.Pages{
    /// <summary>
    /// Логика взаимодействия для UpdateProgressPage.xaml
    /// </summary>
    public partial class UpdateProgressPage : NotificationPage{
        public UpdateProgressPage(){
            this.InitializeComponent();
        }
    }
}
