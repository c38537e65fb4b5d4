/*
 * Empty settings page; the constructor only loads its markup, an empty grid.
 */
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages{

    public partial class StartupSettingsPage : Page{

        public StartupSettingsPage(){
            InitializeComponent();
        }

    }
}
