/*
 * Code-behind for the visitor filter page; it only loads the markup.
 */
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    public partial class VisitorsFilterPage
    {
        public VisitorsFilterPage()
        {
            InitializeComponent();
        }
    }
}
