/*
 * Declares a handler for completed navigation, receiving WPF NavigationEventArgs.
 */
using System.Windows.Navigation;

namespace PeltaFen.OnlineConsultant.Events
{
    internal delegate void NavigatedEventHandler(object sender, NavigationEventArgs args);
}
