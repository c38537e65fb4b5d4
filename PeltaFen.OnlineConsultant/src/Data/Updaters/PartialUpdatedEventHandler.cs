/*
 * Declares the handler signature for an event that delivers EntitiesEventArgs of T.
 */
namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    internal delegate void PartialUpdatedEventHandler<T>(object sender, EntitiesEventArgs<T> args);
}
