/*
 * Code-behind for the visitors page: the constructor only loads the XAML markup, which declares an
 * empty DataGrid named dataGrid, and nothing here fills or binds that grid.
 */
using System.Windows;
using System.Windows.Controls;
using PeltaFen.OnlineConsultant.Communication.Data;
using VisitorData = PeltaFen.OnlineConsultant.Communication.Data.VisitorData;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    /// <summary>
    /// Interaction logic for VisitorsPage.xaml
    /// </summary>
    public partial class VisitorsPage : Page
    {
        public VisitorsPage()
        {
            InitializeComponent();
        }
    }
}
