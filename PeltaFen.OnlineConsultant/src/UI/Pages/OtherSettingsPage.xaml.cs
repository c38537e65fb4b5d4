/*
 * Loads the markup of a page that holds a single check box for closing dialogs automatically and
 * has no other logic.
 */
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Interaction logic for OtherSettingsPage.xaml
	/// </summary>
	public partial class OtherSettingsPage : Page
	{
		/// <summary>
		/// Initializes a new instance of <see cref="OtherSettingsPage"/>
		/// </summary>
		public OtherSettingsPage()
		{
			InitializeComponent();
		}
	}
}
