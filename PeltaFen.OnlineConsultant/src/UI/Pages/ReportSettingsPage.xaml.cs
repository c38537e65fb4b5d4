/*
 * Loads the markup of a page that holds a single check box for sending error reports and has no
 * other logic.
 */
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Interaction logic for ReportSettingsPage.xaml
	/// </summary>
	public partial class ReportSettingsPage : Page
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ReportSettingsPage"/>
		/// </summary>
		public ReportSettingsPage()
		{
			InitializeComponent();
		}
	}
}
