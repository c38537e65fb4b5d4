/*
 * Code-behind that only loads this notification page's markup and adds no members.
 */
namespace PeltaFen.OnlineConsultant.UI.Pages
{
  public partial class DialogInvitationAbsolutePage : DialogNotificationPage
  {
    public DialogInvitationAbsolutePage()
    {
      InitializeComponent();
    }
  }
}
