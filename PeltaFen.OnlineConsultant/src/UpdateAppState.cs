/*
 * Lists update stages: none, checking for an update, or updating.
 */
namespace PeltaFen.OnlineConsultant
{
    internal enum UpdateAppState
    {
        None,
        CheckingForUpdate,
        Updating
    }
}
