/*
 * Declares a handler for failed navigation; NavigationFailedEventArgs exposes the Exception and a
 * Handled flag.
 */
using System.Windows.Navigation;

namespace PeltaFen.OnlineConsultant.Events
{
    internal delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs args);
}
