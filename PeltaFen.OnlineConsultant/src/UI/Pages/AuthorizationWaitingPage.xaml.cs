/*
 * Code-behind that only loads the page's markup; it keeps no state and has no handlers or logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
  public partial class AuthorizationWaitingPage : Page
  {
    public AuthorizationWaitingPage()
    {
      InitializeComponent();
    }
  }
}
