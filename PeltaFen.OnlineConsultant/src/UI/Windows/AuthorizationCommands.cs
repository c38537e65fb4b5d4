/*
 * The routed commands of the authorization window and its pages.
 */
using System.Windows.Input;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    /// <summary>
    /// Each command's display text comes from the localized resources, so it follows the UI
    /// language, while the second argument is a fixed name that stays the same in every language.
    /// </summary>
    public static class AuthorizationCommands
    {
        public static readonly RoutedUICommand Authorize = new RoutedUICommand(Properties.Resources.Command_Authorize, "Authorize", typeof(AuthorizationCommands));
        public static readonly RoutedUICommand CancelAuthorization = new RoutedUICommand(Properties.Resources.Command_Cancel, "CancelAuthorization", typeof(AuthorizationCommands));
        public static readonly RoutedUICommand Exit = new RoutedUICommand(Properties.Resources.Command_Exit, "Exit", typeof(AuthorizationCommands));
    }
}
