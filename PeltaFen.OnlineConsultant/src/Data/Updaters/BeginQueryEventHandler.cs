/*
 * Declares the handler signature for a begin-query event carrying QueryEventArgs of T.
 */
using PeltaFen.OnlineConsultant.Events;

namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    internal delegate void BeginQueryEventHandler<T>(object sender, QueryEventArgs<T> args);
}
