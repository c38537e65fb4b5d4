/*
 * Declares a handler taking WPF NavigatingCancelEventArgs, whose Cancel flag can stop navigation.
 */
using System.Windows.Navigation;

namespace PeltaFen.OnlineConsultant.Events
{
    internal delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs args);
}
