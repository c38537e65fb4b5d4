/*
 * The routed commands of the dialog popups: reply in the main window, quick reply in the popup,
 * send the reply, and accept or reject a dialog redirected to this operator. Send is the same
 * command the reply pages raise on Enter.
 */
using System.Windows.Input;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public static class DialogCommands
    {
        public static readonly RoutedUICommand Reply = new RoutedUICommand(Properties.Resources.Command_Reply, "Reply", typeof(DialogCommands));
        public static readonly RoutedUICommand QuickReply = new RoutedUICommand(Properties.Resources.Command_QuickReply, "QuickReply", typeof(DialogCommands));
        public static readonly RoutedUICommand Send = Commands.Send;
        public static readonly RoutedUICommand Accept = new RoutedUICommand(Properties.Resources.Command_Accept, "Accept", typeof(DialogCommands));
        public static readonly RoutedUICommand Reject = new RoutedUICommand(Properties.Resources.Command_Reject, "Reject", typeof(DialogCommands));
    }
}
