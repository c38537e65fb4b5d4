/*
 * The routed commands of the main window and the dialog pages. Each carries the text of its
 * Command_* resource; the windows that offer a command bind its handlers.
 */
using System.Windows.Input;

namespace PeltaFen.OnlineConsultant
{
    public static class Commands
    {
        public static readonly RoutedUICommand ShowEventsLog = Create(Properties.Resources.Command_ShowEventsLog, "ShowEventsLog");
        public static readonly RoutedUICommand ResetAuthorization = Create(Properties.Resources.Command_ResetAuthorization, "ResetAuthorization");
        public static readonly RoutedUICommand Exit = Create(Properties.Resources.Command_Exit, "Exit");
        public static readonly RoutedUICommand CloseDialog = Create(Properties.Resources.Command_Close, "CloseDialog");
        public static readonly RoutedUICommand HideWindow = Create(Properties.Resources.Command_Hide, "HideWindow");
        public static readonly RoutedUICommand ShowWindow = Create(Properties.Resources.Command_Show, "ShowWindow");
        // The main window offers no button for these; the keys reach them from anywhere in it.
        public static readonly RoutedUICommand NextDialog = Create(Properties.Resources.Command_Next, "NextDialog", new KeyGesture(Key.PageDown, ModifierKeys.Alt));
        public static readonly RoutedUICommand PreviousDialog = Create(Properties.Resources.Command_Previous, "PreviousDialog", new KeyGesture(Key.PageUp, ModifierKeys.Alt));
        public static readonly RoutedUICommand Send = Create(Properties.Resources.Command_Send, "Send");
        public static readonly RoutedUICommand SendFile = Create(Properties.Resources.Command_SendFile, "SendFile");
        public static readonly RoutedUICommand Copy = Create(Properties.Resources.Command_Copy, "Copy");
        public static readonly RoutedUICommand SelectAll = Create(Properties.Resources.Command_SelectAll, "SelectAll");
        public static readonly RoutedUICommand UnselectAll = Create(Properties.Resources.Command_UnselectAll, "UnselectAll");

        static RoutedUICommand Create(string text, string name, params InputGesture[] gestures)
        {
            return new RoutedUICommand(text, name, typeof(Commands), new InputGestureCollection(gestures));
        }
    }
}
