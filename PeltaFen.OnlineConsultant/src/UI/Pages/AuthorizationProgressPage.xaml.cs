/*
 * Only loads its XAML layout; the page holds no state and handles no events of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    /// <summary>
    /// Логика взаимодействия для AuthorizationProgressPage.xaml
    /// </summary>
    public partial class AuthorizationProgressPage : Page
    {
        public AuthorizationProgressPage()
        {
            InitializeComponent();
        }
    }
}
